using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Serves the resources embedded in one assembly under a public path ("/engine",
	/// "/functions/modules/pages3"). The embedded map (MapResource) tells which manifest resource
	/// stands at which public path: { "/functions/modules/x/a.js": "Selmelio.Module.X.Resources.a.js" }.
	/// Paths are compared without regard to case.
	/// </summary>
	public abstract class ResourceController : iResourceController
	{
		public iWebsite WEBSITE { get; }
		public Assembly Assembly { get; }
		public string Path { get; }

		public ResourceController(iWebsite website, Assembly assembly, string path)
		{
			WEBSITE = website;
			Assembly = assembly;
			Path = path.EnsureNoTrailingSlash();
			_ResourceMap = ApplicationExtensions.GetLazy<Dictionary<string, string>>(ResourceMapGetter);
			_PageSections = ApplicationExtensions.GetLazy<Dictionary<string, DICT>>(PageSectionsGetter);
			_Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => WEBSITE.SERVICE.GetLogger(this));
		}

		#region Overridables

		/// <summary>
		/// The manifest name of the embedded map; by default "{assembly name}.Resources.map.json".
		/// </summary>
		public virtual string MapResource()
		{
			return Assembly.GetName().Name + ".Resources.map.json";
		}

		/// <summary>
		/// Whether the scripts of this controller are added to the pages of the site.
		/// </summary>
		public virtual bool AddPageHeaders => false;

		/// <summary>
		/// Work a controller does once, before anything is installed from it; see
		/// EnsureConfigured.
		/// </summary>
		public virtual void Configure()
		{
		}

		#endregion

		private Lazy<ConsoleLogger> _Logger { get; }
		protected ConsoleLogger Logger => _Logger.Value;

		#region Map

		private Lazy<Dictionary<string, string>> _ResourceMap { get; }
		public Dictionary<string, string> ResourceMap => _ResourceMap.Value;

		/// <summary>
		/// A missing or unreadable map leaves the controller without resources.
		/// </summary>
		private Dictionary<string, string> ResourceMapGetter()
		{
			var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var json = Assembly.TextResource(MapResource());
			if (json.IsEmpty())
			{
				return map;
			}
			try
			{
				var items = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
				foreach (var item in items)
				{
					map[Normalize(item.Key)] = item.Value;
				}
			}
			catch (Exception ex)
			{
				Logger.Important("Error reading resource map " + MapResource() + " because " + ex.Message);
			}
			return map;
		}

		/// <summary>
		/// "\functions\modules\x\a.js" and "functions/modules/x/a.js" both give
		/// "/functions/modules/x/a.js"; a query string is dropped.
		/// </summary>
		protected static string Normalize(string path)
		{
			if (path.IsEmpty())
			{
				return string.Empty;
			}
			path = path.Replace('\\', '/');
			var query = path.IndexOf('?');
			if (query >= 0)
			{
				path = path.Substring(0, query);
			}
			return path.StartsWith("/") ? path : "/" + path;
		}

		private bool GetResourceName(string path, out string resourceName)
		{
			return ResourceMap.TryGetValue(Normalize(path), out resourceName);
		}

		#endregion

		#region Reading

		/// <summary>
		/// True when the path lies under this controller's path.
		/// </summary>
		public bool Contains(string path)
		{
			var normalized = Normalize(path);
			return normalized.Equals(Path, StringComparison.OrdinalIgnoreCase) || normalized.StartsWith(Path + "/", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True when the map names a resource for the path and the assembly holds it. The map
		/// decides, so a controller may also serve paths outside its own path.
		/// </summary>
		public bool Exists(string path)
		{
			return GetResourceName(path, out var resourceName) && Assembly.GetManifestResourceInfo(resourceName) != null;
		}

		public bool Stream(string path, out Stream stream, out string errorMessage)
		{
			if (!GetResourceName(path, out var resourceName))
			{
				stream = null;
				errorMessage = "resource not found: " + path;
				return false;
			}
			stream = Assembly.GetManifestResourceStream(resourceName);
			if (stream == null)
			{
				errorMessage = "resource " + resourceName + " is not embedded in " + Assembly.GetName().Name;
				return false;
			}
			errorMessage = null;
			return true;
		}

		/// <summary>
		/// The bytes of the resource, or null when there is none at the path.
		/// </summary>
		public byte[] Binary(string path)
		{
			if (!Stream(path, out var stream, out _))
			{
				return null;
			}
			using (stream)
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		/// <summary>
		/// The text of the resource, or an empty string when there is none at the path.
		/// </summary>
		public string Text(string path)
		{
			if (!Stream(path, out var stream, out _))
			{
				return string.Empty;
			}
			using (stream)
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public StringBuilder String(string path)
		{
			return new StringBuilder(Text(path));
		}

		public string[] List()
		{
			return ResourceMap.Keys.OrderBy(k => k).ToArray();
		}

		/// <summary>
		/// The paths that match: a pattern with "*" (any characters) or "?" (one character) is
		/// matched against the whole path, any other pattern as a path prefix, so
		/// "/functions/modules/x/fonts/" finds every font of that folder.
		/// </summary>
		public string[] Find(string pathPattern)
		{
			var pattern = Normalize(pathPattern);
			if (pattern.Contains('*') || pattern.Contains('?'))
			{
				var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
				return List().Where(p => regex.IsMatch(p)).ToArray();
			}
			return List().Where(p => p.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		/// <summary>
		/// Only resources that exist and whose type the file system allows out (no binaries,
		/// scripts of the server or configuration) may be sent.
		/// </summary>
		public bool IsSendable(string path)
		{
			return Exists(path) && WEBSITE.FILESYSTEM.isAllowedExt(Normalize(path));
		}

		#endregion

		#region Page sections

		private Lazy<Dictionary<string, DICT>> _PageSections { get; }

		/// <summary>
		/// The library section definitions of the controller, "{Path}/sections/{name}/section.json",
		/// keyed by their path. A definition that names no module gets the module of the
		/// controller, the last part of its path.
		/// </summary>
		public Dictionary<string, DICT> PageSections => _PageSections.Value;

		private Dictionary<string, DICT> PageSectionsGetter()
		{
			var sections = new Dictionary<string, DICT>(StringComparer.OrdinalIgnoreCase);
			var module = Path.Substring(Path.LastIndexOf('/') + 1);
			foreach (var path in Find(Path + "/sections/*/section.json"))
			{
				var json = Text(path);
				if (json.IsEmpty())
				{
					continue;
				}
				try
				{
					var data = new DICT(json);
					if (!data.Exists("module"))
					{
						data["module"] = module;
					}
					sections[path] = data;
				}
				catch (Exception ex)
				{
					Logger.Important("Error reading section " + path + " because " + ex.Message);
				}
			}
			return sections;
		}

		#endregion

		#region Datastores

		/// <summary>
		/// The names of the datastores the controller defines, "{Path}/datastores/{name}.json".
		/// </summary>
		public string[] Datastores()
		{
			return InstallableDatastores().Keys.ToArray();
		}

		/// <summary>
		/// Datastore name to the path of its definition.
		/// </summary>
		public Dictionary<string, string> InstallableDatastores()
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var path in Find(Path + "/datastores/*.json"))
			{
				var name = path.Substring(path.LastIndexOf('/') + 1).StripTrailing(".json");
				result[name] = path;
			}
			return result;
		}

		/// <summary>
		/// Creates or updates every datastore the controller defines; one that fails is logged and
		/// the others are still installed.
		/// </summary>
		public void InstallDatastores()
		{
			foreach (var item in InstallableDatastores())
			{
				var importer = new Selmelio.Module.SolriVan.DatastoreImporter2(WEBSITE, Text(item.Value));
				if (!importer.Import(out var errorMessage))
				{
					Logger.Important("Error installing datastore " + item.Key + " because " + errorMessage);
				}
			}
		}

		#endregion

		#region Install and configure

		/// <summary>
		/// What a first run of the site installs from this controller: it is configured, then its
		/// datastores are installed.
		/// </summary>
		public virtual void Install()
		{
			EnsureConfigured();
			InstallDatastores();
		}

		private readonly object ConfigureLocker = new object();
		private bool IsConfigured;

		/// <summary>
		/// Runs Configure once for the life of the controller.
		/// </summary>
		public void EnsureConfigured()
		{
			if (IsConfigured)
			{
				return;
			}
			lock (ConfigureLocker)
			{
				if (IsConfigured)
				{
					return;
				}
				IsConfigured = true;
				Configure();
			}
		}

		#endregion

		#region Paths of other modules

		/// <summary>
		/// The scripts the back office loads from this controller: the .js files of its
		/// "solrivan" folder.
		/// </summary>
		public string[] SolriVanJavascripts()
		{
			return Find(Path + "/solrivan/").Where(p => p.EndsWith(".js", StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		public string[] SolriVanCssFiles()
		{
			return Find(Path + "/solrivan/").Where(p => p.EndsWith(".css", StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		/// <summary>
		/// The web.config fragments of the controller, whose settings the site's web.config must
		/// hold.
		/// </summary>
		public string[] WebConfigDefinitionPaths()
		{
			return Find(Path + "/*web.config");
		}

		#endregion
	} // ResourceController
}
