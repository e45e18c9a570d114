namespace CmsSearch 
{
	using System;
	using Microsoft.ContentManagement.Publishing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		The input part of the search functionality.
	///	</summary>
	/// <remarks>
	///		This class encapsulates the input controls and logic necessary to provide search field and
	///		advanced features.  This class creates a <see cref="SearchContext"/> object and stores the
	///		state of the UI in the object.
	/// </remarks>
	public abstract class SearchInput : System.Web.UI.UserControl
	{
		/// <summary>
		///		Namespace qualifier of the MSSharepoint Properties.
		/// </summary>
		private const string SpsPropertyNamespace = "urn:schemas-microsoft-com:";

		/// <summary>
		///		Advanced button label.
		/// </summary>
		private const string ButtonAdvancedLabel	= "Advanced Search...";

		/// <summary>
		///		Simple button label.
		/// </summary>
		private const string ButtonSimpleLabel		= "Simple Search...";

		protected TextBox SearchTextBox;
		protected Button SearchButton;
		protected Panel AdvancedSearchPanel;
		protected LinkButton AdvancedSearchButton;

		protected TextBox MetaValueTextBox3;
		protected DropDownList MetaOperatorDropDown3;
		protected DropDownList MetaNameDropDown3;
		protected TextBox MetaValueTextBox2;
		protected DropDownList MetaOperatorDropDown2;
		protected DropDownList MetaNameDropDown2;
		protected TextBox MetaValueTextBox1;
		protected DropDownList MetaOperatorDropDown1;
		protected DropDownList MetaNameDropDown1;

		protected Literal SharepointServerHidden;
		protected Literal SharepointWorkspaceHidden;
		protected Literal ResultsPageUrlHidden;

		protected HtmlGenericControl CollapsibleArea;

		/// <summary>
		///		Store the state of the search data object.
		/// </summary>
		private SearchContext m_SearchData = new SearchContext();

		/// <summary>
		///		Gets or sets a value indicating whether advanced search should be enabled.
		///	</summary>
		/// <value>Whether advanced search should be enabled.</value>
		public bool AdvancedSearchSupported
		{
			get
			{
				return this.AdvancedSearchButton.Visible;
			}
			set
			{
				this.AdvancedSearchButton.Visible = value;
				if (value) 
				{
					this.CollapsibleArea.Style["display"] = "";
				}
				else 
				{
					this.CollapsibleArea.Style["display"] = "none";
				}
			}
		}

		/// <summary>
		///		Gets or sets the results page URL.
		/// </summary>
		/// <value>The URL of the page where the search results are displayed.</value>
		public string ResultsPageUrl
		{
			get
			{
				return this.SearchData.ResultsPageUrl; 
			}
			set
			{
				SearchData.ResultsPageUrl = value;

				// Save Url in a hidden so UI to persist value across postbacks
				this.ResultsPageUrlHidden.Text = value;
			}
		}

		/// <summary>
		///		Gets or sets the SharePoint site URL.
		/// </summary>
		/// <value>The URL of the installed SharePoint site.</value>
		public string SharepointServer
		{
			get
			{
				return this.SearchData.SharepointServer; 
			}
			set
			{
				this.SearchData.SharepointServer = value;

				// Save value in hidden so UI to persist value across postbacks
				this.SharepointServerHidden.Text = value;
			}
		}

		/// <summary>
		///		Gets or sets the SharePoint Web site URL.
		/// </summary>
		/// <value>The URL of the Web site in the SharePoint.</value>
		public string SharepointWorkspace
		{
			get
			{
				return this.SearchData.SharepointWorkspace; 
			}
			set
			{
				this.SearchData.SharepointWorkspace = value;

				// Save value in hidden so UI to persist value across postbacks
				this.SharepointWorkspaceHidden.Text = value;
			}
		}

		/// <summary>
		///		Gets or sets the search data object to be used as the starting state.
		/// </summary>
		/// <returns>The search data object.</returns>
		public SearchContext SearchData
		{
			set
			{
				this.m_SearchData = value;
				this.PopulateSearchDataUI();
			}
			get 
			{
				return this.m_SearchData; 
			}
		}

		/// <summary>
		///		Called when the UserControl is loaded.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(CmsHttpContext.Current.Mode == PublishingMode.Published)
			{
				// initialize control only when on first load
				if(!this.IsPostBack)
				{
					this.loadPropertyDefinitions();


					// display search panel only if there are advanced meta clauses
					this.AdvancedSearchPanel.Visible = 
						(this.AdvancedSearchPanel.Visible || this.MetaValueTextBox1.Text.Length > 0 || this.MetaValueTextBox2.Text.Length > 0 || this.MetaValueTextBox3.Text.Length > 0);
				}
				// adjust button label and search panel display
				this.ChooseAdvancedSearchButtonLabel();
			}
		}

		/// <summary>
		///		Load the existing Meta property definitions for searching.
		/// </summary>
		private void loadPropertyDefinitions()
		{
			// do not load property definition if already loaded
			if (this.MetaNameDropDown1.Items.Count > 0)
			{
				return;
			}

			// check the cache
			string strKey = this.SharepointServer + this.SharepointWorkspace;
			Array PropertyDefs = (Array)Context.Cache[strKey];

			if (PropertyDefs == null)
			{
				// data is not in the cache so 
				// update the cache
				PropertyDefs = SearchManager.GetPropertyDefinitions(SearchData);
				Context.Cache.Insert(strKey, PropertyDefs, null, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
			}

			// from the strongest definition of schema use only the names
			foreach (string PropertyDef in PropertyDefs)
			{
				MetaNameDropDown1.Items.Add(new ListItem(filterPropertyDefinitionName(PropertyDef)));
				MetaNameDropDown2.Items.Add(new ListItem(filterPropertyDefinitionName(PropertyDef)));
				MetaNameDropDown3.Items.Add(new ListItem(filterPropertyDefinitionName(PropertyDef)));
			}
		}

		/// <summary>
		///		Populate the UI with data from the search data object.
		/// </summary>
		public void PopulateSearchDataUI()
		{
			// serach data
			this.SearchTextBox.Text = m_SearchData.SearchText;
			this.SharepointServerHidden.Text = this.SharepointServer;
			this.SharepointWorkspaceHidden.Text = this.SharepointWorkspace;
			this.ResultsPageUrlHidden.Text = this.ResultsPageUrl;

			// property definition (schema)
			this.loadPropertyDefinitions();

			System.Diagnostics.Debug.Assert(this.m_SearchData.MetaPropertyClauses.GetLength(0) <= 3, "Unexpected number of clauses in search input.");

			// first query clause
			if (this.m_SearchData.MetaPropertyClauses.GetLength(0) > 0)
			{
				this.MetaNameDropDown1.SelectedIndex = this.MetaNameDropDown1.Items.IndexOf(this.MetaNameDropDown1.Items.FindByText(this.filterPropertyDefinitionName(this.m_SearchData.MetaPropertyClauses[0].PropertyName)));
				this.MetaOperatorDropDown1.Items[this.MetaOperatorDropDown1.SelectedIndex].Selected = false;
				this.MetaOperatorDropDown1.SelectedIndex = this.MetaOperatorDropDown1.Items.IndexOf(this.MetaOperatorDropDown1.Items.FindByText(this.m_SearchData.MetaPropertyClauses[0].ClauseOperator));
				this.MetaValueTextBox1.Text = this.m_SearchData.MetaPropertyClauses[0].PropertyValue;
			}

			// second query clause
			if (this.m_SearchData.MetaPropertyClauses.GetLength(0) > 1)
			{
				this.MetaNameDropDown2.SelectedIndex = this.MetaNameDropDown2.Items.IndexOf(this.MetaNameDropDown2.Items.FindByText(this.filterPropertyDefinitionName(this.m_SearchData.MetaPropertyClauses[1].PropertyName)));
				this.MetaOperatorDropDown2.Items[this.MetaOperatorDropDown2.SelectedIndex].Selected = false;
				this.MetaOperatorDropDown2.SelectedIndex = this.MetaOperatorDropDown2.Items.IndexOf(this.MetaOperatorDropDown2.Items.FindByText(this.m_SearchData.MetaPropertyClauses[1].ClauseOperator));
				this.MetaValueTextBox2.Text = this.m_SearchData.MetaPropertyClauses[1].PropertyValue;
			}

			// third query clause
			if (this.m_SearchData.MetaPropertyClauses.GetLength(0) > 2)
			{
				this.MetaNameDropDown3.SelectedIndex = this.MetaNameDropDown3.Items.IndexOf(this.MetaNameDropDown3.Items.FindByText(this.filterPropertyDefinitionName(this.m_SearchData.MetaPropertyClauses[2].PropertyName)));
				this.MetaOperatorDropDown3.Items[this.MetaOperatorDropDown3.SelectedIndex].Selected = false;
				this.MetaOperatorDropDown3.SelectedIndex = this.MetaOperatorDropDown3.Items.IndexOf(this.MetaOperatorDropDown3.Items.FindByText(this.m_SearchData.MetaPropertyClauses[2].ClauseOperator));
				this.MetaValueTextBox3.Text = this.m_SearchData.MetaPropertyClauses[2].PropertyValue;
			}
		}

		/// <summary>
		///		Refresh the Search Data object using data from the UI.
		/// </summary>
		public void RefreshSearchDataFromUI()
		{
			this.m_SearchData.Reset();
			this.m_SearchData.SearchText = this.SearchTextBox.Text;
			this.SharepointServer = this.SharepointServerHidden.Text;
			this.SharepointWorkspace = this.SharepointWorkspaceHidden.Text;
			this.ResultsPageUrl = this.ResultsPageUrlHidden.Text;		

			if (this.MetaValueTextBox1.Text.Length > 0)
			{
				this.m_SearchData.AddMetaPropertyClause(SpsPropertyNamespace + this.MetaNameDropDown1.SelectedItem.Text, this.MetaOperatorDropDown1.SelectedItem.Text, this.MetaValueTextBox1.Text);
			}
			if (this.MetaValueTextBox2.Text.Length > 0)
			{
				this.m_SearchData.AddMetaPropertyClause(SpsPropertyNamespace + this.MetaNameDropDown2.SelectedItem.Text, this.MetaOperatorDropDown2.SelectedItem.Text, this.MetaValueTextBox2.Text);
			}
			if (this.MetaValueTextBox3.Text.Length > 0)
			{
				this.m_SearchData.AddMetaPropertyClause(SpsPropertyNamespace + this.MetaNameDropDown3.SelectedItem.Text, this.MetaOperatorDropDown3.SelectedItem.Text, this.MetaValueTextBox3.Text);
			}
		}

		/// <summary>
		///		Called when the search button is clicked.
		///	</summary>
		private void SearchButton_Click(object sender, System.EventArgs e)
		{
			if(CmsHttpContext.Current.Mode == PublishingMode.Published)
			{
				this.RefreshSearchDataFromUI();

				string strurl = SearchContext.AppendQueryParameters(ResultsPageUrl, SearchData.ToQueryStringFragment());
				Response.Redirect(strurl);
			}
		}

		/// <summary>
		///		Called when the advanced search button is clicked.
		///	</summary>
		private void AdvancedSearchButton_Click(object sender, System.EventArgs e)
		{
			// toggle search panel visibility
			this.AdvancedSearchPanel.Visible = !this.AdvancedSearchPanel.Visible;

			// set the proper text on the button
			this.ChooseAdvancedSearchButtonLabel();

			// when hiden, clear all meta property clause fields
			if (!this.AdvancedSearchPanel.Visible)
			{
				this.MetaValueTextBox1.Text = "";
				this.MetaValueTextBox2.Text = "";
				this.MetaValueTextBox3.Text = "";
				this.MetaOperatorDropDown1.SelectedIndex = 0;
				this.MetaOperatorDropDown2.SelectedIndex = 0;
				this.MetaOperatorDropDown3.SelectedIndex = 0;
				this.MetaNameDropDown1.SelectedIndex = 0;
				this.MetaNameDropDown2.SelectedIndex = 0;
				this.MetaNameDropDown3.SelectedIndex = 0;
			}
		}

		/// <summary>
		///		Set the Text of the advanced search button based on the state of the UI.
		/// </summary>
		private void ChooseAdvancedSearchButtonLabel()
		{
			string strLabel;
			if (this.AdvancedSearchPanel.Visible)
			{
				strLabel = ButtonSimpleLabel;
			} 
			else 
			{
				strLabel = ButtonAdvancedLabel;
			}
			this.AdvancedSearchButton.Text = strLabel;
		}

		/// <summary>
		///		Converts a qualified MSSharepoint Property definition to a simple name.
		/// </summary>
		/// <param name="propertyDefinitionName">The Property definition to convert.</param>
		/// <returns>Property definition name without namespace.</returns>
		private string filterPropertyDefinitionName (string propertyDefinitionName)
		{
			string propertyDefOnly = propertyDefinitionName;

			// filter Property definition only 
			if (propertyDefinitionName.StartsWith(SpsPropertyNamespace))
			{			
				// remove first occurrence
				propertyDefOnly = propertyDefinitionName.Remove(0, SpsPropertyNamespace.Length);
			}

			return propertyDefOnly;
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
			this.SearchButton.Click += new EventHandler(SearchButton_Click);
			this.AdvancedSearchButton.Click += new EventHandler(AdvancedSearchButton_Click);
			this.Load += new System.EventHandler(Page_Load);

		}
		#endregion
	}
}
