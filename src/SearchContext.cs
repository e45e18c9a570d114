namespace CmsSearch 
{
	using System;
	using System.Web;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Text;

	
	/// <summary>
	///		Encapsulate the functionality of searching in MSSharepoint.
	///	</summary>
	public class SearchContext
	{
		/// <summary>
		///		Search data encapsulated in a single MSSharepoint query clause.
		/// </summary>
		public class MetaPropertyClause
		{
			private const string Contains = "contains";

			/// <summary>
			///		SQL WHERE clause for MSSharepoint data.
			/// </summary>
			private const string SqlMetaPropertyClause = " (\"{0}\" {1} '{2}' )";

			/// <summary>
			///		SQL WHERE clause for MSSharepoint CONTAINS data.
			/// </summary>
			private const string SqlMetaPropertyContainsClause = " CONTAINS (\"{0}\", '{1}') ";

			private string		m_clauseOperator;

			/// <summary>
			///		Name value pair = (Meta data Property Name, Value of Property). Example (Author, SPS Developer)
			/// </summary>
			private string		m_propertyName;
			private string		m_propertyValue;

			/// <summary>
			///		Initializes a new instance of the <see cref="MetaPropertyClause"/> class. 
			/// </summary>
			/// <param name="propertyName">The name of the Metadata property to be searched (for example, DAV:author).</param>
			/// <param name="clauseOperator">The operator of the expression (for example, like, greater than, contains).</param>
			/// <param name="propertyValue">The value for the property in the expression.</param>
			internal MetaPropertyClause (string propertyName, string clauseOperator, string propertyValue)
			{
				this.m_propertyName = propertyName;
				this.m_clauseOperator = clauseOperator;
				this.m_propertyValue = propertyValue;
			}

			/// <summary>
			///		Gets the operator of the expression.
			/// </summary>
			/// <returns>The value for the comparison operator.</returns>
			/// <example>=, &gt;, &lt;&gt;, like, contains.</example>
			public string ClauseOperator
			{
				get { return this.m_clauseOperator; }
			}

			/// <summary>
			///		Gets the Metadata Property Name.
			/// </summary>
			/// <returns>Metadata Property Name</returns>
			public string PropertyName
			{
				get { return this.m_propertyName; }
			}

			/// <summary>
			///		Gets the value for the property in the expression.
			/// </summary>
			/// <returns>The value for the specfied property.</returns>
			public string PropertyValue
			{
				get { return this.m_propertyValue; }
			}

			/// <summary>
			///		Converts to SQL snippet from meta data name/value pair.
			/// </summary>
			/// <returns>SQL snippet for execution.</returns>
			/// <remarks>If the <see cref="CmsSearch.SearchContext.MetaPropertyClause.ClauseOperator"/> is equal to <see cref="CmsSearch.SearchContext.MetaPropertyClause.Contains"/>,
			///  the SQL snippet is produced with the SQL restriction 'contains'.
			///  Otherwise, the SQL snippet should contain the SQL operator that exists in
			///  <see cref="CmsSearch.SearchContext"/> <see cref="CmsSearch.SearchContext.MetaPropertyClause.ClauseOperator"/>.
			/// </remarks>
			public override string ToString()
			{
				string name = SearchManager.EscapeSqlLiteral(this.PropertyName, '"');
				string value = SearchManager.EscapeSqlLiteral(this.PropertyValue, '\'');

				if (String.Compare(this.ClauseOperator, Contains, true) == 0) 
				{
					return String.Format (SqlMetaPropertyContainsClause, name, value);
				}
				else 
				{
					return String.Format (SqlMetaPropertyClause, name, FilterOperator(this.ClauseOperator), value);
				}
			}

			/// <summary>
			///		Keeps only the characters an comparison operator can be made of.
			/// </summary>
			/// <param name="clauseOperator">The operator to filter.</param>
			/// <returns>The operator without any other characters.</returns>
			private static string FilterOperator(string clauseOperator)
			{
				if (clauseOperator == null)
				{
					return clauseOperator;
				}

				StringBuilder filtered = new StringBuilder();
				foreach (char ch in clauseOperator)
				{
					if (Char.IsLetter(ch) || Char.IsWhiteSpace(ch) || "<>=!".IndexOf(ch) >= 0)
					{
						filtered.Append(ch);
					}
				}
				return filtered.ToString();
			}
		}


		/// <summary>
		///		Character used to specify additional query string values.
		/// </summary>
		private const char AppendToQueryStringChar = '&';

		/// <summary>
		///		Character used to seperate the Url from the query string.
		/// </summary>
		private const char AppendQueryStringChar = '?';

		/// <summary>
		///		String used to append query string parameters
		/// </summary>
		private const string QueryStringAppendFormat = "{0}{1}{2}";

		/// <summary>
		///		Query parameters on the Result Page.
		/// </summary>
		private const string QueryStringParam = "{0}={1}";

		/// <summary>
		///		Query parameters beyond the first.
		///	</summary>
		private const string AdditionalQueryStringParam = "&{0}={1}";

		/// <summary>
		///		Format specifier for adding a Meta Property clause to the search.
		///	</summary>
		private const string MetaPropertyClauseFormatSpecifier =  "&{1}{0}={2}&{3}{0}={4}&{5}{0}={6}";

		/// <summary>
		///		Querystring parameter for Search Text.
		///	</summary>
		private const string QSSearchText		= "searchText";

		/// <summary>
		///		Query string parameter for SPS Server
		///	</summary>
		private const string QSSharepointServer = "sharepointServer";

		/// <summary>
		/// Query string parameter for SPS Workspace
		///	</summary>
		private const string QSSharepointWorkspace = "sharepointWorkspace";

		/// <summary>
		///		Query string parameter for Results Page URL
		///	</summary>
		private const string QSResultsPageUrl = "resultsPageUrl";

		/// <summary>
		///		Querystring paramermer for Property Name.
		///	</summary>
		private const string QSPropName			= "propName";

		/// <summary>
		///		Querystring parameter for Property Operator.
		///	</summary>
		private const string QSPropOperator		= "propOperator";

		/// <summary>
		///		Querystring parameter for Property Value.
		///	</summary>
		private const string QSPropValue		= "propValue";
	

		/// <summary>
		///		Contains the collection of meta property clauses.
		/// </summary>
		private ArrayList m_metaPropertyClauses = new ArrayList();

		/// <summary>
		///		URL of the Result Page.
		/// </summary>
		private string m_resultsPageUrl = string.Empty;

		/// <summary>
		///		Search parameters.
		/// </summary>
		private string  m_searchText = string.Empty;

		/// <summary>
		///		SharePoint site.
		/// </summary>
		private string m_sharepointServer = string.Empty;

		/// <summary>
		///		SharePoint Web site.
		/// </summary>
		private string m_sharepointWorkspace = string.Empty;
	
		/// <summary>
		///		Initializes a new instance of the <see cref="SearchContext"/> class.
		/// </summary>
		public SearchContext()
		{
		}

		/// <summary>
		///		Initializes a new instance of the <see cref="SearchContext"/> class.
		/// </summary>
		/// <param name="queryParams">The parameters to be passed to 
		///  the <see cref="CmsSearch.SearchManager"/>.</param>
		/// <example>Example: <code lang="TEXT">?searchText=word&amp;DAV:author=smith</code> </example>
		/// <exception cref="System.ArgumentNullException"> queryParams must be non-null.</exception>
		public SearchContext(NameValueCollection queryParams)
		{
			if (queryParams == null)
			{
				throw new ArgumentNullException("queryparams");
			}

			if (queryParams[QSSearchText] != null)			{	m_searchText = queryParams[QSSearchText];}
			if (queryParams[QSSharepointServer] != null)	{	m_sharepointServer = queryParams[QSSharepointServer];}
			if (queryParams[QSSharepointWorkspace] != null) {	m_sharepointWorkspace = queryParams[QSSharepointWorkspace];}
			if (queryParams[QSResultsPageUrl] != null)		{	m_resultsPageUrl = queryParams[QSResultsPageUrl];}

			int index = 1;
			string name;
		
			//check for any Meta Property Name Value pairs	
			do
			{
				// the parameter name is suffixed with the clause index
				name = queryParams[string.Format (QSPropName + "{0}", index)];

				// if the name is available for given index then look for value and operator parameters also
				if ( name != null )
				{
					// name may be URL Encoded
					name = HttpUtility.UrlDecode(name);

					string value = queryParams[string.Format (QSPropValue + "{0}", index)];
					string metaPropertyOperator  = queryParams[string.Format(QSPropOperator + "{0}", index)];

					//create new Meta property and insert in list.
					AddMetaPropertyClause(name, metaPropertyOperator, value);
				}

				// increment to seek any other meta property name and value pair from query string
				index++;

				// do until name is null
			} while (name != null);
		}

		/// <summary>
		///		Gets the set of MSSharepoint Meta Property clauses.
		/// </summary>
		/// <returns>The collection of meta property clauses, each containing comparison value for a Property.</returns>
		public MetaPropertyClause[] MetaPropertyClauses
		{
			get
			{
				return (MetaPropertyClause[])this.m_metaPropertyClauses.ToArray(typeof(MetaPropertyClause));
			}
		}

		/// <summary>
		///		Gets or sets the Results page URL to be used as prefix for search results.
		///	</summary>
		/// <returns>The Results page URL.</returns>
		public string ResultsPageUrl
		{
			get
			{
				return this.m_resultsPageUrl;
			}
			set
			{
				this.m_resultsPageUrl = value;
			}
		}

		/// <summary>
		///		Gets or sets the keywords for search.
		/// </summary>
		/// <returns>Space delimited search text string.</returns>
		public string SearchText
		{
			get
			{
				return this.m_searchText;
			}
			set
			{
				this.m_searchText = value;
			}
		}

		/// <summary>
		///		Gets or sets the URL for the Sharepoint server.
		/// </summary>
		/// <returns>The URL path for the MSSharepoint site.</returns>
		public string SharepointServer
		{
			get
			{
				return this.m_sharepointServer;
			}
			set
			{
				this.m_sharepointServer = value;
			}
		}

		/// <summary>
		///		Gets or sets the URL for the SharePoint Web site.
		/// </summary>
		/// <returns>The URL path for the Sharepoint Web site within the SharePoint server.</returns>
		public string SharepointWorkspace
		{
			get
			{
				return this.m_sharepointWorkspace;
			}
			set
			{
				this.m_sharepointWorkspace = value;
			}
		}

		/// <summary>
		///		Add a Meta property clause for executing the <see cref="CmsSearch.SearchManager"/>.
		///	</summary>
		/// <param name="propertyName">Name of the MSSharepoint property.</param>
		/// <param name="clauseOperator">Boolean operator to be used to execute the clause (for example, like, less than, more than).</param>
		/// <param name="propertyValue">The value of the property.</param>
		public void AddMetaPropertyClause (string propertyName, string clauseOperator, string propertyValue)
		{
			m_metaPropertyClauses.Add(new MetaPropertyClause(propertyName, clauseOperator, propertyValue ));
		}

		/// <summary>
		///		Remove all previously set Search criteria including Search text, Meta Property name-value
		///		pairs, SharePoint salient properties, and Results Page URL.
		///	</summary>
		public void Reset()
		{
			this.m_metaPropertyClauses.Clear();
			this.m_resultsPageUrl = string.Empty;
			this.m_searchText = string.Empty;
			this.m_sharepointServer = string.Empty;
			this.m_sharepointWorkspace = string.Empty;
		}

		/// <summary>
		///		Build the Query string for this search object, and return it.
		///	</summary>
		public string ToQueryStringFragment()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendFormat(QueryStringParam, QSSharepointServer, HttpUtility.UrlEncode(this.SharepointServer));
			builder.AppendFormat(AdditionalQueryStringParam, QSSharepointWorkspace, HttpUtility.UrlEncode(this.SharepointWorkspace));
			builder.AppendFormat(AdditionalQueryStringParam, QSResultsPageUrl, HttpUtility.UrlEncode(this.ResultsPageUrl));

			if(this.SearchText != string.Empty)
			{
				builder.AppendFormat(AdditionalQueryStringParam, QSSearchText, HttpUtility.UrlEncode(this.SearchText));
			}

			int metaClauseIndex = 1;
			foreach (MetaPropertyClause clause in m_metaPropertyClauses)
			{
				// metapropertyclause is the name of the property
				// clauseoperator is the operator = LT == 
				// propertyvalue is the value applied to the operator 
				builder.AppendFormat (MetaPropertyClauseFormatSpecifier, metaClauseIndex, 
					QSPropName, HttpUtility.UrlEncode(clause.PropertyName), 
					QSPropOperator, HttpUtility.UrlEncode(clause.ClauseOperator),
					QSPropValue, HttpUtility.UrlEncode(clause.PropertyValue));

				metaClauseIndex++;
			}

			return builder.ToString();
		}

		/// <summary>
		///		Append url query parameters to an existing querystring.
		/// </summary>
		/// <param name="Url">The Url to append to.</param>
		/// <param name="parameters">Query string fragment containing the parameters to append.</param>
		/// <returns>The url with the new querystring portions appended.</returns>
		public static string AppendQueryParameters(string Url, string parameters) {
			// determine whether query string exists in url
			char appendChar = SearchContext.AppendToQueryStringChar;
			if (Url.IndexOf (SearchContext.AppendQueryStringChar) == -1) {
				appendChar = SearchContext.AppendQueryStringChar;
			}

			return String.Format (SearchContext.QueryStringAppendFormat, Url, appendChar, parameters);
		}
	
	}
}
