// Stand-in for the CMS's publishing API (assembly Microsoft.ContentManagement.Publishing), whose
// host can't be had on this machine: the site is always its published view, and a visitor may
// browse every URL but those listed, separated by ';', in the web application's appSettings key
// CmsDeniedUrls.
namespace Microsoft.ContentManagement.Publishing
{
	using System;
	using System.Configuration;

	/// <summary>
	///		The view of the site a request is served in.
	/// </summary>
	public enum PublishingMode
	{
		/// <summary>
		///		The view that visitors see.
		/// </summary>
		Published
	}

	/// <summary>
	///		The CMS's context of the current request.
	/// </summary>
	public class CmsHttpContext
	{
		/// <summary>
		///		Name of the appSettings key that lists the URLs no visitor may browse.
		/// </summary>
		private const string DeniedUrlsKey = "CmsDeniedUrls";

		private static CmsHttpContext m_current = new CmsHttpContext();

		/// <summary>
		///		Gets the context of the current request.
		/// </summary>
		public static CmsHttpContext Current
		{
			get { return m_current; }
		}

		/// <summary>
		///		Gets the view the request is served in: always the published one.
		/// </summary>
		public PublishingMode Mode
		{
			get { return PublishingMode.Published; }
		}

		/// <summary>
		///		Tells whether the visitor may browse a URL.
		/// </summary>
		/// <param name="url">The URL to browse.</param>
		/// <returns>False for the URLs listed in CmsDeniedUrls, true for any other.</returns>
		public bool UserHasRightToBrowse(string url)
		{
			string deniedUrls = ConfigurationManager.AppSettings[DeniedUrlsKey];
			return deniedUrls == null || Array.IndexOf(deniedUrls.Split(';'), url) < 0;
		}
	}
}
