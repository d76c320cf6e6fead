using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// The resource controllers of a site: one of every resource controller type found in the
	/// plugin assemblies (each built with the website), plus those the plugins hand out. A path is
	/// served by the first controller that has it.
	/// </summary>
	public class ResourceControllers
	{
		public iWebsite WEBSITE { get; }

		public ResourceControllers(iWebsite website)
		{
			WEBSITE = website;
			_All = ApplicationExtensions.GetLazy<iResourceController[]>(AllGetter);
			_Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => WEBSITE.SERVICE.GetLogger(this));
		}

		private Lazy<ConsoleLogger> _Logger { get; }
		private ConsoleLogger Logger => _Logger.Value;

		private Lazy<iResourceController[]> _All { get; }
		public iResourceController[] All => _All.Value;

		private iResourceController[] AllGetter()
		{
			var controllers = WEBSITE.Plugins.Create<iResourceController>().ToList();
			foreach (var plugin in WEBSITE.Plugins.All)
			{
				iResourceController controller = null;
				try
				{
					controller = plugin.ResourceController;
				}
				catch (Exception ex)
				{
					Logger.Important("Error getting the resource controller of " + plugin.Name + " because " + ex.Message);
				}
				// A plugin's controller counts once, even when its type was also found by the scan.
				if (controller != null && !controllers.Any(c => c.GetType() == controller.GetType()))
				{
					controllers.Add(controller);
				}
			}
			return controllers.ToArray();
		}

		/// <summary>
		/// Creates the controllers; each is configured when something is first installed from it.
		/// </summary>
		public int Start()
		{
			return All.Length;
		}

		public void Install()
		{
			foreach (var controller in All)
			{
				try
				{
					controller.Install();
				}
				catch (Exception ex)
				{
					Logger.Important("Error installing " + controller.GetType().FullName + " because " + ex.ToString());
				}
			}
		}

		public void InstallDatastores()
		{
			foreach (var controller in All)
			{
				try
				{
					controller.InstallDatastores();
				}
				catch (Exception ex)
				{
					Logger.Important("Error installing the datastores of " + controller.GetType().FullName + " because " + ex.ToString());
				}
			}
		}

		private bool Get(string path, out iResourceController controller)
		{
			controller = All.FirstOrDefault(c => c.Exists(path));
			return controller != null;
		}

		public bool Exists(string path)
		{
			return Get(path, out _);
		}

		public StringBuilder String(string path)
		{
			if (!Get(path, out var controller))
			{
				return new StringBuilder();
			}
			return controller.String(path);
		}

		public string Text(string path)
		{
			if (!Get(path, out var controller))
			{
				return string.Empty;
			}
			return controller.Text(path);
		}

		public byte[] Binary(string path)
		{
			if (!Get(path, out var controller))
			{
				return null;
			}
			return controller.Binary(path);
		}

		/// <summary>
		/// The matching paths of all controllers, each once.
		/// </summary>
		public string[] Find(string pathPattern)
		{
			return All.SelectMany(c => c.Find(pathPattern)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}
	} // ResourceControllers
}
