// Stand-in for CefSharp's script result: only the member that CefOffScreen reads.
namespace CefSharp
{
	public class JavascriptResponse
	{
		/// <summary>
		/// The script's value: a string, number or bool as such, an object or array as a JToken,
		/// null when the script returned nothing or threw.
		/// </summary>
		public object Result { get; set; }
	}
}
