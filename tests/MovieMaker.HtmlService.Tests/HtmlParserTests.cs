/*
 * Tests HtmlParser.ParseHtml, which turns loose HTML into an XmlElement tree whose only element
 * child is html. The flag picks reading, where whitespace-only text is dropped, or writing back,
 * where whitespace is kept and elements such as empty scripts and divs keep their end tags.
 */
using System.Linq;
using System.Xml;
using MovieMaker.HtmlService.MarkupConverter;
using Xunit;

namespace MovieMaker.HtmlService.Tests
{
	public class HtmlParserTests
	{
		/// <summary>
		/// Holds uppercase tags and attributes, unquoted values, entities, void tags, script text
		/// with markup in it, a span left open, and a stray &lt;/p&gt;.
		/// </summary>
		private const string Page = "<!DOCTYPE html>\n<HTML><head><meta charset=utf-8><script src=\"a.js\"></script>"
			+ "<script id='moban'>if (a<b) { x = \"</div>\"; }</script></head>\n<body>\n"
			+ "  <div class=\"textBox\" ID='t1' data-x=a&amp;b><div class=\"textInner\"><span>A&lt;B&#65;&#x42;&nbsp;</span><br/><img src=x.png><span>open</div></div>\n"
			+ "  </p><div class=\"empty\"></div>\n</body></html>";

		[Fact]
		public void ParseHtml_ReadsPageIntoElementsWithDecodedTextAndAttributes()
		{
			XmlElement root = HtmlParser.ParseHtml(Page, false);

			XmlElement box = (XmlElement)root.SelectSingleNode("//div[@class='textBox']");
			// Attribute names are lowercased, so ID is read as id.
			Assert.Equal("t1", box.GetAttribute("id"));
			Assert.Equal("a&b", box.GetAttribute("data-x"));
			XmlElement inner = (XmlElement)box.SelectSingleNode("div[contains(@class,'text')]");
			// Named, decimal and hex entities are decoded, and &nbsp; becomes U+00A0.
			Assert.Equal("A<BAB\u00A0", inner.SelectSingleNode("span").InnerText);
			// br and img are void; the end tag of the inner div closes the span left open in it.
			Assert.Equal(new[] { "span", "br", "img", "span" }, Names(inner.ChildNodes));
			Assert.Equal("open", inner.LastChild.InnerText);
			// Script text is kept raw, so "<" and "</div>" inside it do not end the script.
			Assert.Equal("if (a<b) { x = \"</div>\"; }", root.SelectSingleNode("//script[@id='moban']").InnerText);
			// The stray </p> is ignored; the empty div is a sibling of the box.
			Assert.Equal(new[] { "div", "div" }, Names(root.SelectSingleNode("//body").ChildNodes));
			Assert.Equal(new[] { "html" }, Names(root.ChildNodes));
		}

		[Fact]
		public void ParseHtml_KeepsWhitespaceAndEndTagsOnlyWhenWritingBack()
		{
			XmlElement read = HtmlParser.ParseHtml(Page, false);
			XmlElement kept = HtmlParser.ParseHtml(Page, true);

			// Reading drops whitespace-only text nodes, and the write-back form keeps the five in
			// this page.
			Assert.Equal(0, read.SelectNodes("//text()[normalize-space(.)='']").Count);
			Assert.Equal(5, kept.SelectNodes("//text()[normalize-space(.)='']").Count);
			Assert.Contains("<script src=\"a.js\"></script><script id=\"moban\">if (a<b) { x = \"</div>\"; }</script>", kept.InnerXml);
			Assert.Contains("<div class=\"empty\"></div>", kept.InnerXml);
			// Void tags are written in self-closed XML form.
			Assert.Contains("<br />", kept.InnerXml);
			Assert.DoesNotContain("DOCTYPE", kept.InnerXml);
		}

		/// <summary>
		/// Only elements are named, so text nodes between them do not change the compared arrays.
		/// </summary>
		private static string[] Names(XmlNodeList nodes)
		{
			return nodes.OfType<XmlElement>().Select(node => node.Name).ToArray();
		}
	}
}
