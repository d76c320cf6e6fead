/*
 * Keeps a registry of view components, one per module and section, and renders page sections
 * through them. Start runs once. It creates an instance of each View type the plugins expose,
 * passing the website to the constructor. It then registers each instance under a case-insensitive
 * key and adds its hooks to the site. Until Start has run every lookup misses, so the render
 * methods return empty strings and LinkedItem returns false.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Component = Selmelio.Sitepages.CMS.View;

namespace Selmelio.Module.Pages3
{
	public class LegacyViewsControllers
	{
		public API API { get; }
		public iWebsite WEBSITE => API.WEBSITE;

		public ConcurrentDictionary<string, Component> All { get; } = new ConcurrentDictionary<string, Component>();

		private bool IsStarted = false;
		private object StartLocker = new object();

		public LegacyViewsControllers(API api)
		{
			this.API = api;
			// Type discovery waits until first use, which happens inside Start.
			_Types = ApplicationExtensions.GetLazy(TypesGetter);
			this._Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
		}



		private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }
		private ConcurrentDictionary<string, Type> Types => _Types.Value;
		private ConcurrentDictionary<string, Type> TypesGetter()
		{
			var ret = new ConcurrentDictionary<string, Type>();

			foreach (var controller in WEBSITE.Plugins.TypesFor<Sitepages.CMS.View>()) {
				// Types are keyed by full type name, so a type seen twice is kept once.
				ret.TryAdd(controller.FullName, controller);
			}

			return ret;
		}

		public bool Get(string module, string section, out Component view) =>
			All.TryGetValue(ToKey(module, section), out view);

		public string ToHtml(PageSection section, Page page)
		{
			Component view;
			if (!Get(section.Module, section.Section, out view)) {
				return string.Empty;
			}
			// Only this published-page path adds the view's javascript attributes. The draft and
			// library-section paths return the view's HTML unchanged.
			return view.AddJavascriptsAttributeTo(view.ToHtml(section, page));
		}

		public string ToDraftHtml(PageSection section, Page page)
		{
			Component view;
			if (!Get(section.Module, section.Section, out view)) {
				return string.Empty;
			}
			return view.ToDraftHtml(section, page);
		}

		public string ToHtml(LibrarySection section, Page page)
		{
			Component view;
			if (!Get(section.Module, section.Section, out view)) {
				return string.Empty;
			}
			return view.ToHtml(section, page);
		}

		public string ToHtml(DICT sectionData, Page page)
		{
			string module = sectionData.Get<string>("module");
			string section = sectionData.Get<string>("section");

			if (module.IsEmpty() || section.IsEmpty()) {
				return string.Empty;
			}

			LibrarySection librarySection;
			// A stored library section with the same module and section takes precedence over the
			// raw data. The raw data reaches the view only when no such definition exists.
			if (API.LibrarySections.Get(module, section, out librarySection)) {
				return ToHtml(librarySection, page);
			}

			Component view;
			if (!Get(module, section, out view)) {
				return string.Empty;
			}

			return view.ToHtml(sectionData, page);
		}

		public bool LinkedItem(PageSection pageSection, out iOfItem result)
		{
			Component view;
			if (!Get(pageSection.Module, pageSection.Section, out view)) {
				result = null;
				return false;
			}
			return view.LinkedItem(pageSection, out result);
		}

		private Lazy<ConsoleLogger> _Logger { get; }
		public ConsoleLogger Logger => _Logger.Value;

		internal void Start()
		{
			if (IsStarted) {
				return;
			}

			lock (StartLocker) {
				if (IsStarted) {
					return;
				}

				// The flag is set before any instances are made, so a type that fails to construct
				// is logged and not retried on a later call.
				IsStarted = true;

				var types = Types.Values.ToArray();

				foreach (var type in types) {
					CreateInstance(type);
				}
			}
		}

		private void CreateInstance(Type type)
		{
			try {
				var instance = Activator.CreateInstance(type, WEBSITE) as Component;
				if (instance == null) {
					Logger.Important("Error create instance of " + type.FullName + ".");
					return;
				}

				AddView(instance);
			} catch (Exception ex) {
				Logger.Important($"Error instantiating WebsiteSectionsController {type.FullName} because {ex.Message}.");
			}
		}

		private void AddView(Component view)
		{
			var key = ToKey(view.Module, view.Section);

			// The first view for a key wins, and only that view gets its hooks added. A later view
			// with the same module and section is logged as a conflict and dropped.
			if (All.TryAdd(key, view)) {
				WEBSITE.HOOKS.AddHooksIn(view);
				return;
			}

			Component other;
			if (All.TryGetValue(key, out other)) {
				Logger.Important($"Error activating view. Conflicting view. type={view.GetType().FullName}, other={other.GetType().FullName}, module={view.Module}, section={view.Section}");
			}
		}

		private static string ToKey(string module, string section)
		{
			// Lower-casing makes lookups case-insensitive. For example, module "Blog" with section
			// "List" becomes "blog:list".
			return (module + ":" + section).ToLowerInvariant();
		}
	}
}
