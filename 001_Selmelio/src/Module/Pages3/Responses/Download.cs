/*
 * A client response that points the page at a URL to download.
 */
namespace Selmelio.Module.Pages3.Responses
{
	public class Download : Response
	{
		public Download(string url)
			: base("Download")
		{
			Url = url;
		}

		public string Url { get; set; }
	}
}
