/*
 * Two button actions for the container library manager, neither of which takes input. CleanUp
 * deletes legacy containers whose views cannot be found and then deduplicates the library. Install
 * calls InstallPageContainers on the pages API and has RefreshAfter set.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.LibrarySectionsManager.Actions
{
	public class CleanUp : ArgyleFox.PluginViewAction
	{
		public const string ACTION = "CleanUp";

		public CleanUp(ArgyleFox.PluginView view) : base(view)
		{
			Icon = "modx";
			ContainsInput = false;
			IsButton = true;
		}

		public override string Name => ACTION;

		public override string Label => "Run Clean Up";

		public override System.Func<InstanceRequest<ArgyleFox.ArgyleFoxRequest>, bool> Invoke => OnRequest;

		private bool OnRequest(InstanceRequest<ArgyleFox.ArgyleFoxRequest> req)
		{

			// Matches are collected first so that Delete is called once, after the loop has
			// finished reading All.Values.
			var itemsToDelete = new List<LibrarySection>();
			foreach (var libSec in WEBSITE.PagesAPI().LibrarySections.All.Values)
			{
				// A legacy container is added for deletion when the views lookup for its module and
				// section returns false; typed containers need no view.
				if (libSec.TypeName == typeof(LegacyPageSection).FullName && !WEBSITE.ViewsControllers().Get(libSec.Module, libSec.Section, out var view))
					itemsToDelete.Add(libSec);
			}
			WEBSITE.PagesAPI().LibrarySections.Delete(itemsToDelete.ToArray(), out var m);
			// The first message counts the containers passed to Delete. DeDupe runs only after
			// that deletion, inside the second message, and its return value is reported as the
			// duplicate count.
			req.SetErrorMessage($"Deleted {itemsToDelete.Count} Containers.");
			req.SetErrorMessage($"Deleted {WEBSITE.PagesAPI().LibrarySections.DeDupe()} Duplicates.");
			return true;
		}
	}

	public class Install : ArgyleFox.PluginViewAction
	{
		public const string ACTION = "install";
		public Install(ArgyleFox.PluginView view) : base(view)
		{
			Icon = "search";
			ContainsInput = false;
			IsButton = true;
			RefreshAfter = true;
		}

        public override string Name => ACTION;

		public override string Label => "Scan for new Containers";

		public override System.Func<InstanceRequest<ArgyleFox.ArgyleFoxRequest>, bool> Invoke => OnRequest;

		API API => WEBSITE.PagesAPI();
		bool OnRequest(InstanceRequest<ArgyleFox.ArgyleFoxRequest> req)
		{
			API.InstallPageContainers();
			return true;
		}
	}
}
