using System.Collections.Generic;

namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// A div.svgPanel and the svg items inside it.
	/// </summary>
	public class SvgGroupModel : EditItemBase
	{
		public double SkewX { get; set; }

		public double SkewY { get; set; }

		public string Background { get; set; }

		public double Opacity { get; set; }

		public List<EditItemBase> SvgItemList { get; } = new List<EditItemBase>();
	}
}
