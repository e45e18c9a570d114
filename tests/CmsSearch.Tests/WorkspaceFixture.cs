namespace CmsSearch.Tests
{
	using System;
	using System.IO;
	using Xunit;

	/// <summary>
	///		Writes the workspace http://localhost/Docs/ into a temp folder, once, and points SHAREPOINT_ROOT at it:
	///		a dozen documents, page01 to page12, where pageN holds "search" N times and odd ones are Ann Lee's,
	///		and private.htm, which holds it once.
	/// </summary>
	public class WorkspaceFixture : IDisposable
	{
		private string m_root = Path.Combine(Path.GetTempPath(), "cmssearch-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		///		Writes the documents and sets SHAREPOINT_ROOT.
		/// </summary>
		public WorkspaceFixture()
		{
			string folder = Path.Combine(this.m_root, "localhost", "Docs");
			Directory.CreateDirectory(folder);
			for (int page = 1; page <= 12; page++)
			{
				Write(Path.Combine(folder, string.Format("page{0:00}.htm", page)), "Page " + page, page % 2 == 1 ? "Ann Lee" : "Bob Stone",
					new string('x', page).Replace("x", "search "));
			}
			Write(Path.Combine(folder, "private.htm"), "Private", "Bob Stone", "search");
			Environment.SetEnvironmentVariable("SHAREPOINT_ROOT", this.m_root);
		}

		/// <summary>
		///		Writes one document with its title, author and text.
		/// </summary>
		private static void Write(string file, string title, string author, string text)
		{
			File.WriteAllText(file, string.Format("<html><head><title>{0}</title><meta name=\"Author\" content=\"{1}\"></head><body>{2}</body></html>", title, author, text));
		}

		/// <summary>
		///		Deletes the workspace.
		/// </summary>
		public void Dispose()
		{
			Directory.Delete(this.m_root, true);
		}
	}

	[CollectionDefinition("Workspace")]
	public class WorkspaceCollection : ICollectionFixture<WorkspaceFixture>
	{
	}
}
