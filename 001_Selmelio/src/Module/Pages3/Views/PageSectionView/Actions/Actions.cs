/*
 * Two built-in actions that View<T> registers for every page-section view, neither shown as a
 * button. Input returns the input form of another action named in the request. Scaffolding returns
 * the view's templates, which are loaded lazily the first time they are read.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3.Views.PageSectionView.Actions
{
	public class Input : Action
	{
		public const string ACTION = "input";

		public Input(iView view) : base(view)
		{
			IsButton = false;
		}

		public override string Name => ACTION;

		public override string Label => "";

		public override bool Execute(Request req)
		{
			var appAction = req.WebsiteRequest.Q("appaction");
			// Contains and Get put the view's Base in front of appaction, so the query carries the
			// action name without that prefix. An unknown name returns false, and then no
			// responses are attached.
			if (View.Actions.Contains(appAction))
			{
				req["data"] = View.Actions.Get(appAction).Input(req);
				return true;
			}
			return false;
		}
	}

	public class Scaffolding : Action
	{
		public const string ACTION = "scaffolding";

		public Scaffolding(iView view) : base(view)
		{
			IsButton = false;
			_Templates = ApplicationExtensions.GetLazy<Dictionary<string, string>>(() => View.TemplatesGetter());
		}

		public override string Name => Label;

		public override string Label => "";

		public override bool Execute(Request req)
		{
			req.WebsiteRequest["data"] = ((IDictionary)Templates).ToDict();
			return true;
		}

		private Lazy<Dictionary<string, string>> _Templates { get; }

		public Dictionary<string, string> Templates => _Templates.Value;
	}
}
