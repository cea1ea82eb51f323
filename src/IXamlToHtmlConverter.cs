/*
 * Contract for writing edit items and font items out as HTML files.
 */
using System.Collections.Generic;
using MovieMaker.Models.Model.EditDataModel;
namespace MovieMaker.HtmlService
{
	public interface IXamlToHtmlConverter
	{
		void SaveHtml(string htmlFile, string fullScreenFile, IEnumerable<EditItemBase> fontItems);
	}
}
