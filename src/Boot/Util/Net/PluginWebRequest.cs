/*
 * Packs the request's settings, headers and body into a dictionary, serializes it to JSON, hands
 * it to the platform-specific SendRequest of a subclass, and parses the JSON reply into a
 * PluginWebResponse.
 */
using System.Collections.Generic;
using System;

namespace Rebar.Util.Net
{
    internal abstract class PluginWebRequest : RebarWebRequest
    {
        protected abstract string SendRequest(string jsonData);

        public PluginWebRequest(string requestUri) : base(requestUri)
        {
        }
        
        // Get the web response for posting and getting data.
        public override RebarWebResponse GetResponse()
        {
            Dictionary<string, object> requestData = new Dictionary<string, object>();
            requestData["uri"] = RequestUri.AbsoluteUri;
            if (Method != null)
            {
                requestData["method"] = Method;
            }

            if (ContentType != null)
            {
                requestData["contentType"] = ContentType;
            }

            if (UserAgent != null)
            {
                requestData["userAgent"] = UserAgent;
            }

            if (Host != null)
            {
                requestData["host"] = Host;
            }

            // A negative ContentLength means no length was set, so the key is left out.
            if (ContentLength >= 0)
            {
                requestData["contentLength"] = ContentLength;
            }

            if (Accept != null)
            {
                requestData["accept"] = Accept;
            }

            // Each header value becomes its own key/value entry, so a header with two values
            // yields two entries with the same key.
            List<Object> headers = new List<Object>();
            for (int i = 0; i < Headers.Count; i++)
            {
                String key = Headers.GetKey(i);
                foreach (string headerValue in Headers.GetValues(i))
                {
                    headers.Add(new Dictionary<string, object>()
                    {
                        {"key", key},
                        {"value", headerValue}
                    });
                }
            }
            requestData["headers"] = headers;

            // If there's data to send, set it up
            byte[] data = RequestData;
            // The body key is included only when request data exists.
            if (data != null)
            {
                requestData["body"] = data;
            }

            string jsonString = SendRequest(requestData.ToJson());

            // The JSON reply is parsed into a dictionary that the response object is built from.
            Dictionary<string, object> jsonResponse = JSONObject.Parse(jsonString).ToDictionary();

            return new PluginWebResponse(jsonResponse);
        }
    }
}
