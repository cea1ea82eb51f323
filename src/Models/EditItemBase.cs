namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// Geometry shared by every edit item read from or written to a page.
	/// </summary>
	public class EditItemBase
	{
		public string ID { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public double Left { get; set; }

		public double Top { get; set; }

		public double Rotate { get; set; }

		public int Index { get; set; }
	}
}
