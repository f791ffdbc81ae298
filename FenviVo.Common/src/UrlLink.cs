/*
 * Pairs the text a link popup shows with the address that a click on it opens.
 */
namespace FenviVo.Common
{
	public class UrlLink
	{
		private string _text;
		private string _url;

		public UrlLink(string text, string url)
		{
			_text= text;
			_url = url;
		}

		public string Text			{ get { return _text; } }
		public string Url			{ get { return _url; } }
	}
}
