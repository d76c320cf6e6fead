/*
 * Marks methods as update hooks for datastore items, keyed by an action string and a priority. A
 * method may carry several of these attributes, and subclasses do not inherit them. The static
 * Hooks controller links this attribute to DatastoreItemUpdateRequest.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using System;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class OnUpdateAttribute : Attribute, iWebsiteRequestAttribute
    {
        public string Action { get; }
        public WebsiteRequest.Priorities Priority { get; }
        /// <summary>
        /// This form uses normal priority; the second constructor stores its spid argument as
        /// Action.
        /// </summary>
        public OnUpdateAttribute(string action) : this(action, WebsiteRequest.Priorities.Normal) { }
        public OnUpdateAttribute(string spid, WebsiteRequest.Priorities priority)
        {
            this.Action = spid;
            this.Priority = priority;
        }
        public class ArgyleFoxUpdateHooksController : AttributeHooksController<OnUpdateAttribute, DatastoreItemUpdateRequest>
        {
            public ArgyleFoxUpdateHooksController() : base() { }
        }
        public static ArgyleFoxUpdateHooksController Hooks { get; } = new ArgyleFoxUpdateHooksController();
    }
}
