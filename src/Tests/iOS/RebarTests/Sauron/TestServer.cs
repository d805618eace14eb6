using System.Collections.Generic;
using System.Collections;
using Rebar.Util;

namespace Rebar.Sauron.Util
{
	public class TestRequest
	{
		public TestRequest(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.URL = url;
			this.PostData = postData;
			this.Headers = headers;
		}

		public string URL { get; private set; }
		public byte[] PostData { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }

	}

	public class TestServer
	{
		public List<TestRequest> Requests { get; private set; }

		protected TestServer()
		{
			this.Requests = new List<TestRequest> ();
		}

		public TestServer(params TestResponse[] responses)
		{
			this.Responses = responses;
			this.Requests = new List<TestRequest> ();
		}

		public virtual TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.Requests.Add (new TestRequest (url, postData, headers));
			// The request is recorded first, so Count - 1 is this call's index. For example, with
			// two responses the third call has Count 3, and 2 > 2 fails, so the fallback is
			// returned.
			if (this.Responses.Length > this.Requests.Count - 1) {
				return this.Responses[this.Requests.Count -1];
			}

			return new TestResponse (null, "Out of responses", null);
		}

		public void SimulateCoroutine(IEnumerator enumerator) {
			// create an IEnumerator that covers multiple layers of IEnumerators, so we get all the requests
			enumerator = ThreadingUtil.FlattenCoroutine(enumerator);
			// and then run it until completion.
			while (enumerator.MoveNext()) {}
		}

		private TestResponse[] Responses;

	}
}
