using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MovieMaker.HtmlService.MarkupConverter
{
	/// <summary>
	/// Reads an HTML page into an XmlElement tree of its elements, in no namespace and with
	/// lower-case names, so that the converters can search it with XPath.
	/// </summary>
	internal static class HtmlParser
	{
		private static readonly string[] VoidElements = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };

		private static readonly string[] RawTextElements = { "script", "style" };

		/// <summary>
		/// Returns an element that holds the page's top-level nodes, so that its InnerXml is the
		/// whole page without the doctype. With preserveWhitespace false, text made only of white
		/// space is left out; with true, the whole page is kept as it was written.
		/// </summary>
		public static XmlElement ParseHtml(string htmlString, bool preserveWhitespace)
		{
			XmlDocument document = new XmlDocument { PreserveWhitespace = preserveWhitespace };
			XmlElement root = document.CreateElement("document");
			document.AppendChild(root);

			List<XmlElement> openElements = new List<XmlElement> { root };
			HtmlLexicalAnalyzer lexer = new HtmlLexicalAnalyzer(htmlString);
			lexer.GetNextToken();
			while (lexer.NextTokenType != HtmlTokenType.EOF)
			{
				XmlElement current = openElements[openElements.Count - 1];
				switch (lexer.NextTokenType)
				{
					case HtmlTokenType.OpeningTagStart:
						lexer.GetNextToken();
						XmlElement element = ParseOpeningTag(lexer, document, out bool closed);
						if (element == null)
						{
							break;
						}
						current.AppendChild(element);
						if (RawTextElements.Contains(element.Name))
						{
							lexer.GetRawText(element.Name);
							if (lexer.NextToken.Length > 0)
							{
								element.AppendChild(new RawText(lexer.NextToken, document));
							}
						}
						else if (!closed)
						{
							openElements.Add(element);
						}
						break;
					case HtmlTokenType.ClosingTagStart:
						lexer.GetNextToken();
						string name = lexer.NextToken;
						while (lexer.NextTokenType != HtmlTokenType.TagEnd && lexer.NextTokenType != HtmlTokenType.EmptyTagEnd && lexer.NextTokenType != HtmlTokenType.EOF)
						{
							lexer.GetNextToken();
						}
						// The end tag closes the innermost open element of its name and every
						// element left open inside it; an end tag with no open element is ignored.
						int index = openElements.FindLastIndex(e => e.Name == name);
						if (index > 0)
						{
							openElements.RemoveRange(index, openElements.Count - index);
						}
						break;
					case HtmlTokenType.Text:
						if (preserveWhitespace || !string.IsNullOrWhiteSpace(lexer.NextToken))
						{
							current.AppendChild(document.CreateTextNode(lexer.NextToken));
						}
						break;
				}
				lexer.GetNextToken();
			}
			return root;
		}

		/// <summary>
		/// Reads a start tag's name and attributes up to its end. Returns null for a name that XML
		/// can't hold; closed is true for a void element or one ended by "/>".
		/// </summary>
		private static XmlElement ParseOpeningTag(HtmlLexicalAnalyzer lexer, XmlDocument document, out bool closed)
		{
			XmlElement element = IsXmlName(lexer.NextToken) ? document.CreateElement(lexer.NextToken) : null;
			closed = element == null || VoidElements.Contains(element.Name);
			if (element != null && !closed)
			{
				// Written out as <div></div>: a browser reads <div /> as an open tag.
				element.IsEmpty = false;
			}
			lexer.GetNextToken();
			while (lexer.NextTokenType == HtmlTokenType.Name)
			{
				string attributeName = lexer.NextToken;
				string attributeValue = string.Empty;
				lexer.GetNextToken();
				if (lexer.NextTokenType == HtmlTokenType.EqualSign)
				{
					lexer.GetNextToken();
					if (lexer.NextTokenType == HtmlTokenType.Atom)
					{
						attributeValue = lexer.NextToken;
						lexer.GetNextToken();
					}
				}
				// xmlns and prefixed names can't stand on an element in no namespace; an HTML page
				// does not need them.
				if (element != null && IsXmlName(attributeName) && attributeName != "xmlns" && !element.HasAttribute(attributeName))
				{
					element.SetAttribute(attributeName, attributeValue);
				}
			}
			closed |= lexer.NextTokenType == HtmlTokenType.EmptyTagEnd;
			return element;
		}

		/// <summary>
		/// The content of a script or style element, written out as it was read: a browser reads
		/// no entities there, so "a &lt; b" would no longer be the same script.
		/// </summary>
		private class RawText : XmlText
		{
			public RawText(string data, XmlDocument document) : base(data, document)
			{
			}

			public override void WriteTo(XmlWriter writer)
			{
				writer.WriteRaw(this.Data);
			}
		}

		private static bool IsXmlName(string name)
		{
			try
			{
				XmlConvert.VerifyNCName(name);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}
	}
}
