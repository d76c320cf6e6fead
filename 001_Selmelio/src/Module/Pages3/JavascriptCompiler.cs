/*
 * Abstract base for JavaScript compilers stored as datastore items. Compile wraps the subclass's
 * Compiler with an in-progress guard, a notification written before the work and deleted after it,
 * and exception capture. It then writes error records on failure or clears them on success.
 * BaseModel<T> records the concrete type for creation, and Hooks gathers delegates whose output
 * becomes extra generated script files.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.HtmlElements;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static Selmelio.Module.Pages3.JavascriptCompiler;
using System.Reflection;

namespace Selmelio.Module.Pages3
{
	public abstract class JavascriptCompiler : Selmelio.Sitepages.CMS.OfItem
	{
		public const string Spid = "pages3-javascript-compilers";

		public abstract bool Compiler(JavascriptCompileRequest req, out string errorMessage);

		public abstract void AddTo(ArgyleFox.Editor editor);

		public JavascriptCompiler(DatastoreItem datastoreItem) : base(datastoreItem) { }

		public bool IsDefault
		{
			get => Data.Get<bool>("isdefault");
			private set => Data.Update("isdefault", value);
		}

		public void SetAsDefault()
		{
			// Clears the flag on every other compiler in the site's list before setting its own.
			foreach (var compiler in WEBSITE.PagesAPI().JavascriptCompilers.All.Values.Where(i => i.Id != Id).ToArray())
			{
				compiler.IsDefault = false;
			}

			IsDefault = true;
		}

		public bool Compile(JavascriptCompileRequest req, out string errorMessage)
		{
			// Returns before writing a notification, so the running compile's notification is left
			// alone.
			if (req.IsInProgress())
			{
				errorMessage = "Aborting JS compile because compile is already in progress...";
				return false;
			}

			req.WriteNotification();

			errorMessage = null;
			bool result = false;

			try
			{
				result = Compiler(req, out errorMessage);
			}
			catch (Exception e)
			{
				// The exception is logged and becomes errorMessage, and result stays false, so the
				// error branch below records it.
				WEBSITE.Exceptions.Add(e, null);
				errorMessage = e.Message;
				ConsoleLogger.Important(WEBSITE, GetType(), "Error compiling javascript. ex=" + e);
			}

			if (!result)
			{
				req.WriteErrors(errorMessage);
			}
			else
			{
				req.DeleteErrors();
			}

			// The notification is removed on both paths, since exceptions are caught above.
			req.DeleteNotification();

			return result;
		}

		public Dictionary<string, string> GetCodeBasedCompilables(JavascriptCompileRequest javascriptBuilder)
		{
			var output = new Dictionary<string, string>();

			int index = 0;

			// ConcurrentBag enumeration order is not guaranteed, so which delegate lands at
			// dynamic-N.js can differ between calls.
			foreach (var dele in Hooks.Compilables)
			{
				output[$"/dynamic-{index}.js"] = dele();
				index++;
			}

			output["/javascript-resources.js"] = GetUrlListWindowVariable(javascriptBuilder);

			return output;
		}

		private string GetUrlListWindowVariable(JavascriptCompileRequest req)
		{
			var urls = new Dictionary<string, string>();

			foreach (var script in req.JavascriptBuilder.Compileables())
			{
				if (!script.IsResource)
				{
					continue;
				}

				urls[script.Url.ToJavascriptResourcePath()] = script.Url;
			}

			// Only resource scripts are listed, deduplicated by their converted path; only those
			// paths are emitted, as a JSON array assigned to a window variable.
			return $"window._installedJavascriptResources=" + JsonConvert.SerializeObject(urls.Keys.ToArray()) + ";";
		}

		public class BaseModel : OfItemData<JavascriptCompiler>
		{
			public BaseModel(Type type)
			{
				// The full type name is serialized as "__typename__" and the short name as "name".
				TypeName = type.FullName;
				Name = type.Name;
			}

			[JsonProperty("__typename__")]
			public string TypeName { get; set; }

			[JsonProperty("name")]
			public string Name { get; set; }

			/// <summary>
			/// Forwards creation to the item's virtual OnCreate, which does nothing unless a
			/// subclass overrides it.
			/// </summary>
			public override void OnCreate(JavascriptCompiler item)
			{
				item.OnCreate();
			}
		}

		public virtual void OnCreate()
		{ 
		}

		public class BaseModel<T> : BaseModel where T : JavascriptCompiler
		{
			public BaseModel() : base(typeof(T)) { }
		}

		public static class Hooks
		{
			public static ConcurrentBag<Func<string>> Compilables { get; } = new ConcurrentBag<Func<string>>();
		}
	}
}
