/*
 * Tests HtmlCssParser's static methods, each of which reads one CSS value and stores strings in a
 * Hashtable under the property's name or under names derived from it. A value that is not accepted
 * leaves the table without that key, so a lookup gives null or the table stays empty. Most methods
 * take (value, ref index, table, ...), and Run calls them with index 0 on a fresh table.
 */
using System.Collections;
using MovieMaker.HtmlService.MarkupConverter;
using Xunit;

namespace MovieMaker.HtmlService.Tests
{
	public class HtmlCssParserTests
	{
		/// <summary>
		/// Matches the shape of the parse methods, so method groups such as ParseCssBackground can
		/// be passed to Run directly, and methods with extra arguments through a lambda.
		/// </summary>
		private delegate void Parse(string value, ref int index, Hashtable table);

		private static Hashtable Run(Parse parse, string value)
		{
			Hashtable table = new Hashtable();
			int index = 0;
			parse(value, ref index, table);
			return table;
		}

		/// <summary>
		/// mustBeNonNegative defaults to true, so a negative size is rejected unless the caller
		/// passes false.
		/// </summary>
		private static Hashtable Size(string name, string value, bool mustBeNonNegative = true)
		{
			return Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseCssSize(v, ref i, t, name, mustBeNonNegative), value);
		}

		[Fact]
		public void ParseCssSize_StoresNumbersPercentagesAndFractions()
		{
			// px is dropped and a unitless number is kept; left keeps its % sign, but width turns
			// 25% into the fraction 0.25.
			Assert.Equal("120", Size("font-size", "120px")["font-size"]);
			Assert.Equal("1.5", Size("line-height", "1.5")["line-height"]);
			Assert.Equal("12.5%", Size("left", "12.5%")["left"]);
			Assert.Equal("0.25", Size("width", "25%")["width"]);
			Assert.Equal("-3", Size("text-indent", "-3px", false)["text-indent"]);
			// -3px is rejected under the default non-negative rule, and so are keywords and em
			// units.
			Assert.Empty(Size("left", "-3px"));
			Assert.Empty(Size("line-height", "normal"));
			Assert.Empty(Size("font-size", "2em"));
		}

		[Fact]
		public void ParseWebkitTransform_ReadsRotateSkewAndScale()
		{
			Hashtable table = Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseWebkitTransform(v, ref i, t, "-webkit-transform", true),
				"rotate(30deg) skew(10deg,5deg) scale(1.2, 0.8)");
			// Each transform function gets its own key, and scale is stored as "x,y".
			Assert.Equal(new object[] { "30", "10", "5", "1.2,0.8" }, new[] { table["rotate"], table["skewX"], table["skewY"], table["scale"] });

			table = Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseWebkitTransform(v, ref i, t, "transform", true), "skewY(-4deg) scale(2)");
			// scale with one argument is stored for both axes, and skewY alone leaves skewX unset.
			Assert.Equal(new object[] { null, "-4", "2,2" }, new[] { table["skewX"], table["skewY"], table["scale"] });
		}

		/// <summary>
		/// Forms that a WPF BrushConverter reads: #abc is doubled to #aabbcc, rgb gains an FF alpha
		/// in front, rgba alpha 0.5 gives 80, names are kept, and malformed values store nothing.
		/// </summary>
		[Theory]
		[InlineData("#112233", "#112233")]
		[InlineData("#abc", "#aabbcc")]
		[InlineData("rgb(255, 0, 16)", "#FFFF0010")]
		[InlineData("rgba(255,0,0,0.5)", "#80FF0000")]
		[InlineData("Red", "Red")]
		[InlineData("#12", null)]
		[InlineData("rgb(1,2)", null)]
		public void ParseCssColor_GivesBrushConverterForms(string value, string expected)
		{
			Assert.Equal(expected, Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseCssColor(v, ref i, t, "color"), value)["color"]);
		}

		[Fact]
		public void ParseCssBackgroundAndBorder_PickTheirPartsFromTheShorthand()
		{
			// Only the colour is taken from the shorthand; url, repeat and position are skipped,
			// and none stores nothing.
			Assert.Equal("#FF0000FF", Run(HtmlCssParser.ParseCssBackground, "url(a.png) no-repeat center rgb(0, 0, 255)")["background"]);
			Assert.Empty(Run(HtmlCssParser.ParseCssBackground, "none"));

			Hashtable border = Run(HtmlCssParser.ParseCssBorder, "2px solid red");
			// Width, style and colour are each spread to all four sides, as the one key per side
			// sampled here shows.
			Assert.Equal(new object[] { "2", "solid", "red" }, new[] { border["border-left-width"], border["border-top-style"], border["border-bottom-color"] });
		}

		[Fact]
		public void ParseCssRectangleProperty_SpreadsOneToFourValues()
		{
			Hashtable table = Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseCssRectangleProperty(v, ref i, t, "margin"), "1px 2px 3px");
			// With three values, left copies right; with one value, every side gets it.
			Assert.Equal(new object[] { "1", "2", "3", "2" }, new[] { table["margin-top"], table["margin-right"], table["margin-bottom"], table["margin-left"] });

			table = Run((string v, ref int i, Hashtable t) => HtmlCssParser.ParseCssRectangleProperty(v, ref i, t, "padding"), "4px");
			Assert.Equal(new object[] { "4", "4" }, new[] { table["padding-top"], table["padding-left"] });
		}

		[Fact]
		public void ParseCssFont_ReadsShorthandIntoXamlForms()
		{
			Hashtable table = new Hashtable();
			// ParseCssFont takes no index; italic becomes Italic, 700 becomes Bold, 16px/1.5
			// splits into size and line height, and the family list loses its quotes and the
			// spaces after commas.
			HtmlCssParser.ParseCssFont("italic small-caps 700 16px/1.5 'Times New Roman', Arial", table);
			Assert.Equal(new object[] { "Italic", "small-caps", "Bold", "16", "1.5", "Times New Roman,Arial" },
				new[] { table["font-style"], table["font-variant"], table["font-weight"], table["font-size"], table["line-height"], table["font-family"] });

			// Matching ignores case and the output is capitalised; a value outside the known
			// keywords is dropped.
			Assert.Equal("Center", Run(HtmlCssParser.ParseCssTextAlign, "CENTER")["text-align"]);
			Assert.Empty(Run(HtmlCssParser.ParseCssTextAlign, "middle"));
			// One outer pair of quotes is removed, and the inner quote characters stay.
			Assert.Equal("\"quoted'", HtmlCssParser.UnQuote("'\"quoted''"));
		}

		[Fact]
		public void ParseCssViewBoxAndIndex_ReadNumbers()
		{
			Hashtable table = new Hashtable();
			// Commas and spaces both separate values; right is -10 + 100 = 90 and bottom is 5 + 50
			// = 55.
			HtmlCssParser.ParseCssViewBoxProperty("viewBox", "-10,5 100 50", table);
			Assert.Equal(new object[] { "-10", "5", "90", "55" }, new[] { table["viewBox-left"], table["viewBox-top"], table["viewBox-right"], table["viewBox-bottom"] });

			HtmlCssParser.ParseIndex("7", table, "z-index");
			// A non-integer value such as auto stores no key at all.
			HtmlCssParser.ParseIndex("auto", table, "other");
			Assert.Equal("7", table["z-index"]);
			Assert.False(table.ContainsKey("other"));
		}
	}
}
