/*
 * Measures how HTML fragments render by driving an off-screen 800×450 Chromium browser that holds
 * a local helper page. SetChromiumWebBrowser must run before either Calc method, since both use
 * the browser it creates. Each Calc method hands HTML to a page function and blocks until the
 * script result arrives. It then reads the returned JSON fields as doubles. A null result or a
 * failed parse yields zeros.
 */
using CefSharp;
using CefSharp.OffScreen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace MovieMaker.HtmlService.Converter
{
	public class CefOffScreen
	{
		private ChromiumWebBrowser _chromiumWebBrowser;

		private string _defaultHtmlPath;

		/// <summary>
		/// Builds the browser and blocks the calling thread until the helper page from the
		/// application base directory has loaded.
		/// </summary>
		public void SetChromiumWebBrowser()
		{
			this._chromiumWebBrowser = new ChromiumWebBrowser("", null, null, true, null, true)
			{
				Size = new System.Drawing.Size(800, 450)
			};
			this._defaultHtmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calc_div_html_size.html");
			// The page must define setDivHtml, getBoundingClientRect and setStickerHtml, since the
			// Calc methods call them by name; waiting for the load lets them run right after this.
			Task.Run(() => this._chromiumWebBrowser.LoadUrlAsync(new Uri(this._defaultHtmlPath).ToString())).Wait();
		}

		public Size CalcHtmlSize(string divHtml)
		{
			// The async script calls are wrapped in Task.Run and awaited with .Result, so the
			// caller gets a plain Size synchronously.
			return Task.Run(async () =>
			{
				Size boundSize = new Size(0.0, 0.0);
				await this._chromiumWebBrowser.EvaluateScriptAsync("setDivHtml", new object[] { divHtml });
				JavascriptResponse response = await this._chromiumWebBrowser.EvaluateScriptAsync("getBoundingClientRect()");
				// If a field is missing, indexing gives null and ToString throws; the empty catch
				// then keeps whatever was already set. For example, a result with width 120 but no
				// height returns 120×0.
				if (response.Result != null)
				{
					try
					{
						JObject rect = JsonConvert.DeserializeObject<JObject>(response.Result.ToString());
						double width;
						double.TryParse(rect["width"].ToString(), out width);
						boundSize.Width = width;
						double height;
						double.TryParse(rect["height"].ToString(), out height);
						boundSize.Height = height;
					}
					catch (Exception)
					{
					}
				}
				return boundSize;
			}).Result;
		}

		/// <summary>
		/// fontSize and boundSize are captured by the lambda, and Wait() ensures they hold the
		/// script's values before the tuple is built.
		/// </summary>
		public Tuple<double, Size> CalcStickerHtmlSize(string divHtml, Size stickerSize, double rotate)
		{
			double fontSize = 0.0;
			Size boundSize = new Size(0.0, 0.0);
			Task.Run(async () =>
			{
				// Sticker width, height and rotation travel as separate script arguments, so the
				// page fits the HTML inside that box.
				JavascriptResponse response = await this._chromiumWebBrowser.EvaluateScriptAsync("setStickerHtml", new object[] { divHtml, stickerSize.Width, stickerSize.Height, rotate });
				if (response.Result != null)
				{
					try
					{
						JObject result = JsonConvert.DeserializeObject<JObject>(response.Result.ToString());
						double.TryParse(result["fontSize"].ToString(), out fontSize);
						double width;
						double.TryParse(result["width"].ToString(), out width);
						boundSize.Width = width;
						double height;
						double.TryParse(result["height"].ToString(), out height);
						boundSize.Height = height;
					}
					catch (Exception)
					{
					}
				}
			}).Wait();
			return Tuple.Create(fontSize, boundSize);
		}
	}
}
