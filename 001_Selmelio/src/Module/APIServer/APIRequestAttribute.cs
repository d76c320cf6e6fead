/*
 * Marks a method as the handler for an API action, naming the capability a key needs, the API
 * version and a priority; one method may carry several of these.
 */
using Selmelio.Sitepages.CMS;

using System;

namespace Selmelio.Module.APIServer
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public class APIRequestAttribute : Attribute, iWebsiteRequestAttribute
	{
		public string Action { get; }
		public WebsiteRequest.Priorities Priority { get; }
		public int Version { get; set; }
		public Type Capability { get; set; }

		public APIRequestAttribute(string action, Type capability, int version, WebsiteRequest.Priorities priority)
		{
			Action = action;
			Priority = priority;
			Version = version;
			Capability = capability;
		}

		public APIRequestAttribute(string action, Type capability, int version) : this(action, capability, version, WebsiteRequest.Priorities.Normal) { }
		/// <summary>
		/// Version 0 here means HooksController registers no version 2 route for this action.
		/// </summary>
		public APIRequestAttribute(string action, Type capability) : this(action, capability, 0, WebsiteRequest.Priorities.Normal) { }
	}
}
