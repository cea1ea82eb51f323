/*
 * Turns the text of single CSS declarations into entries of a Hashtable keyed by CSS property
 * name. Each value is normalised to a string such as a bare number, a hex colour or a capitalised
 * keyword. Most methods take the value and a ref cursor, read from the cursor with ParseWord or
 * the number pattern, and leave the cursor after what they consumed. This lets ParseCssFont chain
 * the style, weight, size and family readers over one string. Shorthands such as margin, border
 * and font are split here into the longhand names that they set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MovieMaker.HtmlService.MarkupConverter
{
	/// <summary>
	/// Parses CSS values into a property table under the property's name, in the forms that the
	/// converters read back: sizes as bare numbers, colours as WPF's brush converter takes them.
	/// A value that can't be parsed adds nothing. index is where parsing starts in the value and is
	/// moved past what was read.
	/// </summary>
	internal static class HtmlCssParser
	{
		/// <summary>
		/// Group 1 is a signed decimal such as -1.5 or .5, and group 2 is its unit letters or %. \G
		/// makes the match begin at the start position, after optional white space.
		/// </summary>
		private static readonly Regex NumberPattern = new Regex(@"\G\s*([+-]?(?:\d+(?:\.\d*)?|\.\d+))([a-zA-Z%]*)");

		/// <summary>
		/// Group 1 is a function name and group 2 its arguments up to the first closing
		/// parenthesis, as in rgb(1, 2, 3) or rotate(30deg).
		/// </summary>
		private static readonly Regex FunctionPattern = new Regex(@"([a-zA-Z]+)\s*\(([^)]*)\)");

		private static readonly string[] FontStyles = { "normal", "italic", "oblique" };

		/// <summary>
		/// Matched by position with XamlFontWeights, so both arrays must keep the same length and
		/// order.
		/// </summary>
		private static readonly string[] FontWeights = { "normal", "bold", "bolder", "lighter", "100", "200", "300", "400", "500", "600", "700", "800", "900" };

		// The XAML FontWeight of each entry of FontWeights.
		private static readonly string[] XamlFontWeights = { "Normal", "Bold", "ExtraBold", "Light", "Thin", "ExtraLight", "Light", "Normal", "Medium", "SemiBold", "Bold", "ExtraBold", "Black" };

		private static readonly string[] FontVariants = { "normal", "small-caps" };

		private static readonly string[] BorderStyles = { "none", "hidden", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset" };

		// Words of the background shorthand that are not its colour.
		private static readonly string[] BackgroundKeywords = { "none", "repeat", "repeat-x", "repeat-y", "no-repeat", "space", "round", "scroll", "fixed", "local", "top", "bottom", "left", "right", "center", "auto", "cover", "contain", "border-box", "padding-box", "content-box" };

		/// <summary>
		/// In CSS shorthand order, which the spread table in ParseCssRectangleProperty indexes.
		/// </summary>
		private static readonly string[] Sides = { "top", "right", "bottom", "left" };

		/// <summary>
		/// Strips one pair of matching quotes, so 'a b' gives a b; a value whose two ends differ is
		/// returned as it is.
		/// </summary>
		public static string UnQuote(string value)
		{
			if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}

		/// <summary>
		/// A length in px or with no unit is stored as the number; a percentage keeps its '%',
		/// but a percentage width or height is stored as a fraction of the parent.
		/// </summary>
		public static void ParseCssSize(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName, bool mustBeNonNegative)
		{
			// The start is clamped, so a cursor already past the end gives a failed match instead
			// of an exception.
			Match match = NumberPattern.Match(styleValue, Math.Min(nextIndex, styleValue.Length));
			if (!match.Success)
			{
				return;
			}
			// The cursor moves past the number and its unit before any check. A rejected value
			// such as -2px or 3em is therefore still consumed, and the caller carries on after it.
			nextIndex = match.Index + match.Length;
			double number = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
			string unit = match.Groups[2].Value.ToLowerInvariant();
			if (mustBeNonNegative && number < 0)
			{
				return;
			}
			// Examples: width 50% is stored as 0.5, margin-top 10% as 10%, font-size 12px as 12,
			// and 2em stores nothing.
			if (unit == "%" && (propertyName == "width" || propertyName == "height"))
			{
				localProperties[propertyName] = (number / 100).ToString(CultureInfo.InvariantCulture);
			}
			else if (unit == "%" || unit == "px" || unit.Length == 0)
			{
				localProperties[propertyName] = number.ToString(CultureInfo.InvariantCulture) + (unit == "%" ? "%" : string.Empty);
			}
		}

		/// <summary>
		/// #RRGGBB and #AARRGGBB as given, #RGB expanded, rgb() and rgba() as #AARRGGBB, a named
		/// colour as it is.
		/// </summary>
		public static void ParseCssColor(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName)
		{
			// Reads a single word; a colour function with spaces such as rgb(1, 2, 3) stays whole
			// because ParseWord keeps parenthesised text together.
			string color = ParseColor(ParseWord(styleValue, ref nextIndex));
			if (color != null)
			{
				localProperties[propertyName] = color;
			}
		}

		/// <summary>
		/// Keeps the colour of the background shorthand under "background".
		/// </summary>
		public static void ParseCssBackground(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			for (string word = ParseWord(styleValue, ref nextIndex); word.Length > 0; word = ParseWord(styleValue, ref nextIndex))
			{
				// Takes the first word that is not a keyword and parses as a colour. For
				// url(a.png) no-repeat #fff, url(a.png) fails as a colour, no-repeat is a keyword,
				// and #fff gives #ffffff.
				string color = BackgroundKeywords.Contains(word.ToLowerInvariant()) ? null : ParseColor(word);
				if (color != null)
				{
					localProperties["background"] = color;
					return;
				}
			}
		}

		/// <summary>
		/// rotate(Rdeg) as "rotate", skew(X, Y), skewX() and skewY() as "skewX" and "skewY",
		/// scale(a, b) as "scale" = "a,b".
		/// </summary>
		public static void ParseWebkitTransform(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName, bool mustBeNonNegative)
		{
			// Every function from the cursor to the end is read wherever it stands, so
			// rotate(30deg) scale(2) sets both rotate = 30 and scale = 2,2.
			foreach (Match function in FunctionPattern.Matches(styleValue.Substring(Math.Min(nextIndex, styleValue.Length))))
			{
				string[] values = function.Groups[2].Value.Split(',').Select(v => v.Trim()).ToArray();
				switch (function.Groups[1].Value.ToLowerInvariant())
				{
					case "rotate":
						AddAngle(localProperties, "rotate", values[0]);
						break;
					case "skew":
						AddAngle(localProperties, "skewX", values[0]);
						// With a single argument, skew sets skewY to 0.
						AddAngle(localProperties, "skewY", values.Length > 1 ? values[1] : "0");
						break;
					case "skewx":
						AddAngle(localProperties, "skewX", values[0]);
						break;
					case "skewy":
						AddAngle(localProperties, "skewY", values[0]);
						break;
					case "scale":
						// The scale is stored only if every argument is a number; a missing second
						// factor takes the value of the first.
						if (values.All(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double _)))
						{
							localProperties["scale"] = values[0] + "," + (values.Length > 1 ? values[1] : values[0]);
						}
						break;
				}
			}
			// The whole value counts as consumed, even where no function matched.
			nextIndex = styleValue.Length;
		}

		/// <summary>
		/// "minX minY width height" as viewBox-left, -top, -right (minX + width) and -bottom
		/// (minY + height).
		/// </summary>
		public static void ParseCssViewBoxProperty(string propertyName, string styleValue, Hashtable localProperties)
		{
			string[] values = styleValue.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			double[] numbers = new double[4];
			// Exactly four numbers are needed, separated by spaces or commas; otherwise nothing is
			// stored. For 10 20 100 50 the entries are left 10, top 20, right 110 and bottom 70.
			if (values.Length != 4 || !Enumerable.Range(0, 4).All(i => double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])))
			{
				return;
			}
			localProperties[propertyName + "-left"] = numbers[0].ToString(CultureInfo.InvariantCulture);
			localProperties[propertyName + "-top"] = numbers[1].ToString(CultureInfo.InvariantCulture);
			localProperties[propertyName + "-right"] = (numbers[0] + numbers[2]).ToString(CultureInfo.InvariantCulture);
			localProperties[propertyName + "-bottom"] = (numbers[1] + numbers[3]).ToString(CultureInfo.InvariantCulture);
		}

		public static void ParseIndex(string styleValue, Hashtable localProperties, string propertyName)
		{
			// The value is stored in normalised form, so " 007 " becomes 7; anything that is not
			// an integer is ignored.
			if (int.TryParse(styleValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
			{
				localProperties[propertyName] = index.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The shorthand: [style] [variant] [weight] size[/line-height] family.
		/// </summary>
		public static void ParseCssFont(string styleValue, Hashtable localProperties)
		{
			int nextIndex = 0;
			// Each leading word is only peeked at with a copy of the cursor. The matching keyword
			// reader then reads it again and moves the real cursor.
			while (true)
			{
				int wordIndex = nextIndex;
				string word = ParseWord(styleValue, ref wordIndex).ToLowerInvariant();
				// normal belongs to style, variant and weight alike, so it is skipped and sets
				// none of them.
				if (word == "normal")
				{
					nextIndex = wordIndex;
				}
				else if (FontStyles.Contains(word))
				{
					ParseCssFontStyle(styleValue, ref nextIndex, localProperties);
				}
				else if (FontVariants.Contains(word))
				{
					ParseCssFontVariant(styleValue, ref nextIndex, localProperties);
				}
				else if (FontWeights.Contains(word))
				{
					ParseCssFontWeight(styleValue, ref nextIndex, localProperties);
				}
				else
				{
					break;
				}
			}
			// The first word that is not a keyword is read as the size. For italic bold 12px/1.5
			// 'My Font', serif this yields font-style Italic, font-weight Bold, font-size 12,
			// line-height 1.5 and font-family My Font,serif.
			ParseCssSize(styleValue, ref nextIndex, localProperties, "font-size", true);
			// The slash has to follow the size directly, since the size match ends right after its
			// unit.
			if (nextIndex < styleValue.Length && styleValue[nextIndex] == '/')
			{
				nextIndex++;
				ParseCssSize(styleValue, ref nextIndex, localProperties, "line-height", true);
			}
			ParseCssFontFamily(styleValue, ref nextIndex, localProperties);
		}

		/// <summary>
		/// The family names without their quotes, joined by commas.
		/// </summary>
		public static void ParseCssFontFamily(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			// Everything after the cursor is taken as the family list: it is split at commas, and
			// each name is trimmed and unquoted. Empty names are dropped.
			string[] names = styleValue.Substring(Math.Min(nextIndex, styleValue.Length)).Split(',')
				.Select(name => UnQuote(name.Trim())).Where(name => name.Length > 0).ToArray();
			nextIndex = styleValue.Length;
			if (names.Length > 0)
			{
				localProperties["font-family"] = string.Join(",", names);
			}
		}

		public static void ParseCssFontStyle(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			// Style values are capitalised for XAML, so italic becomes Italic.
			ParseKeyword(styleValue, ref nextIndex, localProperties, "font-style", FontStyles, FontStyles.Select(Capitalize).ToArray());
		}

		public static void ParseCssFontWeight(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			ParseKeyword(styleValue, ref nextIndex, localProperties, "font-weight", FontWeights, XamlFontWeights);
		}

		public static void ParseCssFontVariant(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			ParseKeyword(styleValue, ref nextIndex, localProperties, "font-variant", FontVariants, FontVariants);
		}

		public static void ParseCssTextDecoration(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] decorations = { "none", "underline", "overline", "line-through", "blink" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "text-decoration", decorations, decorations);
		}

		public static void ParseCssTextTransform(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] transforms = { "none", "capitalize", "uppercase", "lowercase" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "text-transform", transforms, transforms);
		}

		public static void ParseCssTextAlign(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] alignments = { "left", "right", "center", "justify" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "text-align", alignments, alignments.Select(Capitalize).ToArray());
		}

		public static void ParseCssVerticalAlign(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] alignments = { "baseline", "sub", "super", "top", "text-top", "middle", "bottom", "text-bottom" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "vertical-align", alignments, alignments);
		}

		public static void ParseCssFloat(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] floats = { "left", "right", "none" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "float", floats, floats);
		}

		public static void ParseCssClear(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			string[] clears = { "none", "left", "right", "both" };
			ParseKeyword(styleValue, ref nextIndex, localProperties, "clear", clears, clears);
		}

		/// <summary>
		/// One to four values spread to the sides as CSS spreads them: top, right, bottom, left.
		/// margin and padding give margin-top and so on; border-width gives border-top-width.
		/// </summary>
		public static void ParseCssRectangleProperty(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName)
		{
			List<string> values = new List<string>();
			// At most four words are collected; ParseWord also splits at commas and slashes.
			for (string word = ParseWord(styleValue, ref nextIndex); word.Length > 0 && values.Count < 4; word = ParseWord(styleValue, ref nextIndex))
			{
				values.Add(word);
			}
			if (values.Count == 0)
			{
				return;
			}
			// Row n-1 maps each side to the value it takes when n values are given. With 1 2, top
			// and bottom take 1 and right and left take 2; with three values, left repeats the
			// second.
			int[][] spread = { new[] { 0, 0, 0, 0 }, new[] { 0, 1, 0, 1 }, new[] { 0, 1, 2, 1 }, new[] { 0, 1, 2, 3 } };
			for (int side = 0; side < 4; side++)
			{
				// border-width becomes border-top-width and so on, while margin becomes
				// margin-top.
				string name = propertyName.StartsWith("border-")
					? "border-" + Sides[side] + propertyName.Substring("border".Length)
					: propertyName + "-" + Sides[side];
				string value = values[spread[values.Count - 1][side]];
				int index = 0;
				if (propertyName == "border-color")
				{
					ParseCssColor(value, ref index, localProperties, name);
				}
				else if (propertyName == "border-style")
				{
					ParseKeyword(value, ref index, localProperties, name, BorderStyles, BorderStyles);
				}
				else
				{
					// Only margin may be negative; a padding or border width with a minus sign is
					// not stored.
					ParseCssSize(value, ref index, localProperties, name, propertyName != "margin");
				}
			}
		}

		/// <summary>
		/// The width, style and colour of the shorthand, in any order, for all four sides.
		/// </summary>
		public static void ParseCssBorder(string styleValue, ref int nextIndex, Hashtable localProperties)
		{
			for (string word = ParseWord(styleValue, ref nextIndex); word.Length > 0; word = ParseWord(styleValue, ref nextIndex))
			{
				int index = 0;
				// Each word is classed by its form and handed on alone, so it reaches all four
				// sides. For example, 1px solid red sets border-top-width 1, border-top-style
				// solid and border-top-color red, and the same for the other sides.
				string propertyName = BorderStyles.Contains(word.ToLowerInvariant()) ? "border-style"
					: NumberPattern.IsMatch(word) ? "border-width" : "border-color";
				ParseCssRectangleProperty(word, ref index, localProperties, propertyName);
			}
		}

		private static void ParseKeyword(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName, string[] keywords, string[] values)
		{
			// Matching ignores case, and the stored value is the entry at the same position in
			// values.
			int position = Array.IndexOf(keywords, ParseWord(styleValue, ref nextIndex).ToLowerInvariant());
			if (position >= 0)
			{
				localProperties[propertyName] = values[position];
			}
		}

		private static void AddAngle(Hashtable localProperties, string propertyName, string angle)
		{
			// A trailing deg is removed regardless of case, and a bare number is taken as degrees.
			// Any other unit, such as rad, stores nothing.
			string number = angle.EndsWith("deg", StringComparison.OrdinalIgnoreCase) ? angle.Substring(0, angle.Length - 3).Trim() : angle;
			if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double degrees))
			{
				localProperties[propertyName] = degrees.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Returns the colour in a form that WPF's brush converter takes, or null.
		/// </summary>
		private static string ParseColor(string word)
		{
			if (Regex.IsMatch(word, "^#([0-9a-fA-F]{6}|[0-9a-fA-F]{8})$"))
			{
				return word;
			}
			if (Regex.IsMatch(word, "^#[0-9a-fA-F]{3}$"))
			{
				// Each digit is doubled, so #abc becomes #aabbcc.
				return "#" + string.Concat(word.Skip(1).Select(c => new string(c, 2)));
			}
			Match function = FunctionPattern.Match(word);
			// The function must span the whole word, so rgb(1,2,3)x is not read as a colour.
			if (function.Success && function.Index == 0 && function.Length == word.Length)
			{
				string name = function.Groups[1].Value.ToLowerInvariant();
				// A channel that is not a plain number, such as a percentage, turns into NaN and
				// rejects the whole colour.
				double[] channels = function.Groups[2].Value.Split(',').Select(v => double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double channel) ? channel : double.NaN).ToArray();
				if ((name == "rgb" && channels.Length == 3 || name == "rgba" && channels.Length == 4) && !channels.Any(double.IsNaN))
				{
					// The alpha channel is a fraction in CSS and is scaled to the range 0 to 255.
					double alpha = channels.Length == 4 ? channels[3] * 255 : 255;
					// Alpha comes first, then red, green and blue, each clamped, rounded and
					// written as two hex digits. So rgb(255, 0, 0) gives #FFFF0000 and rgba(0, 0,
					// 255, 0.5) gives #800000FF.
					return "#" + string.Concat(new[] { alpha }.Concat(channels.Take(3)).Select(c => ((int)Math.Round(Math.Max(0, Math.Min(255, c)))).ToString("X2")));
				}
				return null;
			}
			// Any word made of letters alone is passed on as a colour name without checking it
			// against a list.
			return Regex.IsMatch(word, "^[a-zA-Z]+$") ? word : null;
		}

		/// <summary>
		/// The next word of the value: up to white space, a comma or a '/', keeping what stands
		/// inside parentheses together.
		/// </summary>
		private static string ParseWord(string styleValue, ref int nextIndex)
		{
			// Leading separators are skipped, so repeated calls walk a value word by word and
			// return an empty string at its end.
			while (nextIndex < styleValue.Length && IsWordSeparator(styleValue[nextIndex]))
			{
				nextIndex++;
			}
			int start = nextIndex;
			int depth = 0;
			while (nextIndex < styleValue.Length && (depth > 0 || !IsWordSeparator(styleValue[nextIndex])))
			{
				// Depth counts open parentheses, so a separator inside them, as in rgb(1, 2, 3),
				// does not end the word.
				depth += styleValue[nextIndex] == '(' ? 1 : styleValue[nextIndex] == ')' ? -1 : 0;
				nextIndex++;
			}
			return styleValue.Substring(start, nextIndex - start);
		}

		private static bool IsWordSeparator(char c)
		{
			return char.IsWhiteSpace(c) || c == ',' || c == '/';
		}

		private static string Capitalize(string keyword)
		{
			return char.ToUpperInvariant(keyword[0]) + keyword.Substring(1);
		}
	}
}
