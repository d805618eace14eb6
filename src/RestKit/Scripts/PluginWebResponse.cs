/*
 * Wraps a dictionary of response fields as a RebarWebResponse: the constructor reads status code,
 * body bytes, headers and error once, and the overrides only hand back those stored values. Each
 * GetResponseStream call returns a new read-only stream over the same body array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Rebar.Util.Net {
  internal class PluginWebResponse : RebarWebResponse{
    private HttpStatusCode statusCode;

    public override HttpStatusCode StatusCode {
      get {
        return statusCode;
      }
    }

    private WebHeaderCollection headers;

    public override WebHeaderCollection Headers {
      get {
        return headers;
      }
    }

    private byte[] body;

    public override System.IO.Stream GetResponseStream() {
      return new MemoryStream(body, false);
    }

    private string error;

    public override string Error {
      get {
        return error;
      }
    }

    public PluginWebResponse(Dictionary<string, object> responseData) {
      // BadRequest (400) is passed as the fallback for statusCode.
      int code = responseData.Get("statusCode", (int)HttpStatusCode.BadRequest);
      statusCode = (HttpStatusCode)code;

      // Add in the body.
      List<object> bodyObj = responseData.Get<List<object>>("body");
      if (bodyObj != null) {
        body = new byte[bodyObj.Count];
        for (int i = 0; i < bodyObj.Count; ++i) {
          // Convert.ToByte throws OverflowException outside 0–255, so an element such as 256 makes
          // the constructor fail.
          body[i] = Convert.ToByte(bodyObj[i]);
        }
      }
      else {
        UnityEngine.Debug.Log("No body");
        // An empty array keeps GetResponseStream returning a readable, empty stream rather than
        // wrapping null.
        body = new byte[0] {};
      }

      // Add in any headers.
      headers = new WebHeaderCollection();
      List<object> headerList = responseData.Get<List<object>>("headers");
      if (headerList != null) {
        foreach (object headerObj in headerList) {
          Dictionary<string, object> headerDict = headerObj as Dictionary<string, object>;
          if (headerDict != null) {
            // WebHeaderCollection.Add joins a repeated header name's values with commas.
            headers.Add(headerDict.Get("key", "key"), headerDict.Get("value", "value"));
          }
          else {
            UnityEngine.Debug.LogWarning("Unknown header entry " + headerObj);
          }
        }
      }

      error = responseData.Get("error", string.Empty);
    }
  }
}
