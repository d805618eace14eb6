using System.Net;

using Stream = System.IO.Stream;

namespace Rebar.Util.Net
{
    /// <summary>A concrete implementation of a WebRequest for various Mono platforms,
    /// which uses System.Net.HttpWebRequest and related classes.</summary>
    internal class MonoWebRequest : RebarWebRequest
    {
        private MonoWebResponse response;
    
        /// <summary>Create a MonoWebRequest</summary>
        /// <param name="requestUri">The URI to be used when making the request</param>
        internal MonoWebRequest(string requestUri)
            : base(requestUri)
        {
        }
    
        /// <summary>Get a WebResponse object associated with this request object based on
        /// what user-defined options it has</summary>
        /// <returns>A WebResponse object associated with this request object</returns>
        public override RebarWebResponse GetResponse ()
        {
            ThrowIfDisposed();
            if (response == null)
            {
                HttpWebRequest urlConnection = WebRequest.Create(RequestUri) as HttpWebRequest;
                urlConnection.Method = Method;
                urlConnection.ContentType = ContentType;
                urlConnection.UserAgent = UserAgent;
                if (ContentLength >= 0)
                {
                	urlConnection.ContentLength = ContentLength;
                }
                urlConnection.Accept = Accept;
    
               
               	for (int i = 0; i < Headers.Count; i++)
               	{
                   foreach (string headerValue in Headers.GetValues(i))
    		       {
                        urlConnection.Headers.Add(Headers.GetKey(i), headerValue);
                    }
                }
    
                // If there's data to send, set it up
                byte[] data = RequestData;
                if (data != null)
                {
                    using (Stream stream = urlConnection.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
    
                        // we've written our data, close out the connection.
                        stream.Close();
                    }
                }
                response = new MonoWebResponse(urlConnection.GetResponse() as HttpWebResponse);
            }
            return response;
        }

        protected override void Dispose(bool disposing)
        {
            if (Disposed)
                return;
    
            base.Dispose(disposing);
            if (disposing && response != null)
            {
                response.Dispose();
            }
        }
    }
}
