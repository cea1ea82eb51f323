namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// A div.svgelement; Width and Height are fractions of the parent.
	/// </summary>
	public class SvgItemModel : EditItemBase
	{
		public double SkewX { get; set; }

		public double SkewY { get; set; }

		public string Background { get; set; }

		public double Opacity { get; set; }
	}
}
