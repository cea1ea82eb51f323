/*
 * Tests measuring rendered HTML through IHtmlToXamlConverter, where each test calls
 * SetChromiumWebBrowser before measuring; Size here is the WPF System.Windows.Size.
 */
using System.Windows;
using Xunit;

namespace MovieMaker.HtmlService.Tests
{
	public class MeasureTests
	{
		/// <summary>
		/// white-space:pre keeps the text on one line, so a longer text must be wider at the same
		/// height.
		/// </summary>
		private const string Style = "<div style=\"font-size:20px;white-space:pre\">{0}</div>";

		[Fact]
		public void CalcHtmlSize_MeasuresLongerTextWider()
		{
			IHtmlToXamlConverter converter = new HtmlToXamlConverter();
			converter.SetChromiumWebBrowser();

			Size shorter = converter.CalcHtmlSize(string.Format(Style, "<span>Hello</span>"));
			Size longer = converter.CalcHtmlSize(string.Format(Style, "<span>Hello, wide world</span>"));

			Assert.True(shorter.Width > 0 && shorter.Height > 0);
			Assert.True(longer.Width > shorter.Width);
			Assert.Equal(shorter.Height, longer.Height);
		}

		[Fact]
		public void CalcStickerHtmlSize_LowersTheFontUntilTheTextFits()
		{
			IHtmlToXamlConverter converter = new HtmlToXamlConverter();
			converter.SetChromiumWebBrowser();
			string html = "<div style=\"font-size:40px\">A sticker text that is much too large for its box</div>";

			// Returns the fitted font size with the measured size; the same 200 x 100 box is tried
			// at 0 and 90 degrees.
			var fit = converter.CalcStickerHtmlSize(html, new Size(200, 100), 0);
			var rotated = converter.CalcStickerHtmlSize(html, new Size(200, 100), 90);

			Assert.True(fit.Item1 > 1 && fit.Item1 < 40);
			Assert.True(fit.Item2.Height > 0 && fit.Item2.Height <= 100);
			// The width must match the box within one decimal place.
			Assert.Equal(200, fit.Item2.Width, 1);
			// At 90 degrees the width and height swap, so the rotated width equals the unrotated
			// height.
			Assert.Equal(fit.Item2.Height, rotated.Item2.Width, 1);
		}
	}
}
