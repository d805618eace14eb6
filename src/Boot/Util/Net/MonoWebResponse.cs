using System.Net;

using Stream = System.IO.Stream;

namespace Rebar.Util.Net
{
    /// <summary>Provides a concrete implementation of a WebResponse object for various
    /// Mono platforms, which wraps a System.Net.HttpWebResponse.</summary>
    internal class MonoWebResponse : RebarWebResponse
    {
        private HttpWebResponse response;
    
        /// <summary>Create a MonoWebResponse object from the given `HttpWebResponse.
        /// </summary>
        /// <param name="webResponse">The web response from which to create this
        /// `MonoWebResponse`</param>
        public MonoWebResponse(HttpWebResponse webResponse)
        {
            response = webResponse;
        }
    
        /// <summary>Get the response stream associated with this response</summary>
        /// <returns>The response stream</returns>
        public override Stream GetResponseStream()
        {
            ThrowIfDisposed();
            return response.GetResponseStream();
        }
    
        /// <summary>Gets the status code of the response.</summary>
        /// <returns>The `HttpStatusCode` status of the response specifed as a `System.Net.HttpStatusCode` enum</returns>
        public override HttpStatusCode StatusCode
        {
            get
            {
                ThrowIfDisposed();
                return response.StatusCode;
            }
        }
    
        /// <summary>Gets the `HttpStatusCode` headers associated with the response.</summary>
        /// <returns>The response headers stored in a `WebHeaderCollection`</returns>
        public override WebHeaderCollection Headers
        {
            get
            {
                ThrowIfDisposed();
                return response.Headers;
            }
        }
    
        public override string Error
        {
            get
            {
                return string.Empty;
            }
        }
    
        protected override void Dispose(bool disposing)
        {
            if (Disposed)
                return;
    
            base.Dispose(disposing);
            if (disposing)
            {
                response.Close();
            }
        }
    }
}
