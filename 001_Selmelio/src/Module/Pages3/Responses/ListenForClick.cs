/*
 * A client response that binds a click selector to an input form and an action. It can also carry
 * an id, post and query values, and flags for preventing the default action and stopping
 * propagation.
 */
namespace Selmelio.Module.Pages3.Responses
{
	using System.Collections.Generic;
	using Selmelio.Module.Do;

	public class ListenForClick : Responses.Response
	{
		public ListenForClick(string selector, Input input, string action, int id) : this(selector, input, action)
		{
			Id = id;
		}

		public ListenForClick(string selector, Input input, string action) : base("ListenForClick")
		{
			Selector = selector;
			Input = input;
			// A null input is replaced with a new one. A supplied input is changed in place,
			// because its Action is overwritten.
			if (Input == null) Input = new Input();
			Input.Action = action;
		}

		public string Selector { get; set; }
		public Input Input { get; set; }

		public int Id { get; set; }

		public Dictionary<string, string> Post { get; set; }
		public Dictionary<string, string> QueryString { get; set; }

		public bool PreventDefault { get; set; }
		public bool StopPropagation { get; set; }
	}
}
