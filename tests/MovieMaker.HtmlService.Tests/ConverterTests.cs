/*
 * Tests that read a page file into edit models with HtmlToXamlConverter.Converter and write models
 * back into HTML with XamlToHtmlByDocument.SaveHtml, then reread the page to check the round trip.
 * SaveHtml takes the page path, a full-screen output path and the items; it rewrites the page in
 * place and fills the second file. Each test gets its own temp folder from the constructor, writes
 * its pages there through Write, and Dispose deletes the folder with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using MovieMaker.Models.Model.EditDataModel;
using Xunit;

namespace MovieMaker.HtmlService.Tests
{
	public class ConverterTests : IDisposable
	{
		/// <summary>
		/// Two groups each holding one child, a plain div item, an svg with a viewBox and three
		/// shapes, an svg whose only path has no d attribute, and an svg with no shapes; the
		/// asserts below expect width and height as fractions (50% gives 0.5) but left and top as
		/// plain percent numbers (10% gives 10).
		/// </summary>
		private const string SvgPage = @"<!DOCTYPE html>
<html><head><title>t</title></head><body>
<div class=""svgPanel"" id=""g1"" style=""width:50%;height:40%;left:10%;top:5%;-webkit-transform:rotate(10deg) skew(2deg,3deg);z-index:2;opacity:0.8;background:#ff0000"">
  <div class=""svgchildelement"" id=""g1c1"" style=""width:25%;height:50%;left:1%;top:2%""></div>
</div>
<div class=""svgPanel"" id=""g2"" style=""width:30%;height:30%;left:60%;top:60%"">
  <div class=""svgchildelement"" id=""g2c1"" style=""width:100%;height:100%;left:0%;top:0%""></div>
</div>
<div class=""svgelement"" id=""d1"" style=""width:20%;height:10%;left:5%;top:70%;transform:rotate(-15deg);z-index:3;background:rgb(0,0,255)""></div>
<svg class=""svgelement"" id=""s1"" viewBox=""10 20 100 50"" style=""width:25%;height:20%;left:70%;top:10%"">
  <path d=""M0 0 L100 50"" style=""stroke:#000000;stroke-width:2px;fill:none""/>
  <circle cx=""50"" cy=""25"" r=""20"" style=""fill:yellow""></circle>
  <rect x=""10"" y=""5"" width=""30"" height=""20""/>
</svg>
<svg class=""svgelement"" id=""s2"" style=""width:5%;height:5%;left:1%;top:1%""><path style=""stroke:#000000""/></svg>
<svg class=""svgelement"" id=""s3"" style=""width:5%;height:5%;left:2%;top:2%""></svg>
</body></html>";

		/// <summary>
		/// t1's inner div has only a font size and no transform, so saving must add the scale; t2's
		/// inner div already has a transform and an old span that saving must replace.
		/// </summary>
		private const string TextPage = @"<!DOCTYPE html>
<html><body>
<div class=""textBox"" id=""t1"" style=""width:10px;height:10px;left:1%;top:1%""><div class=""textInner"" style=""font-size:20px""></div></div>
<div class=""textBox"" id=""t2"" style=""width:10px;height:10px;left:2%;top:2%""><div class=""textInner"" style=""-webkit-transform:scale(1, 1)""><div><span>old</span></div></div></div>
</body></html>";

		/// <summary>
		/// Template for TextModel.SectionContent; string.Format puts the paragraphs at {0}, and an
		/// empty argument gives a box with no text.
		/// </summary>
		private const string Section = @"<Section xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xml:space=""preserve"" FontSize=""20"">{0}</Section>";

		/// <summary>
		/// A new Guid per instance gives each test its own folder, so the files that tests write
		/// never collide.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "htmlservice-tests-" + Guid.NewGuid().ToString("N"));

		public ConverterTests()
		{
			Directory.CreateDirectory(this._folder);
		}

		public void Dispose()
		{
			Directory.Delete(this._folder, true);
		}

		/// <summary>
		/// Returns the full path, which is what Converter and SaveHtml take.
		/// </summary>
		private string Write(string name, string content)
		{
			string path = Path.Combine(this._folder, name);
			File.WriteAllText(path, content);
			return path;
		}

		[Fact]
		public void Converter_ReadsGroupsItemsAndSvgShapes()
		{
			var items = new HtmlToXamlConverter().Converter(this.Write("page.html", SvgPage)).ToList();

			var groups = items.OfType<SvgGroupModel>().ToList();
			Assert.Equal(new[] { "g1", "g2" }, groups.Select(g => g.ID));
			// Each group holds only its own children.
			Assert.Equal(new[] { "g1c1" }, groups[0].SvgItemList.Select(c => c.ID));
			Assert.Equal(new[] { "g2c1" }, groups[1].SvgItemList.Select(c => c.ID));
			SvgGroupModel g1 = groups[0];
			// Worked through g1's style: width:50% gives 0.5, left:10% gives 10, rotate(10deg)
			// gives 10, skew(2deg,3deg) gives SkewX 2 and SkewY 3, and a hex background is kept as
			// written; the boxed literals also fix the types, so Index must stay an int and Rotate
			// a double for Equal to pass.
			Assert.Equal(new object[] { 0.5, 0.4, 10d, 5d, 10d, 2d, 3d, 2, 0.8, "#ff0000" },
				new object[] { g1.Width, g1.Height, g1.Left, g1.Top, g1.Rotate, g1.SkewX, g1.SkewY, g1.Index, g1.Opacity, g1.Background });
			SvgItemModel child = (SvgItemModel)g1.SvgItemList[0];
			// Child sizes follow the same rule as groups: 25% becomes 0.25, while left:1% stays 1.
			Assert.Equal(new[] { 0.25, 0.5, 1, 2 }, new[] { child.Width, child.Height, child.Left, child.Top });

			SvgItemModel div = items.OfType<SvgItemModel>().Single(i => i.ID == "d1");
			// The unprefixed transform is read like -webkit-transform, and rgb(0,0,255) comes back
			// in ARGB form with an opaque FF alpha.
			Assert.Equal(new object[] { -15d, 3, "#FF0000FF" }, new object[] { div.Rotate, div.Index, div.Background });

			// A path without data is skipped, and an svg with no shapes is an empty box.
			Assert.Equal(new[] { 0, 0 }, items.OfType<SvgBoxModel>().Skip(1).Select(s => s.SvgItemList.Count));
			// The first box is s1, so the boxes come out in page order.
			SvgBoxModel svg = items.OfType<SvgBoxModel>().First();
			// The viewBox "10 20 100 50" becomes margins: right is 10 + 100 = 110 and bottom is 20
			// + 50 = 70.
			Assert.Equal(new[] { 10d, 20d, 110d, 70d }, new[] { svg.Margin_Left, svg.Margin_Top, svg.Margin_Right, svg.Margin_Bottom });
			Assert.Equal(new[] { 0.25, 0.2, 70, 10 }, new[] { svg.Width, svg.Height, svg.Left, svg.Top });
			SvgPathModel path = (SvgPathModel)svg.SvgItemList[0];
			// fill:none becomes a colour with zero alpha, and stroke-width 2px loses its unit.
			Assert.Equal(new object[] { "M0 0 L100 50", "#000000", "#00FFFFFF", 2d }, new object[] { path.Data, path.Stroke, path.Fill, path.StrokeWidth });
			SvgCircleModel circle = (SvgCircleModel)svg.SvgItemList[1];
			// A named colour such as yellow is kept as its name.
			Assert.Equal(new object[] { 50d, 25d, 20d, "yellow" }, new object[] { circle.X, circle.Y, circle.Radius, circle.Fill });
			SvgRectModel rect = (SvgRectModel)svg.SvgItemList[2];
			Assert.Equal(new[] { 10d, 5, 30, 20 }, new[] { rect.X, rect.Y, rect.Width, rect.Height });
		}

		[Fact]
		public void SaveHtml_WritesMovedItemsBackSoThatTheyReadTheSame()
		{
			string page = this.Write("page.html", SvgPage);
			string fullScreen = Path.Combine(this._folder, "full.html");
			var items = new HtmlToXamlConverter().Converter(page).ToList();
			SvgBoxModel svg = items.OfType<SvgBoxModel>().First();
			// Only Left, Width and Rotate change, so Top, Height and the shapes must survive the
			// save untouched.
			svg.Left = 40;
			svg.Width = 0.5;
			svg.Rotate = 45;

			// The same items list is passed back, so SaveHtml matches the models to their elements
			// in the page by what they hold.
			new XamlToHtmlByDocument().SaveHtml(page, fullScreen, items);

			SvgBoxModel saved = new HtmlToXamlConverter().Converter(page).OfType<SvgBoxModel>().First();
			Assert.Equal(new[] { 40d, 10, 0.5, 0.2, 45 }, new[] { saved.Left, saved.Top, saved.Width, saved.Height, saved.Rotate });
			// The three shapes of s1 are still there after the rewrite.
			Assert.Equal(3, saved.SvgItemList.Count);
			// With no text boxes on this page, the full-screen file is the same as the page.
			Assert.Equal(File.ReadAllText(page), File.ReadAllText(fullScreen));
			// The doctype is written back, even though the parsed element tree holds none.
			Assert.StartsWith("<!DOCTYPE html>", File.ReadAllText(page));
		}

		[Fact]
		public void SaveHtml_WritesTextBoxesAfterAnEmptyOneWithSpansAndScale()
		{
			string page = this.Write("page.html", TextPage);
			string fullScreen = Path.Combine(this._folder, "full.html");
			// An empty Section gives a box with no runs; its style must still be rewritten in px
			// and percent.
			var empty = new TextModel { ID = "t1", Width = 100, Height = 50, Left = 11, Top = 12, SectionContent = string.Format(Section, "") };
			var text = new TextModel
			{
				ID = "t2", Width = 200, Height = 80, Left = 21, Top = 22, Rotate = 5, IsStickerModel = true,
				SectionContent = string.Format(Section, "<Paragraph><Run FontSize=\"30\">ab</Run></Paragraph>"),
				BubbleText = new BubbleTextModel { BubbleOriginalSize = "300,200", Alignment = "center" }
			};

			// The item list is given in page order, and the empty box comes first, so an empty box
			// must not stop the one after it from being written.
			new XamlToHtmlByDocument().SaveHtml(page, fullScreen, new EditItemBase[] { empty, text });

			string html = File.ReadAllText(page);
			// The style is written in the "name : value; " form with spaces, width and height in
			// px, left and top in percent.
			Assert.Contains("id=\"t1\" style=\"width : 100px; height : 50px; left : 11%; top : 12%; \"", html);
			Assert.Contains("width : 200px; height : 80px; left : 21%; top : 22%; ", html);
			Assert.Contains("bubble_original_size=\"300,200\"", html);
			// The run "ab" at font size 30 is written as one span per character.
			Assert.Contains("<span style=\"font-size : 30px; \">a</span><span style=\"font-size : 30px; \">b</span>", html);
			Assert.DoesNotContain("old", html);
			string full = File.ReadAllText(fullScreen);
			// In the full-screen copy 200 x 80 becomes 480 x 192, a factor of 2.4, the same factor
			// that the scale counted below uses.
			Assert.Contains("width : 480px; height : 192px;", full);
			// Both text boxes get the scale, also the one whose style had no transform.
			Assert.Equal(2, full.Split(new[] { "scale(2.4, 2.4)" }, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void EmptyPageOrFileName_AreRejected()
		{
			// The page holds only whitespace, which both calls treat as no page at all.
			string page = this.Write("empty.html", " \n ");
			Assert.Throws<ArgumentNullException>(() => new HtmlToXamlConverter().Converter(page));
			Assert.Throws<ArgumentNullException>(() => new XamlToHtmlByDocument().SaveHtml(page, page + "2", new EditItemBase[0]));
			// An empty page path gives a different exception type from a blank page.
			Assert.Throws<InvalidOperationException>(() => new XamlToHtmlByDocument().SaveHtml("", page, new EditItemBase[0]));
		}
	}
}
