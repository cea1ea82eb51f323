namespace MovieMaker.Models.Model.EditDataModel
{
	/// <summary>
	/// A text box; its text is held as the markup of a XAML Section.
	/// </summary>
	public class TextModel : EditItemBase
	{
		public int TextNo { get; set; }

		public string SectionContent { get; set; }

		public double LineHeight { get; set; } = 1;

		public double FontSize { get; set; }

		public string FontFamily { get; set; }

		public double ScaleX { get; set; } = 1;

		public double ScaleY { get; set; } = 1;

		public string InitialStyle { get; set; }

		public double X { get; set; }

		public double Y { get; set; }

		public bool IsStickerModel { get; set; }

		public double NoScaleHtmlWidth { get; set; }

		public double NoScaleHtmlHeight { get; set; }

		public BubbleTextModel BubbleText { get; set; } = new BubbleTextModel();
	}

	/// <summary>
	/// The sticker attributes that are written onto a sticker's text box.
	/// </summary>
	public class BubbleTextModel
	{
		public string BubbleOriginalSize { get; set; }

		public string BubbleContentRec { get; set; }

		public string ScaleX { get; set; }

		public string ScaleY { get; set; }

		public string TransformX { get; set; }

		public string TransformY { get; set; }

		public string Alignment { get; set; }
	}
}
