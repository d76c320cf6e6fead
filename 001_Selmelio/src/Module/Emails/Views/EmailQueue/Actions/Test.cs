/*
 * Backs a toolbar button that sends a test email to one address. Input asks for the address under
 * the key "email". OnRequest trims it, rejects it if it is not a valid email, and passes it to
 * Settings.Test, whose error text is shown on failure. Success ends with a toast.
 */
using Selmelio.Core;

using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;

namespace Selmelio.Module.Emails.Views.EmailQueue.Actions
{
    public class Test : PluginViewAction
    {
        public new const string ACTION = "test";
        public Test(PluginView view) : base(view)
        {
            Icon = "code";
            ContainsInput = true;
            IsButton = true;
            RefreshAfter = false;
        }
        private API API => WEBSITE.EmailsAPI();
        public override string Name => ACTION;
        public override string Label => "Send Test Email";
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;
        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // The address is trimmed before validation, so spaces around it are neither rejected
            // nor passed on.
            string email = req.Q("email").Trim();
            if(! email.IsEmail())
            {
                // The brackets show the trimmed value exactly, making an empty or odd entry
                // visible in the message.
                req.SetErrorMessage($"[{email}] is not a valid email address.");
                return false;
            }
            if (!API.Settings.Test(email, out string errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            req.AddToastResponse("The test email was sent successfully.");
            return true;
        }
        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Input input = new Input { Type = Do.Input.Types.Default, Title = "Send a Test Email..." };
            input.AddField("Email Address To Send To", InputFieldTypes.Text, "email");
            return input;
        }
    }
}
