// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm, UnityEngine.Networking): real HTTP GET,
// form POST and file:/// reads done on a background task; isDone flips when the work ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0)
				body.Append('&');
			body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
	}

	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();

		byte[] m_Bytes;
		string m_Error;
		volatile bool m_Done;

		public string url { get; private set; }
		public bool isDone { get { return m_Done; } }
		public byte[] bytes { get { return m_Bytes; } }
		public string error { get { return m_Error; } }
		public string text { get { return m_Bytes == null ? "" : Encoding.UTF8.GetString(m_Bytes); } }
		public override bool keepWaiting { get { return !m_Done; } }

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				if (m_Bytes != null)
					tex.LoadImage(m_Bytes);
				return tex;
			}
		}

		public WWW(string url) : this(url, (byte[])null) { }

		public WWW(string url, WWWForm form) : this(url, form.data) { }

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			Task.Run(() => Fetch(url, postData));
		}

		async Task Fetch(string url, byte[] postData)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring(7)).TrimStart('/');
					m_Bytes = File.ReadAllBytes(Path.IsPathRooted(path) ? path : "/" + path);
					return;
				}
				HttpResponseMessage res;
				if (postData == null)
					res = await client.GetAsync(url);
				else
				{
					ByteArrayContent content = new ByteArrayContent(postData);
					content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					res = await client.PostAsync(url, content);
				}
				m_Bytes = await res.Content.ReadAsByteArrayAsync();
				if (!res.IsSuccessStatusCode)
					m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_Done = true;
			}
		}
	}
}

namespace UnityEngine.Networking
{
	/// <summary>
	/// An empty class in this stub, unlike Unity's UnityWebRequest, which creates and sends web
	/// requests and reports their results.
	/// </summary>
	public class UnityWebRequest { }
}
