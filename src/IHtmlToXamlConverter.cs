/*
 * Contracts for the HTML services: glyph font lookup, turning an HTML file into edit items, and
 * browser-based size measurement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MovieMaker.Models.Model.EditDataModel;

namespace MovieMaker.HtmlService
{
	public interface IHtmlToXamlConverter
	{
		bool CanRenderText(string fontFamily, char c, out string font);

		IEnumerable<EditItemBase> Converter(string htmlFile);

		void SetChromiumWebBrowser();

		Size CalcHtmlSize(string divHtml);

		Tuple<double, Size> CalcStickerHtmlSize(string divHtml, Size stickerSize, double rotate);
	}
}
