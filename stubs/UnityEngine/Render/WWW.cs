// Stand-in for UnityEngine's WWW (the Unity engine cannot run here): http:// through HttpClient, file:// from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		private static readonly Lazy<HttpClient> s_client = new Lazy<HttpClient>();

		public byte[] bytes { get; private set; } = new byte[0];
		public string error { get; private set; }
		public bool isDone { get; private set; }
		/// <summary>
		/// Progress here jumps from 0 to 1 only when done, while Unity's WWW reports fractional
		/// download progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }

		public WWW(string url)
		{
			Task.Run(() => Fetch(url)).ContinueWith(t => Engine.RunOnMainThread(() =>
			{
				if (t.IsFaulted)
					error = t.Exception.InnerException.Message;
				else
					bytes = t.Result;
				isDone = true;
			}));
		}

		// Releases the downloaded data.
		public void Dispose()
		{
			bytes = new byte[0];
		}

		private static async Task<byte[]> Fetch(string url)
		{
			if (url.StartsWith("file://"))
				return await File.ReadAllBytesAsync(url.Substring(7));
			using (HttpResponseMessage response = await s_client.Value.GetAsync(url))
			{
				if (!response.IsSuccessStatusCode)
					throw new Exception((int)response.StatusCode + " " + response.ReasonPhrase);
				return await response.Content.ReadAsByteArrayAsync();
			}
		}
	}
}
