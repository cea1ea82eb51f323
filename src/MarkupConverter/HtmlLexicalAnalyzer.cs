using System;
using System.Net;

namespace MovieMaker.HtmlService.MarkupConverter
{
	/// <summary>
	/// Splits HTML markup into tokens for HtmlParser. Outside a tag it gives text, comments and tag
	/// starts; inside a tag, names, equal signs, attribute values (atoms) and the tag's end.
	/// </summary>
	internal class HtmlLexicalAnalyzer
	{
		private readonly string _input;

		private int _position;

		private bool _insideTag;

		private bool _afterEqualSign;

		public HtmlLexicalAnalyzer(string input)
		{
			this._input = input;
		}

		public HtmlTokenType NextTokenType { get; private set; }

		/// <summary>
		/// The token's text: a lower-case name, a decoded atom or text, or a comment's content.
		/// </summary>
		public string NextToken { get; private set; }

		public void GetNextToken()
		{
			this.NextToken = string.Empty;
			if (this._insideTag)
			{
				this.GetNextTagToken();
			}
			else if (this._position >= this._input.Length)
			{
				this.NextTokenType = HtmlTokenType.EOF;
			}
			else if (this.StartsWith("<!--"))
			{
				this.NextTokenType = HtmlTokenType.Comment;
				this.NextToken = this.ReadUntil("-->", 4);
			}
			else if (this.StartsWith("<!") || this.StartsWith("<?"))
			{
				// A doctype or processing instruction is given as a comment, which the parser drops.
				this.NextTokenType = HtmlTokenType.Comment;
				this.NextToken = this.ReadUntil(">", 2);
			}
			else if (this.StartsWith("</") && this.IsLetterAt(this._position + 2))
			{
				this.NextTokenType = HtmlTokenType.ClosingTagStart;
				this._position += 2;
				this._insideTag = true;
			}
			else if (this.StartsWith("<") && this.IsLetterAt(this._position + 1))
			{
				this.NextTokenType = HtmlTokenType.OpeningTagStart;
				this._position += 1;
				this._insideTag = true;
			}
			else
			{
				// A '<' that starts no tag is text.
				int end = this._position + 1;
				while (end < this._input.Length && !this.StartsTagAt(end))
				{
					end++;
				}
				this.NextTokenType = HtmlTokenType.Text;
				this.NextToken = WebUtility.HtmlDecode(this._input.Substring(this._position, end - this._position));
				this._position = end;
			}
		}

		/// <summary>
		/// Reads the content of a script or style element as it stands, up to its end tag, which
		/// comes next as a ClosingTagStart.
		/// </summary>
		public void GetRawText(string tagName)
		{
			int end = this._input.IndexOf("</" + tagName, this._position, StringComparison.OrdinalIgnoreCase);
			if (end < 0)
			{
				end = this._input.Length;
			}
			this.NextTokenType = HtmlTokenType.Text;
			this.NextToken = this._input.Substring(this._position, end - this._position);
			this._position = end;
		}

		private void GetNextTagToken()
		{
			while (this._position < this._input.Length && char.IsWhiteSpace(this._input[this._position]))
			{
				this._position++;
			}
			if (this._position >= this._input.Length)
			{
				this.NextTokenType = HtmlTokenType.EOF;
				this._insideTag = false;
				return;
			}
			char c = this._input[this._position];
			if (c == '>' || this.StartsWith("/>"))
			{
				this.NextTokenType = c == '>' ? HtmlTokenType.TagEnd : HtmlTokenType.EmptyTagEnd;
				this._position += c == '>' ? 1 : 2;
				this._insideTag = false;
			}
			else if (c == '=')
			{
				this.NextTokenType = HtmlTokenType.EqualSign;
				this._position++;
				this._afterEqualSign = true;
				return;
			}
			else if (c == '"' || c == '\'')
			{
				int end = this._input.IndexOf(c, this._position + 1);
				if (end < 0)
				{
					end = this._input.Length;
				}
				this.NextTokenType = HtmlTokenType.Atom;
				this.NextToken = WebUtility.HtmlDecode(this._input.Substring(this._position + 1, end - this._position - 1));
				this._position = Math.Min(end + 1, this._input.Length);
			}
			else
			{
				// An unquoted value runs to white space or '>'; a name also stops at '=' and '/'.
				int end = this._position;
				while (end < this._input.Length && !char.IsWhiteSpace(this._input[end]) && this._input[end] != '>'
					&& (this._afterEqualSign || (this._input[end] != '=' && this._input[end] != '/')))
				{
					end++;
				}
				if (end == this._position)
				{
					// A stray '/' inside a tag is skipped.
					this._position++;
					this.GetNextTagToken();
					return;
				}
				string token = this._input.Substring(this._position, end - this._position);
				this.NextTokenType = this._afterEqualSign ? HtmlTokenType.Atom : HtmlTokenType.Name;
				this.NextToken = this._afterEqualSign ? WebUtility.HtmlDecode(token) : token.ToLowerInvariant();
				this._position = end;
			}
			this._afterEqualSign = false;
		}

		private string ReadUntil(string terminator, int startLength)
		{
			int start = this._position + startLength;
			int end = this._input.IndexOf(terminator, start, StringComparison.Ordinal);
			if (end < 0)
			{
				end = this._input.Length;
			}
			this._position = Math.Min(end + terminator.Length, this._input.Length);
			return this._input.Substring(start, end - start);
		}

		private bool StartsWith(string text)
		{
			return string.CompareOrdinal(this._input, this._position, text, 0, text.Length) == 0;
		}

		private bool StartsTagAt(int index)
		{
			return this._input[index] == '<' && index + 1 < this._input.Length
				&& (this.IsLetterAt(index + 1) || this._input[index + 1] == '/' || this._input[index + 1] == '!' || this._input[index + 1] == '?');
		}

		private bool IsLetterAt(int index)
		{
			return index < this._input.Length && char.IsLetter(this._input[index]);
		}
	}
}
