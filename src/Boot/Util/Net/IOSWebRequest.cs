/*
 * Passes the JSON request string to a native function linked into the app and returns its string
 * reply as the response data.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebar.Util.Net
{
    internal class IOSWebRequest : PluginWebRequest
    {
        [DllImport("__Internal")]
        private static extern string CSIOSWebRequestSendRequest(string jsonData);

        public IOSWebRequest(String requestUri)
            : base(requestUri)
        {
        }

        protected override string SendRequest(string jsonData)
        {
            return CSIOSWebRequestSendRequest(jsonData);
        }
    }
}
