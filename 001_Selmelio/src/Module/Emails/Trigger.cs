using System.Collections.Concurrent;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Emails;

/// <summary>
/// A kind of event templates can be sent on: a plugin type that implements iTrigger, known by its
/// full name.
/// </summary>
public class Trigger : iTrigger {
	public Trigger(Type type, string name) {
		Type = type;
		FullName = type.FullName;
		Name = name.OrDefault(type.Name);
	}

	public Type Type { get; }
	public string FullName { get; }
	public string Name { get; }

	public override string ToString() => $"{Name} ({FullName})";
}

/// <summary>
/// Every trigger among the plugin types, keyed by full name.
/// </summary>
public class Triggers {
	private API API { get; }
	private iWebsite WEBSITE => API.WEBSITE;

	public Triggers(API api) {
		API = api;
		_All = ApplicationExtensions.GetLazy(AllGetter);
	}

	private Lazy<ConcurrentDictionary<string, Trigger>> _All { get; }
	public ConcurrentDictionary<string, Trigger> All => _All.Value;

	/// <summary>
	/// The trigger of that full name, or null.
	/// </summary>
	public Trigger Get(string fullName) {
		if (fullName.IsEmpty()) return null;
		return All.TryGetValue(fullName, out var trigger) ? trigger : null;
	}

	/// <summary>
	/// A trigger's name is the Name of an instance of its type, built with the website or with no
	/// argument; a type that cannot be built is named by its class name.
	/// </summary>
	private ConcurrentDictionary<string, Trigger> AllGetter() {
		var all = new ConcurrentDictionary<string, Trigger>();
		foreach (var type in WEBSITE.Plugins.Types.Where(t => !t.IsAbstract && !t.IsInterface && typeof(iTrigger).IsAssignableFrom(t) && t != typeof(Trigger))) {
			all.TryAdd(type.FullName, new Trigger(type, GetName(type)));
		}
		return all;
	}

	private string GetName(Type type) {
		try {
			if (type.GetConstructor(new[] { typeof(iWebsite) }) != null) {
				return (Activator.CreateInstance(type, WEBSITE) as iTrigger)?.Name;
			}
			if (type.GetConstructor(Type.EmptyTypes) != null) {
				return (Activator.CreateInstance(type) as iTrigger)?.Name;
			}
		} catch (Exception ex) {
			ConsoleLogger.Important(WEBSITE, GetType(), $"Could not name the trigger {type.FullName} because {ex.Message}");
		}
		return null;
	}
}
