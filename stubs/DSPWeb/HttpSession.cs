// Replaces the DSPWeb HTTP library: each session sends its request over real HTTP (HttpClient) to
// the URL it is given, and on the frame after the answer arrives calls the success delegate with
// the answer's body or the error delegate, then removes its own GameObject.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace DSPWeb
{
	public enum HTTP_ERROR_TYPE
	{
		NETWORK_ERROR,
		HTTP_ERROR,
		TIMEOUT
	}

	public delegate void HttpRequestSuccessDelegate(DownloadHandler handler);

	public delegate void HttpRequestErrorDelegate(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode);

	public delegate void HttpProgressNotifyDelegate(float progress);

	public class HttpConnectParam
	{
		public string url;

		// Receives the answer's body before successDelegate is called with it.
		public DownloadHandler downloadHandler;

		public HttpRequestSuccessDelegate successDelegate;

		public HttpRequestErrorDelegate errorDelegate;

		public HttpProgressNotifyDelegate progressDelegate;

		// Seconds to wait for the answer to begin; a caller that sets only the whole exchange's time gets this.
		public int responseTimeoutTime = 30;

		// Seconds the whole exchange may take.
		public int maxTimeoutTime;

		// The body sent with a post.
		public byte[] data;

		public void SetTextData(string text)
		{
			this.data = Encoding.UTF8.GetBytes(text);
		}
	}

	public abstract class HttpSession : MonoBehaviour
	{
		private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		protected HttpConnectParam connectParam;

		// Seconds since the request was sent, until its answer was handled.
		public double reqTime;

		private Stopwatch watch;

		private Task<Answer> task;

		private volatile float progress = -1f;

		private float reportedProgress = -1f;

		private struct Answer
		{
			public HTTP_ERROR_TYPE errorType;

			public string errorInfo;

			public int errorCode;

			public byte[] body;
		}

		public void SetConnectInfo(HttpConnectParam param)
		{
			this.connectParam = param;
		}

		// Returns this session once its request is under way, or null when there is nothing to send.
		public HttpSession SendRequest()
		{
			if (this.connectParam == null || string.IsNullOrEmpty(this.connectParam.url) || this.task != null)
			{
				return null;
			}
			HttpRequestMessage request = this.CreateRequest();
			this.watch = Stopwatch.StartNew();
			this.task = Task.Run(() => this.Exchange(request, this.connectParam.responseTimeoutTime, this.connectParam.maxTimeoutTime));
			return this;
		}

		protected abstract HttpRequestMessage CreateRequest();

		private async Task<Answer> Exchange(HttpRequestMessage request, int responseTimeout, int maxTimeout)
		{
			Answer answer = default(Answer);
			using (CancellationTokenSource whole = new CancellationTokenSource(TimeSpan.FromSeconds(maxTimeout > 0 ? maxTimeout : 120)))
			using (CancellationTokenSource first = CancellationTokenSource.CreateLinkedTokenSource(whole.Token))
			{
				if (responseTimeout > 0)
				{
					first.CancelAfter(TimeSpan.FromSeconds(responseTimeout));
				}
				try
				{
					using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, first.Token))
					{
						long? total = response.Content.Headers.ContentLength;
						using (Stream stream = await response.Content.ReadAsStreamAsync(whole.Token))
						using (MemoryStream body = new MemoryStream())
						{
							byte[] buffer = new byte[65536];
							int read;
							while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, whole.Token)) > 0)
							{
								body.Write(buffer, 0, read);
								if (total > 0)
								{
									this.progress = (float)body.Length / total.Value;
								}
							}
							answer.body = body.ToArray();
						}
						if (!response.IsSuccessStatusCode)
						{
							answer.errorType = HTTP_ERROR_TYPE.HTTP_ERROR;
							answer.errorInfo = response.ReasonPhrase;
							answer.errorCode = (int)response.StatusCode;
						}
					}
				}
				catch (OperationCanceledException)
				{
					answer.errorType = HTTP_ERROR_TYPE.TIMEOUT;
					answer.errorInfo = "Request timed out";
					answer.errorCode = -2;
				}
				catch (Exception e)
				{
					answer.errorType = HTTP_ERROR_TYPE.NETWORK_ERROR;
					answer.errorInfo = e.Message;
					answer.errorCode = -1;
				}
			}
			return answer;
		}

		private void Update()
		{
			if (this.task == null)
			{
				return;
			}
			this.reqTime = this.watch.Elapsed.TotalSeconds;
			float p = this.progress;
			if (p != this.reportedProgress && p >= 0f)
			{
				this.reportedProgress = p;
				this.connectParam.progressDelegate?.Invoke(p);
			}
			if (!this.task.IsCompleted)
			{
				return;
			}
			Answer answer = this.task.Result;
			this.task = null;
			if (answer.errorCode == 0)
			{
				DownloadHandler handler = this.connectParam.downloadHandler ?? new DownloadHandlerBuffer();
				handler.ReceiveData(answer.body);
				this.connectParam.successDelegate?.Invoke(handler);
			}
			else
			{
				this.connectParam.errorDelegate?.Invoke(answer.errorType, answer.errorInfo, answer.errorCode);
			}
			Destroy(this.gameObject);
		}
	}

	// Sends a GET to the URL.
	public class HttpUrlGet : HttpSession
	{
		protected override HttpRequestMessage CreateRequest()
		{
			return new HttpRequestMessage(HttpMethod.Get, this.connectParam.url);
		}
	}

	// Posts the text data as JSON to the URL.
	public class HttpPostByJson : HttpSession
	{
		protected override HttpRequestMessage CreateRequest()
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, this.connectParam.url);
			request.Content = new ByteArrayContent(this.connectParam.data ?? new byte[0]);
			request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
			return request;
		}
	}
}
