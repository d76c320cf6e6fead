/*
 * A client response asking the page to click the elements that match one or more selectors.
 */
namespace Selmelio.Module.Pages3.Responses
{
	public class Click : Responses.Response
	{
		public Click(string[] selectors) : base("Click")
		{
			this.Selectors = selectors;
		}

		public Click(string selector) : this(new string[] { selector })
		{

		}

		public string[] Selectors { get; set; }
	}
}
