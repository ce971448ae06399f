// Replacement of UnityHTTP's HTTP.Request: one HTTP request sent in the background over System.Net.Http.HttpClient; the game polls isDone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP {
	public class Request {
		private static HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

		public string method;
		public Uri uri;
		public byte[] bytes;
		public Dictionary<string, string> headers = new Dictionary<string, string>();
		public Response response;
		public Exception exception;
		private volatile bool done;

		// Requests sent and not answered yet (the host keeps its clock at real speed while the game waits on the network).
		public static int inFlight;

		public bool isDone {
			get { return done; }
		}

		public Request(string _method, string _uri) {
			method = _method;
			uri = new Uri(_uri);
		}

		public Request(string _method, string _uri, byte[] _bytes) : this(_method, _uri) {
			bytes = _bytes;
		}

		public Request(string _method, string _uri, Hashtable _json) : this(_method, _uri, Encoding.UTF8.GetBytes(JsonSerializer.Encode(_json))) {
			SetHeader("Content-Type", "application/json");
		}

		public void SetHeader(string _name, string _value) {
			headers[_name] = _value;
		}

		public void Send() {
			done = false;
			response = null;
			exception = null;
			System.Threading.Interlocked.Increment(ref inFlight);
			Task.Run(async () => {
				try {
					HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri);
					if (bytes != null)
						message.Content = new ByteArrayContent(bytes);
					foreach (KeyValuePair<string, string> header in headers)
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null) {
							message.Content.Headers.Remove(header.Key);
							message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					using (HttpResponseMessage answer = await client.SendAsync(message)) {
						response = new Response((int)answer.StatusCode, answer.ReasonPhrase, await answer.Content.ReadAsByteArrayAsync());
					}
				} catch (Exception e) {
					exception = e;
				}
				System.Threading.Interlocked.Decrement(ref inFlight);
				done = true;
			});
		}
	}
}
