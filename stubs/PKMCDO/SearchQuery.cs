// Part of the SharePoint Portal Server stand-in (see KnowledgeWorkspace.cs): reads the search
// commands that CmsSearch writes, and nothing else.
namespace PKMCDO
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;

	/// <summary>
	///		A search command: select "prop", ... from scope('deep traversal of "/WORKSPACE"') where
	///		clause and clause ... order by "rank" desc; each clause is freetext ('words'),
	///		CONTAINS ("prop", 'value') or ("prop" OP 'value' ).
	/// </summary>
	public class SearchQuery
	{
		/// <summary>
		///		Name of the property that holds a document's rank.
		/// </summary>
		public const string RankProperty = "urn:schemas.microsoft.com:fulltextqueryinfo:rank";

		/// <summary>
		///		A token: a quoted name ("), a quoted literal ('), an operator or punctuation, or a word.
		/// </summary>
		private static readonly Regex Token = new Regex("\\G\\s*(?:(\"(?:[^\"]|\"\")*\")|('(?:[^']|'')*')|(<>|!=|<=|>=|[=<>(),])|(\\w+))");

		/// <summary>
		///		The operators of a comparison clause.
		/// </summary>
		private static readonly string[] Operators = { "=", "<>", "!=", "<", ">", "<=", ">=", "like" };

		private List<string> m_tokens = new List<string>();
		private int m_next;
		private List<string> m_columns = new List<string>();
		private string m_scope;
		private HashSet<string> m_words;

		/// <summary>
		///		The property clauses, each as property name, operator and value.
		/// </summary>
		private List<string[]> m_clauses = new List<string[]>();

		/// <summary>
		///		Reads a search command.
		/// </summary>
		/// <exception cref="System.FormatException">The command can't be read.</exception>
		public SearchQuery(string commandText)
		{
			int end = 0;
			for (Match match = Token.Match(commandText); match.Success; match = match.NextMatch())
			{
				this.m_tokens.Add(match.Groups[1].Value + match.Groups[2].Value + match.Groups[3].Value + match.Groups[4].Value.ToLowerInvariant());
				end = match.Index + match.Length;
			}
			if (commandText.Substring(end).Trim().Length > 0)
			{
				throw new FormatException("Unexpected text: " + commandText.Substring(end));
			}

			this.Expect("select");
			do
			{
				this.m_columns.Add(this.Quoted('"'));
			} while (this.Accept(","));
			this.Expect("from");
			this.Expect("scope");
			this.Expect("(");
			Match scope = Regex.Match(this.Quoted('\''), "^deep traversal of \"(.*)\"$", RegexOptions.IgnoreCase);
			if (!scope.Success)
			{
				throw new FormatException("Unexpected scope.");
			}
			this.m_scope = scope.Groups[1].Value;
			this.Expect(")");
			this.Expect("where");
			do
			{
				this.ReadClause();
			} while (this.Accept("and"));
			this.Expect("order");
			this.Expect("by");
			this.Quoted('"');
			this.Expect("desc");
			if (this.m_next < this.m_tokens.Count)
			{
				throw new FormatException("Unexpected text: " + this.m_tokens[this.m_next]);
			}
		}

		/// <summary>
		///		Gets the selected property names, in their order.
		/// </summary>
		public List<string> Columns
		{
			get { return this.m_columns; }
		}

		/// <summary>
		///		Gets the path that the search traverses.
		/// </summary>
		public string Scope
		{
			get { return this.m_scope; }
		}

		/// <summary>
		///		Ranks a document.
		/// </summary>
		/// <param name="properties">The document's properties.</param>
		/// <param name="text">Its title and text.</param>
		/// <returns>How often the freetext words occur (0 without freetext), or -1 when the document does not match.</returns>
		public int Rank(Dictionary<string, object> properties, string text)
		{
			int rank = 0;
			if (this.m_words != null)
			{
				foreach (Match word in Regex.Matches(text, "\\w+"))
				{
					rank += this.m_words.Contains(word.Value) ? 1 : 0;
				}
				if (rank == 0)
				{
					return -1;
				}
			}
			foreach (string[] clause in this.m_clauses)
			{
				object value;
				if (!properties.TryGetValue(clause[0], out value) || !Compare(Convert.ToString(value, CultureInfo.InvariantCulture), clause[1], clause[2]))
				{
					return -1;
				}
			}
			return rank;
		}

		/// <summary>
		///		Compares a property's value with a literal: as numbers when both are numbers, else as text, ignoring case.
		/// </summary>
		private static bool Compare(string value, string clauseOperator, string literal)
		{
			if (clauseOperator == "contains")
			{
				return value.IndexOf(literal, StringComparison.OrdinalIgnoreCase) >= 0;
			}
			if (clauseOperator == "like")
			{
				string pattern = Regex.Escape(literal).Replace("%", ".*").Replace("_", ".");
				return Regex.IsMatch(value, "^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			}

			double number, other;
			int order = String.Compare(value, literal, StringComparison.OrdinalIgnoreCase);
			if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				&& Double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out other))
			{
				order = number.CompareTo(other);
			}
			switch (clauseOperator)
			{
				case "=": return order == 0;
				case "<": return order < 0;
				case ">": return order > 0;
				case "<=": return order <= 0;
				case ">=": return order >= 0;
				default: return order != 0;
			}
		}

		/// <summary>
		///		Reads one clause of the where part.
		/// </summary>
		private void ReadClause()
		{
			if (this.Accept("freetext"))
			{
				this.Expect("(");
				this.m_words = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (Match word in Regex.Matches(this.Quoted('\''), "\\w+"))
				{
					this.m_words.Add(word.Value);
				}
				this.Expect(")");
				return;
			}

			bool contains = this.Accept("contains");
			this.Expect("(");
			string name = this.Quoted('"');
			string clauseOperator = contains ? "contains" : this.Next();
			if (contains)
			{
				this.Expect(",");
			}
			else if (Array.IndexOf(Operators, clauseOperator) < 0)
			{
				throw new FormatException("Unexpected operator: " + clauseOperator);
			}
			this.m_clauses.Add(new string[] { name, clauseOperator, this.Quoted('\'') });
			this.Expect(")");
		}

		/// <summary>
		///		Takes the next token.
		/// </summary>
		private string Next()
		{
			if (this.m_next == this.m_tokens.Count)
			{
				throw new FormatException("Unexpected end of the command.");
			}
			return this.m_tokens[this.m_next++];
		}

		/// <summary>
		///		Takes the next token when it is the one given.
		/// </summary>
		private bool Accept(string token)
		{
			bool accepted = this.m_next < this.m_tokens.Count && this.m_tokens[this.m_next] == token;
			this.m_next += accepted ? 1 : 0;
			return accepted;
		}

		/// <summary>
		///		Takes the next token, which must be the one given.
		/// </summary>
		private void Expect(string token)
		{
			if (!this.Accept(token))
			{
				throw new FormatException("Expected: " + token);
			}
		}

		/// <summary>
		///		Takes the next token, which must be quoted with the given quote, and returns its unquoted text.
		/// </summary>
		private string Quoted(char quote)
		{
			string token = this.Next();
			if (token.Length < 2 || token[0] != quote)
			{
				throw new FormatException("Expected a text quoted with " + quote);
			}
			return token.Substring(1, token.Length - 2).Replace(new string(quote, 2), quote.ToString());
		}
	}
}
