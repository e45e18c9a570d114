namespace CmsSearch 
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	using System.Diagnostics;
	using PKMCDO;

	/// <summary>
	///		Responsible for searching the results.
	///	</summary>
	public class SearchManager
	{
		private SearchManager()
		{
		}

		/// <summary>
		///		Search argument contains a <see cref="CmsSearch.SearchManager"/> SharepointServer or SharepointWorkspace that was empty.
		///	</summary>
		private const string ArgumentError = "searchData must contain SharepointServer and SharepointWorkspace.";

		/// <summary>
		/// Data source workspace was not successfully opened.
        /// </summary>
		private const string DatasourceError = "Workspace '{0}' could not be opened on server '{1}'.";

		/// <summary>
		///		Name of the table holding the search results.
		/// </summary>
		private const string TableName = "Results";

		/// <summary>
		///		OLEDB Connection string.
		/// </summary>
		private const string OleDbConnectionString =
			@"Provider=MSDAIPP.DSO.1;" + 
			@"Data Source=http://{0}/{1};" + // http://[sharepointserver]/[workspacename]
			@"Bind Flags=0;" + 
			@"Mode=Read;" + 
			@"Lock Owner="""";" + 
			@"Url Encoding=10;" + 
			@"User ID="""";" + 
			@"Password="""";" + 
			@"Ignore Cached Data=False;" + 
			@"Cache Aggressively=False;" + 
			@"Treat As Offline=False;" + 
			@"Mark For Offline=0;" + 
			@"Protocol Provider={{00000000-0000-0000-0000-000000000000}};" + 
			@"Flush WinInet Password Cache=False;" + 
			@"User Agent string="""";" + 
			@"Custom Http Headers="""";" + 
			@"Use Cached DAV lock Token=False;" + 
			@"Bypass LIS for Invoke command=False;" + 
			@"Dump XML response form command execution=False;" + 
			@"Supress resource columns in command result=False;" + 
			@"Show thicket files for WEC server=False";

		/// <summary>
		///		SQL snippet for searching web pages.
		///	</summary>
		private const string SqlSelectFromWorkspace = "select \"DAV:href\"," +
			" \"urn:schemas.microsoft.com:fulltextqueryinfo:rank\"," +
			" \"urn:schemas-microsoft-com:office:office#Title\"," +
			" \"DAV:getcontentlength\"," +
			" \"DAV:getlastmodified\"," +
			" \"urn:schemas.microsoft.com:fulltextqueryinfo:description\"" +
			" from scope('deep traversal of \"/{0}\"') where" ;

		/// <summary>
		/// SQL snippet for the free text search.
		///	</summary>
		private const string SqlFreetext = " freetext ('{0}')";

		/// <summary>
		///		SQL snippet for specifying boolean expression across clauses.
		/// </summary>
		private const string SqlAnd = " and ";

		/// <summary>
		///		Sort search results by rank.
		/// </summary>
		private const string SqlOrderBy = " order by \"urn:schemas.microsoft.com:fulltextqueryinfo:rank\" desc" ;

		
		/// <summary>
		///		Url of the web workspace.
		/// </summary>
		private const string WorkspaceUrl = "http://{0}/{1}/";
	

		/// <summary>
		///		Returns the all the Meta Property Names of the Sharepoint workspace specified by the <see cref=" CmsSearch.SearchContext"/>.
		///	</summary>
		///	<remarks>
		///		Retrieves the definition of the schema used to query the
		///		Sharepoint database.
		///	</remarks>
		///	<param name="searchData">Input value to be used for querying.</param>
		///	<returns>Collection of strings containing the PropertyDefinition schemas</returns>
		///	<exception cref="System.ArgumentNullException"><paramref name="searchData"/> must be non-null.</exception>
		///	<exception cref="System.ArgumentException"><paramref name="searchData"/> must contain a value for <see cref="SearchContext.SharepointServer"/> and <see cref="SearchContext.SharepointWorkspace"/>.</exception>
		///	<exception cref="System.Exception">Throws if the workspace specified could not be opened.</exception>
		public static Array GetPropertyDefinitions(SearchContext searchData)
		{
			if(searchData == null) 
			{
				throw new ArgumentNullException("searchData");
			}

			if (searchData.SharepointServer.Length == 0 || searchData.SharepointWorkspace.Length == 0) 
			{
				throw new ArgumentException(ArgumentError);
			}

			// call KnowledgeWorkspace to get PropertyDefinition
			KnowledgeWorkspace ws = new KnowledgeWorkspaceClass();
			string sDatasource = string.Format(WorkspaceUrl, searchData.SharepointServer, searchData.SharepointWorkspace);

			try
			{
				ws.DataSource.Open(sDatasource, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenSource, "", "");
				return (Array)ws.PropertyDefs;
			}
			catch
			{
				string error = string.Format(DatasourceError, searchData.SharepointWorkspace, searchData.SharepointServer);
				throw new System.Exception(error);
			}
		}


		/// <summary>
		///		Returns a data table whose rows contain only the top match of documents.
		///	</summary>
		///	<param name="searchData">The search parameters.</param>
		///	<returns>Table containing search rows.</returns>
		///	<exception cref="System.ArgumentNullException"><paramref name="searchData"/> must be non-null.</exception>		
		///	<exception cref="System.ArgumentException"><paramref name="searchData"/> must contain a value for <see cref="SearchContext.SharepointServer"/> and <see cref="SearchContext.SharepointWorkspace"/></exception>
		public static DataTable Execute(SearchContext searchData)
		{

			if (searchData == null) 
			{
				throw new ArgumentNullException("searchData");
			}

			if (searchData.SharepointServer.Length == 0 || searchData.SharepointWorkspace.Length == 0) 
			{
				throw new ArgumentException(ArgumentError);
			}

			DataTable results;

			try 
			{
				if (searchData.SearchText.Length > 0 || searchData.MetaPropertyClauses.Length > 0)
				{
					string connection =  string.Format(OleDbConnectionString, searchData.SharepointServer, searchData.SharepointWorkspace);

					OleDbConnection cn = new OleDbConnection ();
					cn.ConnectionString = connection;

					OleDbCommand command = BuildCommand(searchData);
					command.Connection = cn;

					OleDbDataAdapter adapter = new OleDbDataAdapter ();
					adapter.SelectCommand = command;

					DataSet queryResults = new DataSet();
					adapter.Fill(queryResults, TableName);

					results = queryResults.Tables[0];

				}
				else
				{
					// when no search data entered, just return empty result set
					results = new DataTable(TableName);
				}
			} 
			catch(System.Exception e) 
			{
				Debug.Assert (false, e.ToString());

				// when error in search, just return empty result set
				results = new DataTable(TableName);
			}

			return results;	
		}


		/// <summary>
		///		Build the command object using the specified search data.
		/// </summary>
		/// <param name="searchData">The search parameters.</param>
		/// <returns>Command object to execute the search.</returns>		
		private static OleDbCommand BuildCommand(SearchContext searchData)
		{
			// build up query joining 
			StringBuilder searchCommand = new StringBuilder();
			searchCommand.Append(string.Format(SqlSelectFromWorkspace, EscapeSqlLiteral(searchData.SharepointWorkspace, '\'')));

			bool firstClause = true;

			// append freetext text query
			if (searchData.SearchText.Length > 0) 
			{
				searchCommand.Append(string.Format(SqlFreetext, EscapeSqlLiteral(searchData.SearchText, '\'')));

				// already used up the 'where' clause
				firstClause = false;
			}

			// Append Meta property clauses
			foreach (SearchContext.MetaPropertyClause metaClause in searchData.MetaPropertyClauses)
			{
				// clause should be appended with AND operator
				if (!firstClause) 
				{
					searchCommand.Append(SqlAnd);
				}
				searchCommand.Append(metaClause.ToString());
				firstClause = false;
			}

			searchCommand.Append(SqlOrderBy);

			OleDbCommand command = new OleDbCommand ();
			command.CommandText = searchCommand.ToString();
			return command;
		}

		/// <summary>
		///		Doubles the quote character inside a value placed between such quotes in the query.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <param name="quote">The quote character surrounding the value.</param>
		/// <returns>The escaped value.</returns>
		internal static string EscapeSqlLiteral(string value, char quote)
		{
			if (value == null)
			{
				return value;
			}
			return value.Replace(quote.ToString(), new string(quote, 2));
		}
	}
}
