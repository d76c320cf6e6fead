/*
 * A client response telling the page to call a named action with query parameters. The parameters
 * start empty, hold just an id, or use a dictionary the caller supplies.
 */
using System.Collections.Generic;

namespace Selmelio.Module.Pages3.Responses
{
	public class CallAction : Responses.Response
	{
		public Dictionary<string,string> QueryString { get; set; } = [];

		public CallAction(string action) : base("CallAction")
		{
			Action = action;
		}

		public CallAction(string action, int id) : this(action)
		{
			QueryString = new Dictionary<string, string> { { "id", id.ToString() } };
		}

		public CallAction(string action, Dictionary<string, string> queryString) : this(action)
		{
			QueryString = queryString;
		}

    	public string Action { get; set; }
	}
}
