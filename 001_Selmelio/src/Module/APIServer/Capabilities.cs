/*
 * Discovers every Capability type that the website's plugins expose, creates one instance of each
 * on first use, and keeps them keyed by full type name; API keys resolve an endpoint's required
 * capability type through this registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer
{

	public abstract class Capability
	{
		public Sitepages.CMS.iWebsite WEBSITE { get; }

		public abstract string Description();

		public Capability(Sitepages.CMS.iWebsite website)
		{
			WEBSITE = website;
		}

		/// <summary>
		/// The MD5 of the full type name gives an id that stays the same whatever order types load
		/// in.
		/// </summary>
		internal string Id => GetType().FullName.ToMD5();

		internal static readonly ItemConfiguration<Capability> ItemConfiguration = new ItemConfiguration<Capability>(
			i => i.Id,
			i => "capability",
			i => i.Description()
		);
	}

	public class Capabilities
	{
		private API API { get; }

		private iWebsite WEBSITE => API.WEBSITE;

		internal Capabilities(API api)
		{
			API = api;
			_All = this.GetLazy(AllGetter);
		}

		private Lazy<ConcurrentDictionary<string, Capability>> _All { get; }
		// ReSharper disable once InconsistentlySynchronizedField
		internal ConcurrentDictionary<string, Capability> All => _All.Value;
		private ConcurrentDictionary<string, Capability> AllGetter()
		{
			var count = 0;
			var result = new ConcurrentDictionary<string, Capability>();
			// Types are ordered by full name. Each must have a constructor that takes the website;
			// any type that throws or does not yield a Capability is logged and left out.
			foreach (var type in WEBSITE.Plugins.TypesFor<Capability>().OrderBy(i => i.FullName))
			{
				try
				{
					if (!(Activator.CreateInstance(type, WEBSITE) is Capability instance))
					{
						WEBSITE.Important(GetType(), $"Error activating capability [{type.FullName}] because unknown");
						continue;
					}
					count++;
					result.TryAdd(type.FullName, instance);
				}
				catch (Exception ex)
				{
					WEBSITE.Important(GetType(), $"Error activating capability [{type.FullName}] because {ex.Message}");
				}
			}
			return result;
		}

		#region API

		/// <summary>
		/// Retrieve a capability by its type
		/// </summary>
		internal bool Get(Type type, out Capability capability)
		{
			// Only the full name is matched, so a type that the plugins do not expose is reported
			// as not found.
			return All.TryGetValue(type.FullName, out capability);
		}

		#endregion

	}
}
