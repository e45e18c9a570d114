namespace CmsSearch.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Http;
	using System.Net.Sockets;
	using System.Text.RegularExpressions;
	using System.Threading;

	/// <summary>
	///		Starts serve.sh, once, on a free loopback port, over the workspace of <see cref="WorkspaceFixture"/>, and stops it.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		private Process m_server;
		private HttpClient m_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

		/// <summary>
		///		Starts serve.sh and waits until it answers.
		/// </summary>
		public SiteFixture()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			this.m_client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");

			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "serve.sh")))
			{
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			}
			this.m_server = Process.Start(new ProcessStartInfo("bash", "-c 'exec ./serve.sh " + port + " > \"${TMPDIR:-/tmp}/cmssearch-serve.log\" 2>&1'") { WorkingDirectory = root, UseShellExecute = false });
			for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
			{
				try
				{
					this.Send(HttpMethod.Get, "Search.aspx", null, null).Dispose();
					return;
				}
				catch (HttpRequestException) when (DateTime.Now < end && !this.m_server.HasExited)
				{
				}
			}
		}

		/// <summary>
		///		Sends a request; a post sends the page's own hidden fields and the given fields.
		/// </summary>
		public HttpResponseMessage Send(HttpMethod method, string url, string page, string cookie, params string[] fields)
		{
			HttpRequestMessage request = new HttpRequestMessage(method, url);
			if (page != null)
			{
				Dictionary<string, string> form = new Dictionary<string, string>();
				foreach (Match field in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				{
					form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
				}
				for (int i = 0; i < fields.Length; i += 2)
				{
					form[fields[i]] = fields[i + 1];
				}
				request.Content = new FormUrlEncodedContent(form);
			}
			if (cookie != null)
			{
				request.Headers.Add("Cookie", cookie);
			}
			HttpResponseMessage response = this.m_client.SendAsync(request).GetAwaiter().GetResult();
			if ((int)response.StatusCode >= 500)
			{
				throw new HttpRequestException(response.StatusCode.ToString());
			}
			return response;
		}

		/// <summary>
		///		Gets a page, or posts it back with the given fields, and returns the answer's text.
		/// </summary>
		public string Read(string url, string page = null, params string[] fields)
		{
			return Text(this.Send(page == null ? HttpMethod.Get : HttpMethod.Post, url, page, null, fields));
		}

		/// <summary>
		///		Returns an answer's text.
		/// </summary>
		public static string Text(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		///		Stops serve.sh, which stops both servers.
		/// </summary>
		public void Dispose()
		{
			Process.Start("kill", this.m_server.Id.ToString()).WaitForExit();
			this.m_server.WaitForExit(30000);
		}
	}
}
