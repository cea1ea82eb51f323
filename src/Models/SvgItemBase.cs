/*
 * Shapes held by an svg box: the base keeps the stroke and fill strings and the stroke width, and
 * each subclass adds the geometry of one kind of shape.
 */
namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// One shape inside an svg element.
	/// </summary>
	public class SvgItemBase
	{
		public string Stroke { get; set; }

		public string Fill { get; set; }

		public double StrokeWidth { get; set; }
	}

	public class SvgPathModel : SvgItemBase
	{
		public string Data { get; set; }
	}

	public class SvgCircleModel : SvgItemBase
	{
		public double X { get; set; }

		public double Y { get; set; }

		public double Radius { get; set; }
	}

	public class SvgRectModel : SvgItemBase
	{
		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}
}
