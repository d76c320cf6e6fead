/*
 * Routes website requests to page-section view actions. View<T> stores its actions in a
 * ViewActions map keyed by Section, a hyphen and the action name. HandleRequest skips requests
 * whose action lacks that prefix, wraps the rest in a Request built by the subclass and runs the
 * matching action. On success it stores the request's Responses under "responses", and the Request
 * is disposed after each call.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Selmelio.Module.Pages3.Views.PageSectionView
{
	public  class ViewActions
	{

		private iView View { get; }
		public ConcurrentDictionary<string, Action> All { get; } = new ConcurrentDictionary<string, Action>();
		public ViewActions(iView view)
		{
			View = view;
		}

		/// <summary>
		/// This overload uses the request's action string as the whole key, because that string
		/// already carries the Base prefix; the string overloads below add the prefix themselves.
		/// </summary>
		public Action Get(Request request) => All.Get(request.WebsiteRequest.Action);

		public void Add(string key, Action action) => All.Set(View.Base + key, action);

		public bool Contains(string action) => All.ContainsKey(View.Base + action);

		public Action Get(string action) => All.Get(View.Base + action);
	}

	public class Request : IDisposable
	{
		private bool disposedValue;

		public WebsiteRequest WebsiteRequest { get; private set; }
		public iView View { get; private set; }

		public iWebsite WEBSITE => View.WEBSITE;


		public List<Response> Responses { get; private set; } = new List<Response>();
		public Request(WebsiteRequest req , iView view)
		{
			WebsiteRequest = req;
			View = view;
			// Configure is virtual and called from this constructor, so an override runs before
			// the constructor body of any derived Request.
			_Configure();
		}

		public virtual void Configure()
		{

		}

		public object this[string key] 
		{
			get=>WebsiteRequest[key];
			set=> WebsiteRequest[key] = value;
	    }

		public void SetErrorMessage(string message)=>WebsiteRequest.SetErrorMessage(message);


		private void _Configure()
		{
			Configure();
		}


		protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
					WebsiteRequest = null;
					View = null;
					Responses = null;
				}
                disposedValue = true;
            }
        }


        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
        }
    }

	public abstract class Response : Selmelio.Core.iSerializable
	{
		[JsonProperty("type")]
		public string Type { get; }


		public Response(string type)
		{
			Type = type;
		}
	}
	public abstract class View<T> : Sitepages.CMS.OfDatastoreItemView<T> , iView  where T : OfItem
	{
		public ViewActions Actions { get;}
		/// <summary>
		/// A Section of "gallery" gives "gallery-", so the action "gallery-input" passes the check
		/// in HandleRequest and resolves to the Input action registered below.
		/// </summary>
		public string Base => Section+"-";
		public View(iWebsite website) : base(website)
		{
			Actions = new ViewActions(this);
			Actions.Add("scaffolding", new Actions.Scaffolding(this));
			Actions.Add("input", new Actions.Input(this));
		}


		public virtual void HandleRequest(WebsiteRequest req)
		{
			if (!req.Action.StartsWith(Base))
				return;
			using (var r = GetRequest(req))
			{
				var action = Actions.Get(r);
				// Responses are assigned to the website request before disposal, so the list stays
				// reachable from req even though Dispose clears the Request's own reference.
				if(action != null && action.Execute(r))
					req["responses"] = r.Responses;
			}
		}
		public virtual Dictionary<string, string> TemplatesGetter()
		{
			var dict = new Dictionary<string, string>();
			foreach (var template in Templates)
				dict.Set(template, Template(template));
			return dict;
		}
		public abstract void onRemotePublic(WebsiteRequest req);
	
		public abstract Request GetRequest(WebsiteRequest req);
	}
}
