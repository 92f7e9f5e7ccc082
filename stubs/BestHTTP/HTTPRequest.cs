// Stand-in for BestHTTP: an HTTP request handed on to the framework's HttpClient. The request is an
// IEnumerator that a coroutine waits on until it is done; the finished callback runs on the main thread,
// from that wait, and may Send the request again.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Processing = 2, Finished, Error, Aborted, TimedOut = 7 }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public byte[] Data { get; internal set; }
        public string DataAsText { get { return Data == null ? null : System.Text.Encoding.UTF8.GetString(Data); } }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
    }

    public class HTTPRequest : IEnumerator, IDisposable
    {
        readonly Uri m_Uri;
        readonly HTTPMethods m_Method;
        readonly OnRequestFinishedDelegate m_Callback;
        Task<HTTPResponse> m_Task;
        CancellationTokenSource m_Cancel;

        public byte[] RawData { get; set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public object Tag { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
        public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            m_Uri = uri;
            m_Method = method;
            m_Callback = callback;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            Response = null;
            Exception = null;
            m_Cancel = new CancellationTokenSource(Timeout);
            m_Task = Fetch(m_Cancel.Token);
            return this;
        }

        async Task<HTTPResponse> Fetch(CancellationToken cancel)
        {
            using (var client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = ConnectTimeout }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
            using (var msg = new HttpRequestMessage(m_Method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, m_Uri))
            {
                if (RawData != null) msg.Content = new ByteArrayContent(RawData);
                using (var resp = await client.SendAsync(msg, cancel))
                    return new HTTPResponse { StatusCode = (int)resp.StatusCode, Data = await resp.Content.ReadAsByteArrayAsync(cancel) };
            }
        }

        // Waits while the request is processing; when it ends, sets its state and calls back.
        public bool MoveNext()
        {
            if (State != HTTPRequestStates.Processing) return false;
            if (!m_Task.IsCompleted) return true;
            if (m_Task.IsCompletedSuccessfully)
            {
                Response = m_Task.Result;
                State = HTTPRequestStates.Finished;
            }
            else
            {
                Exception = m_Task.Exception?.GetBaseException();
                State = m_Cancel.IsCancellationRequested ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
            }
            m_Callback?.Invoke(this, Response);
            return State == HTTPRequestStates.Processing;
        }

        public object Current { get { return null; } }

        public void Reset() { }

        public void Dispose()
        {
            if (State == HTTPRequestStates.Processing)
            {
                m_Cancel.Cancel();
                State = HTTPRequestStates.Aborted;
            }
        }
    }
}
