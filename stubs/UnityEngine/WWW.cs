// Part of the stand-in for the UnityEngine engine.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // A download over HTTP with the framework's HttpClient; isDone turns true when it has ended.
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly Task m_task;
        byte[] m_bytes = new byte[0];
        string m_error;
        volatile bool m_done;

        public WWW(string url)
        {
            this.url = url;
            m_task = Fetch(url);
        }

        internal string url { get; }
        public bool isDone => m_done;
        /// <summary>
        /// Only 0 or 1 in this stub, while Unity reports the fraction downloaded so far.
        /// </summary>
        public float progress => m_done ? 1f : 0f;
        public string error => m_done ? m_error : null;
        public byte[] bytes => m_done ? m_bytes : new byte[0];
        public string text => m_done ? Encoding.UTF8.GetString(m_bytes) : "";
        /// <summary>
        /// Built from the url alone, without reading the downloaded bytes, while Unity loads the
        /// bundle from them.
        /// </summary>
        public AssetBundle assetBundle => m_done && m_error == null ? new AssetBundle { name = url } : null;

        async Task Fetch(string address)
        {
            try
            {
                using (HttpResponseMessage response = await s_client.GetAsync(address).ConfigureAwait(false))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        public void Dispose() { }
    }
}
