// Stand-in for the Unity engine (not Unity itself): WWW fetches in the background, http(s) through
// HttpClient and file:// from the file system; a coroutine that yields it waits until isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false });
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private readonly Task m_task;
        private byte[] m_bytes;
        private string m_error;

        public WWW(string url) : this(url, null, null)
        {
        }

        // Posts when postData is given, else gets.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_task = Task.Run(() => Fetch(url, postData, headers));
        }

        private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    m_bytes = await File.ReadAllBytesAsync(new Uri(url).LocalPath, m_cancel.Token);
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                    request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                    if (!response.IsSuccessStatusCode)
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
        }

        public bool isDone
        {
            get { return m_task.IsCompleted; }
        }

        public float progress
        {
            // Jumps from 0 to 1 when the fetch completes, unlike Unity's WWW, which reports
            // partial progress while a download runs.
            get { return isDone ? 1f : 0f; }
        }

        // Null on success.
        public string error
        {
            get { return isDone ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return isDone && m_bytes != null ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public void Dispose()
        {
            m_cancel.Cancel();
        }
    }
}
