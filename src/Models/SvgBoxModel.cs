using System.Collections.Generic;

namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// An svg.svgelement: its shapes and the margins its viewBox gives.
	/// </summary>
	public class SvgBoxModel : SvgItemModel
	{
		public double Margin_Left { get; set; }

		public double Margin_Top { get; set; }

		public double Margin_Right { get; set; }

		public double Margin_Bottom { get; set; }

		public List<SvgItemBase> SvgItemList { get; } = new List<SvgItemBase>();
	}
}
