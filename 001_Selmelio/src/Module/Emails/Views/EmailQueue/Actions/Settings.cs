/*
 * Backs the toolbar settings button for outgoing mail. Input is delegated entirely to
 * API.Settings. OnRequest hands the raw request back to Settings.ReceiveInput, which reports
 * failure through an error message.
 */
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class Settings : PluginViewAction
    {
        public new const string ACTION = "settings";
        public Settings(PluginView view) : base(view)
        {
            Icon = "cogs";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = false;
        }
        private API API => WEBSITE.EmailsAPI();
        public override string Name => ACTION;
        public override string Label => "Settings";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            if (!API.Settings.ReceiveInput(req.Request, out string errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            // Reached only after ReceiveInput succeeds; the toast text tells the user that a test
            // email was sent.
            req.AddToastResponse("<h1>That worked!</h1><p>We just tested these settings and they worked perfectly!</p><p>Please check your email to confirm that you received the test email.</p>");
            // The SMTP-not-configured notification is re-evaluated only after the new settings are
            // accepted.
            API.GetSMTPNotConfiguredNotification().EnableOrDisable();
            return true;
        }
        public override Input Input(InstanceRequest<SolriVanRequest> req) => API.Settings.Input();
    }
}
