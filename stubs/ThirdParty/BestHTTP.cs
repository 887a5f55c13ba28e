// Stand-in for BestHTTP (the HTTP library is not here; HttpClient sends, honouring http_proxy).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		static HttpClient client;
		readonly Uri uri;
		readonly HTTPMethods method;
		readonly OnRequestFinishedDelegate callback;
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public byte[] RawData;

		static HTTPRequest()
		{
			Engine.OnReset += () =>
			{
				client = null;
				Cookies.CookieJar.container = new CookieContainer();
			};
		}

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.method = method;
			this.callback = callback;
		}

		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void AddField(string name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value));
		}

		// The callback runs on the main thread in a later frame, with a null response when the request failed.
		public void Send()
		{
			if (client == null)
				client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies.CookieJar.container });
			HttpRequestMessage message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
			foreach (KeyValuePair<string, string> h in headers)
				message.Headers.TryAddWithoutValidation(h.Key, h.Value);
			if (RawData != null)
				message.Content = new ByteArrayContent(RawData);
			else if (fields.Count > 0)
				message.Content = new FormUrlEncodedContent(fields);
			Task<HttpResponseMessage> sending = client.SendAsync(message);
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					// Any HTTP status gives a response that carries only the body, while
					// BestHTTP's response also carries the status code.
					response = new HTTPResponse(await (await sending).Content.ReadAsStringAsync());
				}
				catch (Exception)
				{
				}
				Engine.RunOnMainThread(() => callback(this, response));
			});
		}
	}

	public class HTTPResponse
	{
		public string DataAsText { get; }

		internal HTTPResponse(string text)
		{
			DataAsText = text;
		}
	}
}

namespace BestHTTP.Cookies
{
	public static class CookieJar
	{
		internal static CookieContainer container = new CookieContainer();

		/// <summary>
		/// Gives System.Net cookies from the shared container, while BestHTTP's jar returns its own
		/// Cookie type.
		/// </summary>
		public static List<Cookie> Get(Uri uri)
		{
			return new List<Cookie>(container.GetCookies(uri));
		}
	}
}
