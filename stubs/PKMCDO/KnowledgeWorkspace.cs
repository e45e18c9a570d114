// Stand-in for the SharePoint Portal Server document store (assembly Interop.PKMCDO) and its
// search, which can't be had on this machine. Its "server" is a folder: the workspace
// http://SERVER/WORKSPACE/ is the folder $SHAREPOINT_ROOT/SERVER/WORKSPACE, and its documents
// are the *.htm files below that folder, at any depth.
namespace PKMCDO
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text.RegularExpressions;

	/// <summary>
	///		How a data source is connected to.
	/// </summary>
	public enum ConnectModeEnum
	{
		/// <summary>
		///		Read only.
		/// </summary>
		adModeRead
	}

	/// <summary>
	///		What opening a data source does when it does not exist.
	/// </summary>
	public enum RecordCreateOptionsEnum
	{
		/// <summary>
		///		Fail.
		/// </summary>
		adFailIfNotExists
	}

	/// <summary>
	///		How a data source is opened.
	/// </summary>
	public enum RecordOpenOptionsEnum
	{
		/// <summary>
		///		Open the source itself.
		/// </summary>
		adOpenSource
	}

	/// <summary>
	///		Opens a workspace.
	/// </summary>
	public interface IDataSource
	{
		/// <summary>
		///		Opens the workspace at a URL.
		/// </summary>
		/// <exception cref="System.IO.DirectoryNotFoundException">The workspace does not exist.</exception>
		void Open(string source, object activeConnection, ConnectModeEnum mode, RecordCreateOptionsEnum createOptions, RecordOpenOptionsEnum options, string userName, string password);
	}

	/// <summary>
	///		A workspace of the document store.
	/// </summary>
	public interface KnowledgeWorkspace
	{
		/// <summary>
		///		Gets what opens the workspace.
		/// </summary>
		IDataSource DataSource { get; }

		/// <summary>
		///		Gets the names of the workspace's document properties.
		/// </summary>
		object PropertyDefs { get; }
	}

	/// <summary>
	///		A workspace kept in a folder of this machine.
	/// </summary>
	public class KnowledgeWorkspaceClass : KnowledgeWorkspace, IDataSource
	{
		/// <summary>
		///		Namespace of the document properties that authors set.
		/// </summary>
		private const string OfficeNamespace = "urn:schemas-microsoft-com:office:office#";

		/// <summary>
		///		Key under which a document's text is kept beside its properties: no property has an empty name.
		/// </summary>
		private const string TextKey = "";

		private string m_server;
		private string m_folder;

		/// <summary>
		///		Gets what opens the workspace: the workspace itself.
		/// </summary>
		public IDataSource DataSource
		{
			get { return this; }
		}

		/// <summary>
		///		Gets the workspace's distinct office property names, sorted.
		/// </summary>
		public object PropertyDefs
		{
			get
			{
				return LoadDocuments(this.m_folder, "").SelectMany(document => document.Keys)
					.Where(name => name.StartsWith(OfficeNamespace)).Distinct().OrderBy(name => name, StringComparer.Ordinal).ToArray();
			}
		}

		/// <summary>
		///		Opens the workspace at a URL: the folder of its server and path below SHAREPOINT_ROOT.
		/// </summary>
		public void Open(string source, object activeConnection, ConnectModeEnum mode, RecordCreateOptionsEnum createOptions, RecordOpenOptionsEnum options, string userName, string password)
		{
			Uri url = new Uri(source);
			this.m_server = url.Host;
			this.m_folder = this.GetFolder(Uri.UnescapeDataString(url.AbsolutePath));
			if (!Directory.Exists(this.m_folder))
			{
				throw new DirectoryNotFoundException(source);
			}
		}

		/// <summary>
		///		Runs a search command on the server of the opened workspace.
		/// </summary>
		/// <param name="commandText">The command, as <see cref="SearchQuery"/> reads it.</param>
		/// <returns>The selected properties of the matching documents, best rank first.</returns>
		public DataTable Search(string commandText)
		{
			SearchQuery query = new SearchQuery(commandText);
			string scope = query.Scope.Trim('/');
			List<Dictionary<string, object>> found = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> document in LoadDocuments(this.GetFolder(scope), "http://" + this.m_server + "/" + scope + "/"))
			{
				object title;
				document.TryGetValue(OfficeNamespace + "Title", out title);
				int rank = query.Rank(document, title + " " + document[TextKey]);
				if (rank >= 0)
				{
					document[SearchQuery.RankProperty] = rank;
					found.Add(document);
				}
			}

			DataTable table = new DataTable();
			foreach (string column in query.Columns)
			{
				Dictionary<string, object> holder = found.FirstOrDefault(document => document.ContainsKey(column));
				table.Columns.Add(column, holder == null ? typeof(string) : holder[column].GetType());
			}
			foreach (Dictionary<string, object> document in found.OrderByDescending(document => (int)document[SearchQuery.RankProperty]))
			{
				DataRow row = table.NewRow();
				foreach (string column in query.Columns)
				{
					object value;
					row[column] = document.TryGetValue(column, out value) ? value : DBNull.Value;
				}
				table.Rows.Add(row);
			}
			return table;
		}

		/// <summary>
		///		Gets the folder of a path on the opened server.
		/// </summary>
		private string GetFolder(string path)
		{
			return Path.Combine(Environment.GetEnvironmentVariable("SHAREPOINT_ROOT"), this.m_server, path.Trim('/'));
		}

		/// <summary>
		///		Reads the properties and the text of each document below a folder.
		/// </summary>
		/// <param name="folder">The workspace's folder.</param>
		/// <param name="baseUrl">The workspace's URL, ending with '/'.</param>
		private static List<Dictionary<string, object>> LoadDocuments(string folder, string baseUrl)
		{
			List<Dictionary<string, object>> documents = new List<Dictionary<string, object>>();
			string[] files = Directory.GetFiles(folder, "*.htm", SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string html = File.ReadAllText(file);
				string text = Regex.Replace(Regex.Replace(html, "<head.*?</head>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), @"\s+", " ");
				text = WebUtility.HtmlDecode(text).Trim();

				Dictionary<string, object> document = new Dictionary<string, object>();
				document["DAV:href"] = baseUrl + file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
				Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				if (title.Success)
				{
					document[OfficeNamespace + "Title"] = WebUtility.HtmlDecode(title.Groups[1].Value.Trim());
				}
				foreach (Match meta in Regex.Matches(html, "<meta\\s+name=\"([^\"]+)\"\\s+content=\"([^\"]*)\"", RegexOptions.IgnoreCase))
				{
					document[OfficeNamespace + meta.Groups[1].Value] = WebUtility.HtmlDecode(meta.Groups[2].Value);
				}
				FileInfo info = new FileInfo(file);
				document["DAV:getcontentlength"] = info.Length;
				document["DAV:getlastmodified"] = info.LastWriteTime;
				document["urn:schemas.microsoft.com:fulltextqueryinfo:description"] = text.Substring(0, Math.Min(200, text.Length));
				document[TextKey] = text;
				documents.Add(document);
			}
			return documents;
		}
	}
}
