/*
 * Connects the TinyMCE module to the website. On construction it registers a web-config check that
 * adds a URL rewrite rule. It answers the "tinymce-resource" remote request by sending an embedded
 * resource. Together, a request for /tinymce/skins/… is rewritten to
 * /remote/?action=tinymce-resource&url=/skins/… and served from the module's resource path.
 */
using Selmelio.Core;
using Selmelio.Module.WebConfig;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.TinyMce
{
    public class Hooks : WebsiteHooks
    {
        private Plugin Plugin { get; }
        private API API { get { return WEBSITE.TinyMceAPI(); } }

        public Hooks(iWebsite website) : base(website)
        {
            // Registered at construction, so the rule is checked for every web config the Checker
            // processes afterwards.
            Checker.OnCheck.Add(OnWebConfig);
        }

        [WebsiteRequest("tinymce-resource")]
        public void OnSkinCss(WebsiteRequest req)
        {
            string url = req.Q("url");

            // A missing url answers 404 and the response is not ended here.
            if (url.IsEmpty())
            {
                req.HttpContext.Response.StatusCode = 404;
                return;
            }

            // "/skins/lightgray/skin.min.css" becomes
            // "/functions/modules/tinymce/skins/lightgray/skin.min.css".
            string resourceName = ResourceController.ResourcePath + url;
            ResourceFileSender.Send(req, resourceName);
            req.End();
        }

        private bool OnWebConfig(WebConfigFile file)
        {
            // Adds the rule only when it is absent, so repeated checks do not duplicate it.
            return file.AddRuleIfDoesntExist(GetRule());
        }

        private static Rule GetRule()
        {
            // StopProcessing stops later rules from handling the request. {R:1} is the path
            // captured after "tinymce/", and the doubled braces in the interpolated string produce
            // literal braces. The original query string is dropped.
            return new Rule
            {
                Name = "TinyMceRewrites",
                StopProcessing = true,
                Match = new Match
                {
                    Url = "^tinymce/(.*)"
                },
                Conditions = new Conditions
                {
                    Adds = new System.Collections.Generic.List<Conditions.Add>
                    {
                        new Conditions.Add
                        {
                            // Pattern "(.*)" matches any URL, so the Match pattern alone decides
                            // when the rule applies.
                            Input = "{URL}",
                            Pattern = "(.*)",
                            Negate = false,
                        }
                    }
                },
                Action = new Selmelio.Module.WebConfig.Action
                {
                    Type = "Rewrite",
                    Url = $"/remote/?action=tinymce-resource&url=/{{R:1}}",
                    AppendQueryString = false
                }
            };
        }
    }

    /// <summary>
    /// Module plugin with no behaviour beyond the base CMS Plugin.
    /// </summary>
    public class Plugin : Sitepages.CMS.Plugin
    {
        public Plugin(iWebsite website) : base(website)
        {
        }
    }
}
