// Stands in for Unity's web requests (UnityEngine.Networking): each request really goes to its URL through .NET's
// HttpClient; a coroutine can wait on the operation until the answer is in.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly string url;
		readonly string method;
		volatile bool finished;

		// Seconds before the request is abandoned; 0 waits as long as it takes.
		public int timeout;

		public DownloadHandler downloadHandler;

		public string error { get; private set; }

		public bool isNetworkError { get; private set; }

		public float downloadProgress
		{
			get { return this.finished ? 1f : 0f; }
		}

		UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "GET");
			request.downloadHandler = new DownloadHandlerBuffer();
			return request;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
			Task.Run(async () =>
			{
				try
				{
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(this.method), this.url))
					using (System.Threading.CancellationTokenSource cancel = this.timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(this.timeout)) : new System.Threading.CancellationTokenSource())
					using (HttpResponseMessage response = await UnityWebRequest.client.SendAsync(message, cancel.Token))
					{
						byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						if (this.downloadHandler != null)
							this.downloadHandler.ReceiveData(body);
						if (!response.IsSuccessStatusCode)
							this.error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					this.error = e is OperationCanceledException ? "Request timeout" : e.Message;
					this.isNetworkError = true;
				}
				this.finished = true;
				operation.isDone = true;
			});
			return operation;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; } = new byte[0];

		// Where the bytes of a finished download are handed in.
		public void ReceiveData(byte[] data)
		{
			this.data = data ?? new byte[0];
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(this.data); }
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}
}
