/*
 * Holds a press and reaches the shared API through that press's website.
 */
namespace PlcServer
{
	public class PressMessages
	{
		private Press Parent { get; }

		private API API => Parent.WEBSITE.PlcServerAPI();

		public PressMessages(Press press)
		{
			Parent = press;
		}
	}
}
