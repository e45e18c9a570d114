namespace CmsSearch 
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using Microsoft.ContentManagement.Publishing;

	/// <summary>
	///		The display search results.
	/// </summary>
	/// <remarks>
	///		This class takes a <see cref="SearchContext"/> object as input, calls the  
	///		<see cref="SearchManager"/> passing it the search data, and displays (renders) the returned results.
	/// </remarks>
	public abstract class SearchResults : System.Web.UI.UserControl
	{
		private const string ResultsPerPageCookieName = "SearchResultsPerPage";
		private const int ResultsPerPageDefaultIndex = 1;

		protected Label SearchStatusLabel;
		protected Label ResultsShownLabel;
		protected Label PageStatusLabel;
		protected DropDownList ResultsPerPageDropDown;
		protected DataGrid SearchResultsGrid;
		protected Panel SearchResultsPanel;


		/// <summary>
		///		Store the found search results.
		/// </summary>
		private SearchContext m_SearchData = null;

		/// <summary>
		///		Gets or sets the input search criteria from the Search UI.
		/// </summary>
		/// <returns>The search criteria.</returns>
		public SearchContext SearchData
		{
			get
			{
				return this.m_SearchData;
			}
			set
			{
				this.m_SearchData = value;
			}
		}


		/// <summary>
		///		Called when the <see cref="CmsSearch.SearchResults"/> control is loaded.
		///	</summary>
		/// <remarks>
		///		This method calls the <see cref="Search"/> method to find and display matching search results.
		/// </remarks>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(CmsHttpContext.Current.Mode == PublishingMode.Published)
			{
				if(!this.IsPostBack)
				{
					// select default drop down index
					this.ResultsPerPageDropDown.SelectedIndex = ResultsPerPageDefaultIndex;

					// select persisted ResultsPerPage value if any
					HttpCookie SearchResultsPerPageCookie = Request.Cookies[ResultsPerPageCookieName];
					if(SearchResultsPerPageCookie != null)
					{
						ListItem item = this.ResultsPerPageDropDown.Items.FindByText(Request.Cookies[ResultsPerPageCookieName].Value);

						if(item != null)
						{
							ResultsPerPageDropDown.SelectedIndex = this.ResultsPerPageDropDown.Items.IndexOf(item);
						}
					}

					this.SearchResultsGrid.PageSize = Convert.ToInt32(this.ResultsPerPageDropDown.SelectedItem.Text);

					this.Search();
				}
			}
		}

		/// <summary>
		///		Execute the actual search using the <see cref="SearchManager"/> class.
		/// </summary>
		public void Search()
		{
			DataTable results = SearchManager.Execute(m_SearchData);

			foreach (DataRow row in results.Rows)
			{
				if ( !CmsHttpContext.Current.UserHasRightToBrowse(row["DAV:href"].ToString()) )
				{
					row.Delete();				
				}
			}
			results.AcceptChanges();

			// update status labels
			if (results.Rows.Count > 0) 
			{
				this.SearchStatusLabel.Text = "Search Complete. Results displayed below.";
				this.SearchResultsPanel.Visible = true;

				// display the DataGrid
				DataView v = new DataView(results);
				this.SearchResultsGrid.DataSource = v;
				this.SearchResultsGrid.DataBind();

				// update the labels
				PageStatusLabel.Text = string.Format ("{0} of {1}", (this.SearchResultsGrid.CurrentPageIndex +1).ToString(), this.SearchResultsGrid.PageCount);

				int firstResultIndex = this.SearchResultsGrid.PageSize * this.SearchResultsGrid.CurrentPageIndex;
				int endResultIndex = Math.Min(firstResultIndex + this.SearchResultsGrid.PageSize, results.Rows.Count);
				ResultsShownLabel.Text = String.Format ("{0} - {1} of {2}", (firstResultIndex + 1), endResultIndex, results.Rows.Count);
			} 
			else
			{
				this.SearchStatusLabel.Text = "Search Complete. No results found.";
				this.SearchResultsPanel.Visible = false;
			}

		}

		/// <summary>
		///		Called when UI value changes.
		/// </summary>
		private void ResultsPerPageDropDown_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// set the new value and reset the index to first page
			this.SearchResultsGrid.PageSize = Convert.ToInt32(ResultsPerPageDropDown.SelectedItem.Text);

			// persist new ResultsPerPage value using cookies in UI
			if (Array.IndexOf(Response.Cookies.AllKeys, ResultsPerPageCookieName) < 0)
			{
				HttpCookie cookie = new HttpCookie(ResultsPerPageCookieName);
				cookie.Value = ResultsPerPageDropDown.SelectedItem.Text;
				cookie.Expires = DateTime.MaxValue;
				Response.Cookies.Add(cookie);
			}
			else
			{
				Response.Cookies[ResultsPerPageCookieName].Value = ResultsPerPageDropDown.SelectedItem.Text;
			}

			this.SearchResultsGrid.CurrentPageIndex = 0;
			this.Search();
		}


		/// <summary>
		///		Called when the data grid index changes.
		///	</summary>
		private void SearchResultsGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			this.SearchResultsGrid.CurrentPageIndex = e.NewPageIndex;
			this.Search();
		}

		#region Web Form Designer generated code
		/// <summary>
		///		Required method for Designer support - do not modify the contents of this method with the code editor.
		///	</summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify the contents of this method with the code editor.
		///	</summary>
		private void InitializeComponent()
		{    
			this.SearchResultsGrid.PageIndexChanged += new DataGridPageChangedEventHandler(this.SearchResultsGrid_PageIndexChanged);
			this.ResultsPerPageDropDown.SelectedIndexChanged += new System.EventHandler(this.ResultsPerPageDropDown_SelectedIndexChanged);
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion

		public SearchResults()
		{
		}
	}
}
