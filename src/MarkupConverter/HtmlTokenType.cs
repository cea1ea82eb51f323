/*
 * Token kinds an HTML tokenizer can yield, ending with EOF.
 */
namespace MovieMaker.HtmlService.MarkupConverter
{
	public enum HtmlTokenType
	{
		OpeningTagStart,
		ClosingTagStart,
		TagEnd,
		EmptyTagEnd,
		EqualSign,
		Name,
		Atom,
		Text,
		Comment,
		EOF
	}
}
