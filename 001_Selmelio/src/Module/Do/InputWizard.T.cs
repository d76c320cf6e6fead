/*
 * Runs a wizard made of ordered panels that fill one data object from posted values. Each request
 * rebuilds the object from scratch. The first panel that cannot set its value sends back that
 * panel's input, and once every panel succeeds, OnComplete receives the finished object.
 */
using System;
using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do
{
	public abstract class InputWizard<T> : InputWizard where T : class
	{
		public abstract Panel[] PanelsGetter();
		public abstract bool OnComplete(iWebsiteRequest req, T Data, out string errorMessage);

		public InputWizard(iWebsite website) : base(website)
		{
			// PanelsGetter is called once per wizard instance, on first use of Panels.
			_Panels = ApplicationExtensions.GetLazy(PanelsGetter);
		}

		Lazy<Panel[]> _Panels { get; }
		public Panel[] Panels => _Panels.Value;

		GetDataResult GetDataOrInput(Dictionary<string, string> post, out T data, out Input input)
		{
			var output = GetDataResult.OK;
			// T needs a public parameterless constructor. Because each request starts fresh,
			// earlier panels must find their values in the same post again.
			data = Activator.CreateInstance(typeof(T)) as T;
			input = null;
			// Example: with three panels where panel 2 fails, panels 1 and 2 run SetValue, panel 3
			// is skipped, and the input comes from panel 2.
			for (int i = 0; i < Panels.Length; i++)
			{
				if (output != GetDataResult.OK) break;
				var panel = Panels[i];
				if (!panel.SetValue(data, post))
				{
					output = GetDataResult.InputRequired;
					input = panel.ToInput(data);
				}
			}

			return output;
		}

		public override bool OnRequest(iWebsiteRequest req, out string errorMessage)
		{
			var itr = GetDataOrInput(req.Request.Post, out T data, out Input input);
			// Asking for more input counts as success with no error message.
			if (itr == GetDataResult.InputRequired)
			{
				input.Type = Input.Types.Form;
				req.Input = input;
				req.RequestInput();
				errorMessage = null;
				return true;
			}
			else
			{
				return this.OnComplete(req, data, out errorMessage);
			}
		}
		public abstract class Panel
		{
			public abstract bool SetValue(T data, Dictionary<string, string> post);
			public abstract Input ToInput(T data);
		}

		enum GetDataResult
		{
			InputRequired = 0,
			OK = 1
		}
	}
}
