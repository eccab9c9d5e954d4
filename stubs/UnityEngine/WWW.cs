// Stand-in for the Unity engine (UnityEngine): WWW, a download over real HTTP (HttpClient) or from a file:// path.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly string m_Url;
		readonly Task<byte[]> m_Task;
		string m_Error;
		Texture2D m_Texture;
		AssetBundle m_Bundle;

		public WWW(string url)
		{
			m_Url = url;
			m_Task = Fetch(url);
		}

		async Task<byte[]> Fetch(string url)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring(7));
					if (path.StartsWith("/") && path.Length > 2 && path[2] == ':') path = path.Substring(1);
					return await File.ReadAllBytesAsync(path);
				}
				using (HttpResponseMessage resp = await s_Http.GetAsync(url))
				{
					byte[] body = await resp.Content.ReadAsByteArrayAsync();
					if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					return body;
				}
			}
			catch (Exception e)
			{
				m_Error = e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host" : e.Message;
				return new byte[0];
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Task.IsCompleted; } }
		/// <summary>
		/// Progress jumps from 0 to 1 when the download ends, whereas Unity's WWW reports the
		/// fraction received so far.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Task.Result : new byte[0]; } }
		public string text { get { return isDone ? DecodeText(m_Task.Result) : ""; } }
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null) m_Texture = Texture2D.FromPng(bytes) ?? new Texture2D(8, 8);
				return m_Texture;
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				if (m_Bundle == null && isDone && m_Error == null) m_Bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
				return m_Bundle;
			}
		}
		public void Dispose() { }

		internal static string DecodeText(byte[] b)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}
	}
}
