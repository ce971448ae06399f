// Replacement of UnityHTTP's HTTP.Response: the status, status message and body of an answered request.
using System.Text;

namespace HTTP {
	public class Response {
		public int status;
		public string message;
		public byte[] bytes;

		public Response(int _status, string _message, byte[] _bytes) {
			status = _status;
			message = _message;
			bytes = _bytes;
		}

		public string Text {
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}
}
