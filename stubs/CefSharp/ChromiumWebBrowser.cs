// Stand-in for CefSharp.OffScreen.ChromiumWebBrowser, which no registry here serves. It holds no
// browser of its own: each evaluation hands on to Debian's headless Chromium (/usr/bin/chromium),
// which loads a copy of the page at Size, replays the scripts evaluated since the load, runs this one
// and writes its value into the DOM that --dump-dom prints.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CefSharp.OffScreen
{
	public class ChromiumWebBrowser
	{
		private const string ChromiumPath = "/usr/bin/chromium";

		private const string ResultId = "cef-stand-in-result";

		private readonly List<string> _scripts = new List<string>();

		private string _pagePath;

		public ChromiumWebBrowser(string address, object settings, object requestContext, bool createBrowser, object onCreated, bool legacyRender)
		{
			if (!string.IsNullOrEmpty(address))
			{
				this.LoadUrlAsync(address);
			}
		}

		public System.Drawing.Size Size { get; set; }

		// The page is read at each evaluation, so the load is done once its path is kept.
		public Task LoadUrlAsync(string url)
		{
			this._pagePath = new Uri(url).LocalPath;
			this._scripts.Clear();
			return Task.CompletedTask;
		}

		public Task<JavascriptResponse> EvaluateScriptAsync(string script)
		{
			return Task.Run(() => this.Evaluate(script));
		}

		public Task<JavascriptResponse> EvaluateScriptAsync(string methodName, params object[] args)
		{
			string arguments = string.Join(", ", args.Select(arg => JsonConvert.SerializeObject(arg)));
			return this.EvaluateScriptAsync(methodName + "(" + arguments + ")");
		}

		private JavascriptResponse Evaluate(string script)
		{
			string runScript;
			lock (this._scripts)
			{
				// Earlier calls run first, each on its own, so that one that throws does not stop the rest.
				runScript = string.Concat(this._scripts.Select(s => "try { " + s + "; } catch (e) { }\n"))
					+ "var value; try { value = (" + script + "); } catch (e) { }\n";
				this._scripts.Add(script);
			}
			string folder = Path.Combine(Path.GetTempPath(), "cef-stand-in-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string page = Path.Combine(folder, "page.html");
				File.WriteAllText(page, File.ReadAllText(this._pagePath)
					+ "<script>\n" + runScript
					+ "var out = document.createElement('div'); out.id = '" + ResultId + "';\n"
					+ "out.textContent = encodeURIComponent(JSON.stringify({ value: value === undefined ? null : value }));\n"
					+ "document.body.appendChild(out);\n</script>\n");
				Match match = Regex.Match(this.DumpDom(page, Path.Combine(folder, "profile")), "<div id=\"" + ResultId + "\">([^<]*)</div>");
				if (!match.Success)
				{
					return new JavascriptResponse();
				}
				JToken value = JObject.Parse(Uri.UnescapeDataString(match.Groups[1].Value))["value"];
				return new JavascriptResponse { Result = value is JValue ? ((JValue)value).Value : value };
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		private string DumpDom(string page, string profile)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(ChromiumPath,
				"--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking"
				+ " --disable-component-update --disable-sync --user-data-dir=\"" + profile + "\""
				+ " --window-size=" + this.Size.Width + "," + this.Size.Height
				+ " --dump-dom \"" + new Uri(page) + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (Process chromium = Process.Start(startInfo))
			{
				chromium.ErrorDataReceived += (sender, e) => { };
				chromium.BeginErrorReadLine();
				string dom = chromium.StandardOutput.ReadToEnd();
				chromium.WaitForExit();
				return dom;
			}
		}
	}
}
