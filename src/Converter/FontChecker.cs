/*
 * Finds the first font that has a glyph for a character, trying the requested family list before
 * FallbackFont in order. Quotes are trimmed only from the ends of the whole string. So "'Foo'"
 * tries Foo, Arial, Times New Roman, and so on. With no match it returns false and font stays
 * "Arial".
 */
using System;
using System.Windows;
using System.Windows.Media;
using MovieMaker.HtmlService.MarkupConverter;

namespace MovieMaker.HtmlService.Converter
{
	internal class FontChecker
	{
		public const string FallbackFont = "Arial,Times New Roman,Microsoft YaHei,Noto Sans JP,Malgun Gothic,Gadugi";

		public static bool CanRenderText(string fontFamily, char c, out string font)
		{
			font = "Arial";
			foreach (string fontName in ((!string.IsNullOrEmpty(fontFamily)) ? (fontFamily.Trim(new char[] { '\'' }) + "," + FallbackFont) : FallbackFont).Split(new char[] { ',' }))
			{
				Typeface typeface = new Typeface(new FontFamily(fontName), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
				GlyphTypeface gt;
				if (typeface.TryGetGlyphTypeface(out gt))
				{
					try
					{
						if (gt.CharacterToGlyphMap.ContainsKey(c))
						{
							font = fontName;
							return true;
						}
					}
					catch (Exception)
					{
					}
				}
			}
			return false;
		}
	}
}
