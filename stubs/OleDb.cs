// Stand-in for the OLE DB provider of SharePoint (MSDAIPP.DSO), which Mono does not have: its
// OleDbConnection throws when made. Compiled into CmsSearch on systems other than Windows only,
// where these classes win over Mono's and hand the command to the SharePoint stand-in's search.
namespace System.Data.OleDb
{
	using System;
	using System.Data;
	using PKMCDO;

	/// <summary>
	///		Connection to the workspace that its connection string names.
	/// </summary>
	internal class OleDbConnection
	{
		private string m_connectionString;

		/// <summary>
		///		Gets or sets the connection string; its Data Source is the workspace URL.
		/// </summary>
		public string ConnectionString
		{
			get { return this.m_connectionString; }
			set { this.m_connectionString = value; }
		}
	}

	/// <summary>
	///		A search command.
	/// </summary>
	internal class OleDbCommand
	{
		private string m_commandText;
		private OleDbConnection m_connection;

		/// <summary>
		///		Gets or sets the command's text.
		/// </summary>
		public string CommandText
		{
			get { return this.m_commandText; }
			set { this.m_commandText = value; }
		}

		/// <summary>
		///		Gets or sets the connection the command runs on.
		/// </summary>
		public OleDbConnection Connection
		{
			get { return this.m_connection; }
			set { this.m_connection = value; }
		}
	}

	/// <summary>
	///		Runs a search command and fills a data set with its result.
	/// </summary>
	internal class OleDbDataAdapter
	{
		private const string DataSourceKey = "Data Source=";

		private OleDbCommand m_selectCommand;

		/// <summary>
		///		Gets or sets the search command.
		/// </summary>
		public OleDbCommand SelectCommand
		{
			get { return this.m_selectCommand; }
			set { this.m_selectCommand = value; }
		}

		/// <summary>
		///		Runs the search command and adds its result to a data set, with its rows accepted.
		/// </summary>
		/// <param name="dataSet">The data set to fill.</param>
		/// <param name="srcTable">The name of the result's table.</param>
		/// <returns>The number of rows found.</returns>
		public int Fill(DataSet dataSet, string srcTable)
		{
			string source = null;
			foreach (string part in this.SelectCommand.Connection.ConnectionString.Split(';'))
			{
				if (part.StartsWith(DataSourceKey))
				{
					source = part.Substring(DataSourceKey.Length);
				}
			}

			KnowledgeWorkspaceClass workspace = new KnowledgeWorkspaceClass();
			workspace.DataSource.Open(source, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenSource, "", "");
			DataTable table = workspace.Search(this.SelectCommand.CommandText);
			table.TableName = srcTable;
			dataSet.Tables.Add(table);
			table.AcceptChanges();
			return table.Rows.Count;
		}
	}
}
