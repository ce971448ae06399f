/*
 * Sends an HTTP.Request on a coroutine hosted by Blackboard and reports the result to exactly one
 * of two callbacks. An exception reports status 0 and code 0 with the exception message. A 2xx
 * status passes the request to the done handler. Any other status tries to decode the body as JSON
 * to extract an error code and message.
 */
using System.Collections;
using UnityEngine;

public class HTTPRequest
{
	public delegate void OnRequestDone(HTTP.Request _request);
	public delegate void OnRequestFailed(int _status, int _code, string _msg);

	public static void DoRequest(HTTP.Request _request, OnRequestDone _onRequestDoneHandler, OnRequestFailed _onRequestFailed)
	{
		Blackboard.Instance.StartCoroutine(DoRequestWithCompletionHandler(_request, _onRequestDoneHandler, _onRequestFailed));
	}

	private static IEnumerator DoRequestWithCompletionHandler(HTTP.Request _request, OnRequestDone _onRequestDoneHandler, OnRequestFailed _onRequestFailed)
	{
		_request.Send();

		// The request is polled once per frame, at the end of the frame.
		while (!_request.isDone)
			yield return new WaitForEndOfFrame();
		
		if (_request.exception != null)
		{
			_onRequestFailed(0, 0, _request.exception.Message);
		}
		else
		{
			// Any 2xx status counts as success, for example 204.
			if (_request.response.status >= 200
				&& _request.response.status < 300)
			{
				_onRequestDoneHandler(_request);
			}
			else
			{
				string defaultError = LocalizationManager.getInstance().GetText("CONNECTION_ERROR");

				// If the body is not a JSON object, the code is -1. If the body holds only an
				// "error" object, that object's code and message are used; otherwise the top-level
				// "code" and "error" are used. Release builds show only the localized text, while
				// debug builds show the status and the details.
				Hashtable ht = HTTP.JsonSerializer.Decode(_request.response.Text) as Hashtable;

				if(ht == null)
				{
					_onRequestFailed(
						_request.response.status, 
						-1, 
						Debug.isDebugBuild ? "Error (" + _request.response.status + ") " + _request.response.message + " " + _request.uri : defaultError);
				}
				else if(ht["error"] is Hashtable && ht.Count == 1)
				{
					Hashtable htError = (Hashtable)ht["error"];

					_onRequestFailed(
						_request.response.status, 
						htError["code"] is int ? (int)htError["code"] : -1,
						Debug.isDebugBuild ? "Error (" + _request.response.status + ") \n" + htError["message"] + "(" + htError["code"] + ")" : defaultError);
				}
				else
				{
					_onRequestFailed(
						_request.response.status, 
						ht["code"] is int ? (int)ht["code"] : -1,
						Debug.isDebugBuild ? "Error (" + _request.response.status + ") \n" + ht["error"] + "(" + ht["code"] + ")" : defaultError);
				}
			}
		}
	}
}
