/*
 * A console entry point with three modes, chosen by the first argument and the argument count:
 * convert reads a page into edit items, prints them and writes them back; measure prints the
 * rendered size of some HTML; sticker fits HTML into a box. Each run makes one converter, and the
 * two measuring modes call SetChromiumWebBrowser on it before asking for any size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using MovieMaker.HtmlService;
using MovieMaker.Models.Model.EditDataModel;

namespace MovieMaker.HtmlService.Example
{
	/// <summary>
	/// The caller's part: reads a page into items and writes them back, or measures HTML.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			IHtmlToXamlConverter converter = new HtmlToXamlConverter();
			if (args.Length == 3 && args[0] == "convert")
			{
				// The items are materialised once, so the same list is printed and then handed to
				// the writer.
				List<EditItemBase> items = converter.Converter(args[1]).ToList();
				foreach (EditItemBase item in items)
				{
					Print(item, "");
				}
				IXamlToHtmlConverter writer = new XamlToHtmlByDocument();
				writer.SaveHtml(args[1], args[2], items);
				Console.WriteLine("saved " + args[1] + " and " + args[2]);
				return 0;
			}
			if (args.Length == 2 && args[0] == "measure")
			{
				converter.SetChromiumWebBrowser();
				Size size = converter.CalcHtmlSize(args[1]);
				Console.WriteLine("size " + size.Width + " x " + size.Height);
				return 0;
			}
			if (args.Length == 5 && args[0] == "sticker")
			{
				converter.SetChromiumWebBrowser();
				// Numbers are read with the invariant culture, so 12.5 means twelve and a half
				// under any system locale.
				Size box = new Size(double.Parse(args[2], CultureInfo.InvariantCulture), double.Parse(args[3], CultureInfo.InvariantCulture));
				Tuple<double, Size> fit = converter.CalcStickerHtmlSize(args[1], box, double.Parse(args[4], CultureInfo.InvariantCulture));
				Console.WriteLine("font-size " + fit.Item1 + ", size " + fit.Item2.Width + " x " + fit.Item2.Height);
				return 0;
			}
			// Any other argument shape prints the usage and exits with 2.
			Console.Error.WriteLine("usage: convert PAGE FULLPAGE | measure HTML | sticker HTML WIDTH HEIGHT ROTATE");
			return 2;
		}

		/// <summary>
		/// Writes one line per item and recurses into a group's children with two more spaces of
		/// indent. A box's shapes go one line each, with the geometry of their type.
		/// </summary>
		private static void Print(EditItemBase item, string indent)
		{
			Console.WriteLine("{0}{1} {2}: left {3}, top {4}, width {5}, height {6}, rotate {7}", indent, item.GetType().Name, item.ID, item.Left, item.Top, item.Width, item.Height, item.Rotate);
			if (item is TextModel text)
			{
				Console.WriteLine(indent + "  " + text.SectionContent);
			}
			if (item is SvgGroupModel group)
			{
				group.SvgItemList.ForEach(child => Print(child, indent + "  "));
			}
			if (item is SvgBoxModel box)
			{
				foreach (SvgItemBase shape in box.SvgItemList)
				{
					string geometry = shape is SvgPathModel path ? "d " + path.Data
						: shape is SvgCircleModel circle ? string.Format("cx {0}, cy {1}, r {2}", circle.X, circle.Y, circle.Radius)
						: string.Format("x {0}, y {1}, width {2}, height {3}", ((SvgRectModel)shape).X, ((SvgRectModel)shape).Y, ((SvgRectModel)shape).Width, ((SvgRectModel)shape).Height);
					Console.WriteLine("{0}  {1}: {2}, stroke {3}, fill {4}, stroke-width {5}", indent, shape.GetType().Name, geometry, shape.Stroke, shape.Fill, shape.StrokeWidth);
				}
			}
		}
	}
}
