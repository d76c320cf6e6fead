/*
 * Edits the running environment's settings: engine mode, hourly and daily job flags, the SSL flag
 * and the domain. Input prefills each field from the current ENVIRONMENT, and OnRequest writes the
 * posted values back to it, rejecting only the Undefined mode. The page is not refreshed; instead
 * a toast says a restart is needed before the changes apply.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Actions
{
    public class ChangeMode : PluginViewAction
    {
        public const string ACTION = "ChangeMode";

        public ChangeMode(PluginView view) : base(view)
        {
            IsButton = true;
            ContainsInput = true;
            Icon = "modx";
            RefreshAfter = false;
        }

        public override string Name => ACTION;

        public override string Label => "Set Engine Mode";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // The posted integer is cast to EnvironmentType, and a value equal to Undefined stops
            // the request before anything is written.
            var mode = (EnvironmentType)req.Request.PInt("mode");
            if (mode == EnvironmentType.Undefined)
            {
                req.SetErrorMessage("Sorry, that is an invalid selection.");
                return false;
            }

            WEBSITE.ENVIRONMENT.EnvironmentTypeName = mode.ToName().ToUpper();
            WEBSITE.ENVIRONMENT.HasHourlyJobs = req.Post.Get<bool>("hourlyjobs");
            WEBSITE.ENVIRONMENT.HasDailyJobs = req.Post.Get<bool>("dailyjobs");
            // Ssl may be null, as the Ssl?. reads in Input allow, so it is created before its
            // properties are set.
            if (WEBSITE.ENVIRONMENT.Ssl == null) WEBSITE.ENVIRONMENT.Ssl = new ();
            WEBSITE.ENVIRONMENT.Ssl.IsEnabled = req.Post.Get<bool>("sslenabled");
            WEBSITE.ENVIRONMENT.Ssl.Domain = req.Post.Get("domain");
            // The environment's Domain is kept equal to the SSL domain just posted.
            WEBSITE.ENVIRONMENT.Domain = WEBSITE.ENVIRONMENT.Ssl.Domain;
            req.AddToastResponse($"The mode has been changed to {mode.ToName()}.<br /><br />You will need to restart the instance for your changes to take effect.");

            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            // Each field is seeded from the current environment, and Ssl?. leaves the SSL fields
            // unset when Ssl is null. The mode field spans both columns of the two-column form.
            return new Input {                
                Title = "Change Instance Mode",
                Type = Do.Input.Types.Submit,
                NumberOfColumns = 2,
                Fields = new ()
                {
                    new EnumField<EnvironmentType>("mode", "Mode", WEBSITE.ENVIRONMENT.Type).SetColumnsTo(2),
                    new Do.Fields.ToggleField("hourlyjobs", "Hourly Cron Jobs", WEBSITE.ENVIRONMENT.HasHourlyJobs),
                    new Do.Fields.ToggleField("dailyjobs", "Daily Cron Jobs", WEBSITE.ENVIRONMENT.HasDailyJobs),
                    new Do.Fields.ToggleField("sslenabled", "SSL Enabled", WEBSITE.ENVIRONMENT.Ssl?.IsEnabled),
                    new Do.Fields.TextField("domain", "Domain", WEBSITE.ENVIRONMENT.Ssl?.Domain),
                }
            };
        }
    }
}
