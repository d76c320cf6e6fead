/*
 * Discovers every plugin type deriving from InputWizard and creates one shared instance of each.
 * It indexes those instances by Key and sends an ArgyleFox request to the instance named by the
 * request's "wkey" value. Types and instances are each built once, on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class InputWizards
{
	iWebsite WEBSITE => API.WEBSITE;
	API API { get; }
	
	internal InputWizards(API api)
	{
		this.API = api;
		_Types = ApplicationExtensions.GetLazy(TypesGetter);
		_All = ApplicationExtensions.GetLazy(AllGetter);
	}

	Lazy<ConcurrentDictionary<string, Type>> _Types { get; }
	public ConcurrentDictionary<string, Type> Types => _Types.Value;
	private ConcurrentDictionary<string, Type> TypesGetter()
	{
		var output = new ConcurrentDictionary<string, Type>();
		foreach (var type in WEBSITE.Plugins.TypesFor<InputWizard>())
		{
			// If two types share a full name, only the first one found is kept.
			output.TryAdd(type.FullName, type);
		}

		return output;
	}

	Lazy<ConcurrentDictionary<string, InputWizard>> _All { get; }
	public ConcurrentDictionary<string, InputWizard> All => _All.Value;
	private ConcurrentDictionary<string, InputWizard> AllGetter()
	{
		var output = new ConcurrentDictionary<string, InputWizard>();
		foreach (var type in Types.Values)
		{
			try
			{
				// Each type needs a constructor that takes the website. A type that fails to
				// construct or cast is logged and left out instead of stopping the others.
				var instance = Activator.CreateInstance(type, WEBSITE) as InputWizard;
				if (instance == null)
				{
					ConsoleLogger.Important(WEBSITE, type, "error activating instance");
				}
				else
				{
					output.TryAdd(instance.Key, instance);		
				}
			}
			catch (Exception e)
			{
				ConsoleLogger.Important(WEBSITE, type, "error activating instance because " + e.Message);
			}
			
			
			
		}

		return output;
	}

	internal bool OnRequest(ArgyleFoxRequest req, out string errorMessage)
	{
		// Any value that matches no Key returns "wizard not found" without calling a wizard.
		if (!All.TryGetValue(req.P("wkey"), out InputWizard wizard))
		{
			errorMessage = "wizard not found";
			return false;
		}

		return wizard.OnRequest(req, out errorMessage);
	}
}
