/*
 * Marks a method as an editor hook for a lowercased action, with a priority, and allows several
 * per method. The static Hooks controller is typed for this attribute and DatastoreItemEditor.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
public class EditorAttribute : Attribute, iWebsiteRequestAttribute
{
	public string Action { get; }
	public WebsiteRequest.Priorities Priority { get; }

	/// <summary>
	/// Without an explicit priority, the hook gets Normal.
	/// </summary>
	public EditorAttribute(string action) : this(action, WebsiteRequest.Priorities.Normal) { }
	public EditorAttribute(string spid, WebsiteRequest.Priorities priority)
	{
		// Lowercased so "Products" and "products" register the same action.
		Action = spid.ToLower();
		Priority = priority;
	}

	public static ArgyleFoxEditorHooksController Hooks { get; } = new();
	
	public class ArgyleFoxEditorHooksController : AttributeHooksController<EditorAttribute, DatastoreItemEditor>
	{

	}
}
