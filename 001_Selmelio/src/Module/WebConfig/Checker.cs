/*
 * Brings a parsed web.config (File) in line with the defaults held by API.Default and with the
 * site's environment settings. Missing sections are filled from the defaults, and legacy
 * namespaces, error pages, rewrite rules and compilers are stripped. HTTPS and default-domain
 * redirect rules are added or removed, and app settings, rewrite rules and dependent assemblies
 * from each module's config are merged in. Check() runs the steps in a fixed order, and each step
 * edits File in place. Steps report edits through LogChange, which raises the shared IsChangesMade
 * flag. AssemblyVersions collects assembly bindings from the file, the modules and the bin DLLs,
 * and CheckDependencies writes them back.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.WebConfig
{
    public class Checker
    {
        /// <summary>
        /// Raised by LogChange and by a few steps directly, and never cleared. A second Check() on
        /// the same instance therefore still returns true if an earlier call changed something.
        /// </summary>
        private bool IsChangesMade;
        private API API { get; }
        private WebConfigFile File { get; }
        private String BinFolderPath { get; }
        private EnvironmentConfiguration Config { get; }
        /// <summary>
        /// Namespace entries that RemoveLegacyNamespaces deletes from system.web/pages.
        /// </summary>
        private static readonly string[] LegacyNamespaces = new string[] { "Selmelio.Core", "Selmelio.Sitepages.CMS" };
        /// <summary>
        /// Custom error redirect targets that CheckCustomErrors deletes.
        /// </summary>
        private static readonly string[] LegacyCustomErrors = new string[] { "/remote/errors/404.aspx", "/remote/errors/500.aspx" };
        /// <summary>
        /// Rewrite rule names that CheckRewriteRules deletes before it lines the rules up with the
        /// defaults.
        /// </summary>
        private static readonly string[] RuleNamesToRemove = new string[] {
            "legitFile",
            "remoteAdmin",
            "remotePublic",
            "Selmelio.Core ReWrites",
            "dataJSRewritesHome",
            "dataTXTRewritesHome",
            "dataJSRewrites",
            "dataTXTRewrites",
            "pageRewrites",
            "resourceFile",
            "CMS ReWrites",
        };

        /// <summary>
        /// Static, so it is shared by every Checker. Each function receives the file and returns
        /// true when it changed it. They run after the built-in steps, in whatever order the bag
        /// enumerates them.
        /// </summary>
        public static ConcurrentBag<Func<WebConfigFile, bool>> OnCheck { get; } = new ConcurrentBag<Func<WebConfigFile, bool>>();
        /// <summary>
        /// Name of the rewrite rule that anchors where the redirect rules are inserted; see
        /// GetDatastreamIndex.
        /// </summary>
        private const string DataStreamName = "dataStream";
        private const string RedirectToHttpsName = "Redirect to https";
        private const string DefaultDomainRedirectName = "Redirect to default domain";

        /// <summary>
        /// The lazy dictionary is thread-safe and reads File only on first access, so it sees the
        /// file as the earlier steps have left it. The null check runs after the fields are
        /// assigned and throws a plain Exception.
        /// </summary>
        public Checker(API api, WebConfigFile file, EnvironmentConfiguration config, String binFolderPath)
        {
            API = api;
            BinFolderPath = binFolderPath;
            Config = config;
            File = file;
            _AssemblyVersions = new Lazy<ConcurrentDictionary<string, DependentAssembly>>(AssemblyVersionsGetter, true);

            if (file == null) throw new Exception("File is null");
        }

        /// <summary>
        /// Takes the file, the environment configuration and the local path of "/bin" from the
        /// API's website objects.
        /// </summary>
        public Checker(API api) : this(api, api.File, api.WEBSITE.ENVIRONMENT, api.WEBSITE.FILESYSTEM.castLocalFile("/bin"))
        {
        }

        /// <summary>
        /// The order matters. CheckRunTime runs a second time after CheckModuleConfigs, so
        /// dependencies merged from module configs into AssemblyVersions are written back to the
        /// file. CheckCompiler and the OnCheck hooks then see the final state.
        /// </summary>
        public bool Check()
        {
            CheckSystemWeb();
            CheckSystemWebServer();
            CheckRunTime();
            CheckAppSettings();
            CheckModuleConfigs();
            CheckRunTime();
            CheckCompiler();

            foreach (var method in OnCheck)
            {
                if (method(File))
                {
                    IsChangesMade = true;
                }
            }

            // CheckForEmptyAdds also logs each removal, and LogChange already raises the flag. Its
            // return value is folded in as well.
            if (CheckForEmptyAdds())
            {
                IsChangesMade = true;
            }

            return IsChangesMade;
        }

        /// <summary>
        /// Every logged message also marks the run as changed, so a call here means Check() returns
        /// true.
        /// </summary>
        private void LogChange(string message)
        {
            IsChangesMade = true;
            System.Console.WriteLine("Web.Config Change: " + message);
        }

        /// <summary>
        /// A missing system.web section is replaced by the default one, and none of the finer
        /// checks below run on it in that call.
        /// </summary>
        private void CheckSystemWeb()
        {
            if (File.Configuration.SystemWeb == null)
            {
                File.Configuration.SystemWeb = API.Default.Configuration.SystemWeb;
                LogChange("File.Configuration.SystemWeb");
                return;
            }

            CheckCompilation();
            CheckHttpRunTime();
            CheckDebugging();
            RemoveLegacyNamespaces();
            CheckCustomErrors();
        }

        /// <summary>
        /// Each legacy name removes only the first matching entry, so a duplicate of the same
        /// namespace stays. An emptied list is set to null instead of being left empty.
        /// </summary>
        private void RemoveLegacyNamespaces()
        {
            var pages = File.Configuration.SystemWeb.Pages;
            if (pages == null)
            {
                return;
            }

            var namespaces = pages.Namespaces;
            if (namespaces == null)
            {
                return;
            }

            if (namespaces.Adds == null || !namespaces.Adds.Any())
            {
                return;
            }

            foreach (var legacyNameSpace in LegacyNamespaces)
            {
                var item = namespaces.Adds.FirstOrDefault(n => n.Namespace == legacyNameSpace);
                if (item != null)
                {
                    namespaces.Adds.Remove(item);
                    LogChange("Removed Namespace: " + item.Namespace);
                }
            }

            if (!namespaces.Adds.Any())
            {
                File.Configuration.SystemWeb.Pages.Namespaces = null;
                LogChange("All Namespaces Removed");
            }
        }

        /// <summary>
        /// DefaultRedirect is cleared on every run, even when the section was just copied from the
        /// defaults. That assignment does not go through LogChange, so on its own it does not mark
        /// a change.
        /// </summary>
        private void CheckCustomErrors()
        {
            if (File.Configuration.SystemWeb.CustomErrors == null)
            {
                File.Configuration.SystemWeb.CustomErrors = API.Default.Configuration.SystemWeb.CustomErrors;
                LogChange("Added CustomErrors");
            }

            var customErrors = File.Configuration.SystemWeb.CustomErrors;

            customErrors.DefaultRedirect = null;

            if (customErrors.Errors == null)
            {
                return;
            }

            foreach (var legacyError in LegacyCustomErrors)
            {
                var item = customErrors.Errors.FirstOrDefault(e => e.Redirect == legacyError);
                if (item != null)
                {
                    customErrors.Errors.Remove(item);
                    LogChange("Removed CustomError: " + item.Redirect);
                }
            }

            // The loop walks a ToArray snapshot so entries can be removed from the live list. An
            // entry is dropped when its status code is null or its redirect is empty, or when the
            // code is below 400. For example, 302 is removed and 404 is kept.
            foreach (var item in customErrors.Errors.ToArray())
            {
                if (item.StatusCode == null || item.Redirect.IsEmpty())
                {
                    customErrors.Errors.Remove(item);
                    LogChange($"Removed CustomError Code: {item.StatusCode}");
                    continue;
                }

                if (item.StatusCode < 400)
                {
                    customErrors.Errors.Remove(item);
                    LogChange($"Removed CustomError Code: {item.StatusCode}");
                }
            }

            // An emptied error list becomes null, the same way RemoveLegacyNamespaces treats
            // namespaces.
            if (!customErrors.Errors.Any())
            {
                customErrors.Errors = null;
                LogChange("Removed All CustomErrors");
            }
        }

        /// <summary>
        /// Compilation is forced to non-optimized, non-debug builds, and the target framework is
        /// forced to the default.
        /// </summary>
        private void CheckCompilation()
        {
            if (File.Configuration.SystemWeb.Compilation == null)
            {
                File.Configuration.SystemWeb.Compilation = API.Default.Configuration.SystemWeb.Compilation;
                LogChange("File.Configuration.SystemWeb.Compilation");
                return;
            }

            if (File.Configuration.SystemWeb.Compilation.OptimizeCompilations)
            {
                File.Configuration.SystemWeb.Compilation.OptimizeCompilations = false;
                LogChange("File.Configuration.SystemWeb.Compilation.OptimizeCompilations");
            }

            if (File.Configuration.SystemWeb.Compilation.Debug)
            {
                File.Configuration.SystemWeb.Compilation.Debug = false;
                LogChange("File.Configuration.SystemWeb.Compilation.Debug");
            }

            if (File.Configuration.SystemWeb.Compilation.TargetFramework != API.Default.Configuration.SystemWeb.Compilation.TargetFramework)
            {
                File.Configuration.SystemWeb.Compilation.TargetFramework = API.Default.Configuration.SystemWeb.Compilation.TargetFramework;
                LogChange("File.Configuration.SystemWeb.Compilation.TargetFramework");
            }
        }

        /// <summary>
        /// TargetFramework, RequestValidationMode and MaxRequestLength are forced to the default
        /// whether the file's value is higher or lower. RequestPathInvalidCharacters and
        /// MaxUrlLength are only filled when missing.
        /// </summary>
        private void CheckHttpRunTime()
        {
            if (File.Configuration.SystemWeb.HttpRuntime == null)
            {
                File.Configuration.SystemWeb.HttpRuntime = API.Default.Configuration.SystemWeb.HttpRuntime;
                LogChange("File.Configuration.SystemWeb.HttpRuntime");
                return;
            }

            if (File.Configuration.SystemWeb.HttpRuntime.TargetFramework != API.Default.Configuration.SystemWeb.HttpRuntime.TargetFramework)
            {
                File.Configuration.SystemWeb.HttpRuntime.TargetFramework = API.Default.Configuration.SystemWeb.HttpRuntime.TargetFramework;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.TargetFramework");
            }

            if (File.Configuration.SystemWeb.HttpRuntime.RequestValidationMode != API.Default.Configuration.SystemWeb.HttpRuntime.RequestValidationMode)
            {
                File.Configuration.SystemWeb.HttpRuntime.RequestValidationMode = API.Default.Configuration.SystemWeb.HttpRuntime.RequestValidationMode;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.RequestValidationMode");
            }

            if (File.Configuration.SystemWeb.HttpRuntime.MaxRequestLength != API.Default.Configuration.SystemWeb.HttpRuntime.MaxRequestLength)
            {
                File.Configuration.SystemWeb.HttpRuntime.MaxRequestLength = API.Default.Configuration.SystemWeb.HttpRuntime.MaxRequestLength;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.MaxRequestLength");
            }

            if (File.Configuration.SystemWeb.HttpRuntime.RequestPathInvalidCharacters == null)
            {
                File.Configuration.SystemWeb.HttpRuntime.RequestPathInvalidCharacters = API.Default.Configuration.SystemWeb.HttpRuntime.RequestPathInvalidCharacters;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.RequestPathInvalidCharacters");
            }

            if (File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength == null)
            {
                File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength = API.Default.Configuration.SystemWeb.HttpRuntime.MaxUrlLength;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength");
            }
            else if (
                File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength < API.Default.Configuration.SystemWeb.HttpRuntime.MaxUrlLength
                && File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength != null
                && API.Default.Configuration.SystemWeb.HttpRuntime.MaxUrlLength != null
                )
            {
                File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength = API.Default.Configuration.SystemWeb.HttpRuntime.MaxUrlLength;
                LogChange("File.Configuration.SystemWeb.HttpRuntime.MaxUrlLength");
            }
        }

        /// <summary>
        /// Each section is judged by one property, and on a mismatch the whole section is replaced
        /// by the default. A missing section gives null through ?., which counts as a mismatch
        /// whenever the default value is not null.
        /// </summary>
        private void CheckDebugging()
        {
            if (File.Configuration.SystemWeb.SessionState?.Mode != API.Default.Configuration.SystemWeb.SessionState.Mode)
            {
                File.Configuration.SystemWeb.SessionState = API.Default.Configuration.SystemWeb.SessionState;
                LogChange("File.Configuration.SystemWeb.SessionState");
            }

            if (File.Configuration.SystemWeb.Trace?.Enabled != API.Default.Configuration.SystemWeb.Trace.Enabled)
            {
                File.Configuration.SystemWeb.Trace = API.Default.Configuration.SystemWeb.Trace;
                LogChange("File.Configuration.SystemWeb.Trace");
            }

            if (File.Configuration.SystemWeb.Profile?.Enabled != API.Default.Configuration.SystemWeb.Profile.Enabled)
            {
                File.Configuration.SystemWeb.Profile = API.Default.Configuration.SystemWeb.Profile;
                LogChange("File.Configuration.SystemWeb.Profile");
            }
        }

        /// <summary>
        /// A missing system.webServer is taken from the defaults, and its default-document and
        /// rewrite checks are skipped in that call.
        /// </summary>
        private void CheckSystemWebServer()
        {
            if (File.Configuration.SystemWebServer == null)
            {
                File.Configuration.SystemWebServer = API.Default.Configuration.SystemWebServer;
                LogChange("File.Configuration.SystemWebServer");
                return;
            }

            CheckDefaultDocuments();
            CheckRewriteRules();
        }

        /// <summary>
        /// Default documents are merged, never pruned. Default entries missing by Value are
        /// appended after the file's own entries, and extra entries in the file stay.
        /// </summary>
        private void CheckDefaultDocuments()
        {
            if (File.Configuration.SystemWebServer.DefaultDocument == null)
            {
                File.Configuration.SystemWebServer.DefaultDocument = API.Default.Configuration.SystemWebServer.DefaultDocument;
                LogChange("File.Configuration.SystemWebServer.DefaultDocument");
                return;
            }

            if (File.Configuration.SystemWebServer.DefaultDocument.Files == null)
            {
                File.Configuration.SystemWebServer.DefaultDocument.Files = API.Default.Configuration.SystemWebServer.DefaultDocument.Files;
                LogChange("File.Configuration.SystemWebServer.DefaultDocument.Files");
                return;
            }

            // A clear element is copied only when the file lacks one and the defaults have one, so
            // an existing clear is never removed.
            if (File.Configuration.SystemWebServer.DefaultDocument.Files.Clear == null && API.Default.Configuration.SystemWebServer.DefaultDocument.Files.Clear != null)
            {
                File.Configuration.SystemWebServer.DefaultDocument.Files.Clear = API.Default.Configuration.SystemWebServer.DefaultDocument.Files.Clear;
                LogChange("Added DefaultDocument.Clear");
            }

            var files = File.Configuration.SystemWebServer.DefaultDocument.Files.Adds;

            foreach (var doc in API.Default.Configuration.SystemWebServer.DefaultDocument.Files.Adds)
            {
                if (!files.Any(d => d.Value == doc.Value))
                {
                    files.Add(doc);
                    LogChange("Added DefaultDocument: " + doc.Value);
                }
            }
        }

        /// <summary>
        /// Rewrite maps are always removed. Legacy rules are then deleted by name, the default
        /// rules are lined up, and finally the redirect rules are placed relative to the dataStream
        /// rule.
        /// </summary>
        private void CheckRewriteRules()
        {
            if (File.Configuration.SystemWebServer.Rewrite == null)
            {
                File.Configuration.SystemWebServer.Rewrite = API.Default.Configuration.SystemWebServer.Rewrite;
                LogChange("File.Configuration.SystemWebServer.Rewrite");
                return;
            }

            if (File.Configuration.SystemWebServer.Rewrite.RewriteMaps != null)
            {
                File.Configuration.SystemWebServer.Rewrite.RewriteMaps = null;
                LogChange("Removed RewriteMap");
            }

            if (File.Configuration.SystemWebServer.Rewrite.Rules == null)
            {
                File.Configuration.SystemWebServer.Rewrite.Rules = API.Default.Configuration.SystemWebServer.Rewrite.Rules;
                LogChange("File.Configuration.SystemWebServer.Rewrite.Rules");
                return;
            }

            if (File.Configuration.SystemWebServer.Rewrite.Rules.All == null)
            {
                File.Configuration.SystemWebServer.Rewrite.Rules.All = API.Default.Configuration.SystemWebServer.Rewrite.Rules.All;
                LogChange("File.Configuration.SystemWebServer.Rewrite.Rules.All");
                return;
            }

            // Only the first rule with each legacy name is removed per run.
            foreach (var ruleName in RuleNamesToRemove)
            {
                var rule = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(r => r.Name == ruleName);
                if (rule != null)
                {
                    File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(rule);
                    LogChange("Removed Rule: " + ruleName);
                }
            }

            // i is the position of the default rule in the default list. A missing rule is
            // inserted at that same index, so if the third default rule is missing it goes in at
            // index 2, ahead of whatever sits there. A rule that exists but is not Equal to the
            // default is replaced where it already stands, without being moved.
            var i = 0;
            foreach (var item in API.Default.Configuration.SystemWebServer.Rewrite.Rules.All)
            {
                var rule = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(r => r.Name == item.Name);
                if (rule == null)
                {
                    File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(i, item);
                    LogChange("File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert() --" + item.Name);
                }
                else
                {
                    if (!rule.Equals(item))
                    {
                        var currentIndex = File.Configuration.SystemWebServer.Rewrite.Rules.All.IndexOf(rule);
                        File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(rule);
                        File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(currentIndex, item);
                        LogChange("Rule Updated: old=" + rule.ToString() + "--> new=" + item.ToString());
                    }
                }
                i++;
            }

            // These run last because they compute their insert positions from the rule list as it
            // stands after the default rules are in place.
            CheckSslRedirect();
            CheckDefaultDomainRedirect();
            CheckCustomRedirects();
        }

        /// <summary>
        /// Returns the position of the first rule named dataStream, or 0 when there is none.
        /// </summary>
        private int GetDatastreamIndex()
        {
            var ds = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(f => f.Name == DataStreamName);
            if (ds == null)
            {
                return 0;
            }

            return File.Configuration.SystemWebServer.Rewrite.Rules.All.IndexOf(ds);
        }

        /// <summary>
        /// With dataStream at index 3, the HTTPS redirect goes to 4, the default-domain redirect to
        /// 5 and custom redirects from 6. Without dataStream, the base is 0, so the HTTPS redirect
        /// goes to 1, after whatever rule is first.
        /// </summary>
        private int FirstRedirectIndex()
        {
            return GetDatastreamIndex() + 1;
        }

        /// <summary>
        /// SSL counts as enabled only when the Ssl settings exist, IsEnabled is true and Domain is
        /// not empty.
        /// </summary>
        private Boolean IsSslEnabled()
        {
            if (Config.Ssl == null)
            {
                return false;
            }

            if (!Config.Ssl.IsEnabled || Config.Ssl.Domain.IsEmpty())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the first rule with the given name, if any, and logs only when something was
        /// removed.
        /// </summary>
        private void RemoveRule(string ruleName)
        {
            var redirect = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(f => f.Name == ruleName);
            if (redirect == null)
            {
                return;
            }

            File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(redirect);
            LogChange(ruleName + " Removed");
        }

        private void CheckSslRedirect()
        {
            if (!IsSslEnabled())
            {
                RemoveRule(RedirectToHttpsName);
                return;
            }

            var index = FirstRedirectIndex();
            var url = "https://" + Config.Ssl.Domain + "{REQUEST_URI}";

            var redirect = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(f => f.Name == RedirectToHttpsName);
            if (redirect == null)
            {
                // A new rule is built from a JSON template in the site resources and then given
                // its name and target URL.
                redirect = JsonConvert.DeserializeObject<Rule>(API.WEBSITE.RESOURCES.Text("/functions/modules/webconfig/model/redirecttohttps.json"));
                redirect.Name = RedirectToHttpsName;
                redirect.Action.Url = url;
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(index, redirect);
                LogChange("SSL Redirect Added: index=" + index.ToString() + ", url=" + redirect.Action.Url);
                return;
            }

            // An existing rule only has its URL corrected and is not moved. The index in the log
            // message is the computed slot, not necessarily where the rule actually sits.
            if (redirect.Action.Url != url)
            {
                redirect.Action.Url = url;
                LogChange("SSL Redirect Updated: index=" + index.ToString() + ", url=" + redirect.Action.Url);
                return;
            }
        }

        /// <summary>
        /// Follows the same pattern as CheckSslRedirect, one slot later. Its first condition
        /// matches hosts starting with the configured domain, anchored with "^".
        /// </summary>
        private void CheckDefaultDomainRedirect()
        {
            if (!IsSslEnabled())
            {
                RemoveRule(DefaultDomainRedirectName);
                return;
            }

            var index = FirstRedirectIndex() + 1;
            var url = "https://" + Config.Ssl.Domain + "{REQUEST_URI}";

            var redirect = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(f => f.Name == DefaultDomainRedirectName);
            if (redirect == null)
            {
                redirect = JsonConvert.DeserializeObject<Rule>(API.WEBSITE.RESOURCES.Text("/functions/modules/webconfig/model/redirecttodefaultdomain.json"));
                redirect.Name = DefaultDomainRedirectName;
                redirect.Conditions.Adds.First().Pattern = "^" + Config.Ssl.Domain;
                redirect.Action.Url = url;
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(index, redirect);
                LogChange("Default Domain Redirect Added: index=" + index.ToString() + ", url=" + redirect.Action.Url);
                return;
            }

            // Only a changed target URL triggers an update. The condition pattern is refreshed
            // together with it, so a rule whose URL already matches keeps its pattern even if the
            // domain pattern differs.
            if (redirect.Action.Url != url)
            {
                redirect.Conditions.Adds.First().Pattern = "^" + Config.Ssl.Domain;
                redirect.Action.Url = url;
                LogChange("Default Domain Redirect Updated: index=" + index.ToString() + ", url=" + redirect.Action.Url);
                return;
            }
        }

        /// <summary>
        /// Any existing rule whose name starts with WebConfigModuleCustomRedirect_ is removed
        /// unless customRedirects holds a rule with the same name. The removals loop over a ToArray
        /// snapshot so the live list can change.
        /// </summary>
        private void CheckCustomRedirects()
        {
            var customRedirects = new List<Rule>();

            var removals = File.Configuration.SystemWebServer.Rewrite.Rules.All.Where(r => r.Name.StartsWith("WebConfigModuleCustomRedirect_")).ToArray();
            foreach (var rule in removals)
            {
                if (!customRedirects.Any(r => r.Name == rule.Name))
                {
                    File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(rule);
                    LogChange("Redirect Removed. from=" + rule.Match.Url + ", to=" + rule.Action.Url);
                }
            }

            // Custom redirects start after the dataStream rule, and two further slots are skipped
            // when SSL is on so they land after the HTTPS and default-domain rules. The index then
            // grows by one per rule to keep their list order.
            var index = FirstRedirectIndex();
            if (IsSslEnabled())
            {
                index += 2;
            }

            foreach (var rule in customRedirects)
            {
                if (AddOrUpdateRedirect(rule, index))
                {
                    LogChange("Redirect Added/Updated. from=" + rule.Match.Url + ", to=" + rule.Action.Url);
                }
                index++;
            }
        }

        /// <summary>
        /// Returns true when the rule list changed. A missing rule is inserted at index. A rule
        /// whose match or target URL differs is removed and reinserted at index, which can move it.
        /// A rule with the same two URLs is left where it is.
        /// </summary>
        private bool AddOrUpdateRedirect(Rule rule, int index)
        {
            var match = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(f => f.Name == rule.Name);
            if (match == null)
            {
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(index, rule);
                return true;
            }

            if (match.Match.Url != rule.Match.Url || match.Action.Url != rule.Action.Url)
            {
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(match);
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(index, rule);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing runtime section is taken whole from the defaults, and in that case
        /// CheckDependencies does not run during this call. A missing binding or assembly list is
        /// filled in, and the method goes on to rebuild the dependencies.
        /// </summary>
        private void CheckRunTime()
        {
            if (File.Configuration.Runtime == null)
            {
                File.Configuration.Runtime = API.Default.Configuration.Runtime;
                LogChange("File.Configuration.Runtime");
                return;
            }

            if (File.Configuration.Runtime.AssemblyBinding == null)
            {
                File.Configuration.Runtime.AssemblyBinding = API.Default.Configuration.Runtime.AssemblyBinding;
                LogChange("File.Configuration.Runtime.AssemblyBinding");
            }

            if (File.Configuration.Runtime.AssemblyBinding.DependentAssemblies == null)
            {
                File.Configuration.Runtime.AssemblyBinding.DependentAssemblies = API.Default.Configuration.Runtime.AssemblyBinding.DependentAssemblies;
                LogChange("File.Configuration.Runtime.AssemblyBinding.DependentAssemblies");
            }

            if (CheckDependencies())
            {
                IsChangesMade = true;
            }
        }

        /// <summary>
        /// When the file has app settings, the defaults are merged in by key, and keys that exist
        /// only in the file are kept.
        /// </summary>
        private void CheckAppSettings()
        {
            if (File.Configuration.AppSettings == null)
            {
                File.Configuration.AppSettings = API.Default.Configuration.AppSettings;
                LogChange("File.Configuration.AppSettings");
                return;
            }

            if (File.Configuration.AppSettings.All == null)
            {
                File.Configuration.AppSettings.All = API.Default.Configuration.AppSettings.All;
                LogChange("File.Configuration.AppSettings.All");
                return;
            }

            AddDifferencesIn(API.Default.Configuration.AppSettings.All);
        }

        public class AssemblyVersion
        {
            public string Name { get; set; }
            public string Version { get; set; }
        }

        /// <summary>
        /// Scans only the top level of the bin folder for files whose extension is exactly ".dll".
        /// This string comparison is case-sensitive, so ".DLL" is not matched. A missing folder
        /// still goes through LogChange, so Check() reports a change.
        /// </summary>
        private void CheckDllVersions()
        {
            var directory = new System.IO.DirectoryInfo(BinFolderPath);
            if (!directory.Exists)
            {
                LogChange("CheckPhysicalDllVersions: Bin folder doesn't exist.");
                return;
            }

            var assemblies = new List<DependentAssembly>();

            // DLLs that DependentAssembly.From cannot read are skipped silently.
            foreach (var file in directory.EnumerateFiles().Where(f => f.Extension == ".dll"))
            {
                DependentAssembly assembly;
                if (CheckDllVersion(file, out assembly))
                {
                    assemblies.Add(assembly);
                }
            }

            AddConfigDependenciesIn(assemblies);
        }

        /// <summary>
        /// The error text from DependentAssembly.From is discarded, and only its success flag is
        /// returned.
        /// </summary>
        private bool CheckDllVersion(System.IO.FileInfo file, out DependentAssembly dep)
        {
            string errors;
            return DependentAssembly.From(file, out dep, out errors);
        }

        /// <summary>
        /// Merges assemblies into AssemblyVersions by identity name. A known name is passed to
        /// UpdateIfHigher on the stored entry, and a log entry is written when that returns true.
        /// An unknown name is added as it is.
        /// </summary>
        private void AddConfigDependenciesIn(List<DependentAssembly> deps)
        {
            if (deps == null)
            {
                return;
            }

            foreach (var item in deps)
            {
                DependentAssembly dep;
                if (AssemblyVersions.TryGetValue(item.AssemblyIdentity.Name, out dep))
                {
                    if (dep.UpdateIfHigher(item))
                    {
                        LogChange("Dependency raised: " + item.AssemblyIdentity.Name);
                    }
                }
                else
                {
                    AssemblyVersions.TryAdd(item.AssemblyIdentity.Name, item);
                }
            }
        }

        /// <summary>
        /// The dictionary is created on first use, which happens inside the first CheckRunTime call
        /// after the file's dependent-assembly list has been filled.
        /// </summary>
        private Lazy<ConcurrentDictionary<string, DependentAssembly>> _AssemblyVersions { get; }
        private ConcurrentDictionary<string, DependentAssembly> AssemblyVersions => _AssemblyVersions.Value;

        /// <summary>
        /// Seeds the map with the file's own dependent assemblies. For a duplicated name, TryAdd
        /// keeps the first entry and drops the rest.
        /// </summary>
        private ConcurrentDictionary<string, DependentAssembly> AssemblyVersionsGetter()
        {
            var versions = new ConcurrentDictionary<string, DependentAssembly>();
            var deps = File.Configuration?.Runtime?.AssemblyBinding?.DependentAssemblies;
            if (deps == null)
            {
                return versions;
            }

            foreach (var dep in File.Configuration.Runtime.AssemblyBinding.DependentAssemblies)
            {
                versions.TryAdd(dep.AssemblyIdentity.Name, dep);
            }

            return versions;
        }

        /// <summary>
        /// Adds the bin DLLs to AssemblyVersions first. It then rebuilds the binding list from the
        /// map, sorted by assembly name.
        /// </summary>
        private bool CheckDependencies()
        {
            CheckDllVersions();

            var newDependentAssemblies = new List<DependentAssembly>();
            foreach (var pair in AssemblyVersions.OrderBy(p => p.Key))
            {
                var dependentAssembly = pair.Value;
                newDependentAssemblies.Add(dependentAssembly);
            }

            if (File.Configuration.Runtime.AssemblyBinding.DependentAssemblies == null)
            {
                File.Configuration.Runtime.AssemblyBinding.DependentAssemblies = newDependentAssemblies;
                LogChange("DependentAssemblies set to default");
                return true;
            }

            // The two lists are compared through their JSON form, so a difference in order alone
            // counts as a change. A file listing B before A is rewritten as A, B.
            var existingJson = JsonConvert.SerializeObject(File.Configuration.Runtime.AssemblyBinding.DependentAssemblies);
            var newJson = JsonConvert.SerializeObject(newDependentAssemblies);

            if (existingJson != newJson)
            {
                LogChange("Dependencies updated");
                File.Configuration.Runtime.AssemblyBinding.DependentAssemblies = newDependentAssemblies;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges the given settings into the file's app settings by key. Missing keys are appended
        /// and differing values are overwritten. It is used for the defaults and then for each
        /// module config, so a later module wins over an earlier one and over the defaults. It
        /// relies on CheckAppSettings having run first.
        /// </summary>
        private void AddDifferencesIn(List<AppSettings.Add> items)
        {
            foreach (var item in items)
            {
                var setting = File.Configuration.AppSettings.All.FirstOrDefault(r => r.Key == item.Key);
                if (setting == null)
                {
                    File.Configuration.AppSettings.All.Add(item);
                    LogChange("File.Configuration.AppSettings.All.Add()");
                }
                else
                {
                    if (setting.Value != item.Value)
                    {
                        setting.Value = item.Value;
                        LogChange("AppSettings.Add -- " + setting.Key + "=" + setting.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Every module rule is removed and reinserted at index 0 on each run, whether or not it
        /// changed. Rules [A, B] therefore end up at the top as B, A. Only a missing or non-Equal
        /// rule is logged, so a move alone does not set the change flag.
        /// </summary>
        private void PrependDifferencesIn(List<Rule> rules)
        {
            foreach (var item in rules)
            {
                var rule = File.Configuration.SystemWebServer.Rewrite.Rules.All.FirstOrDefault(r => r.Name == item.Name);
                if (rule == null || !rule.Equals(item))
                {
                    LogChange("Module Rule Added/Updated: " + item.Name);
                }
                if (rule != null)
                {
                    File.Configuration.SystemWebServer.Rewrite.Rules.All.Remove(rule);
                }
                File.Configuration.SystemWebServer.Rewrite.Rules.All.Insert(0, item);
            }
        }

        /// <summary>
        /// Reads the file's text from the site file system, parses it as a web config, and feeds
        /// any dependent assemblies into AssemblyVersions. Empty text ends the method without
        /// changes.
        /// </summary>
        private void CheckAppDotConfigFile(System.IO.FileInfo file)
        {
            var fileXml = API.WEBSITE.FILESYSTEM.readfile(file.FullName);
            if (fileXml.IsEmpty())
            {
                return;
            }

            var xmlFile = fileXml.ToWebConfigFile();

            var deps = xmlFile.Configuration?.Runtime?.AssemblyBinding?.DependentAssemblies;
            if (deps == null)
            {
                return;
            }

            AddConfigDependenciesIn(deps);
        }

        /// <summary>
        /// Collects the config paths declared by each resource controller. For every path it merges
        /// dependent assemblies, app settings and rewrite rules into the file.
        /// </summary>
        private void CheckModuleConfigs()
        {
            var configPaths = this.API.WEBSITE.RESOURCES.Controllers.All.SelectMany(r => r.WebConfigDefinitionPaths()).ToList();
            foreach (var path in configPaths)
            {
                var xml = this.API.WEBSITE.RESOURCES.Text(path);
                // Empty or unparsable module configs are reported on the console and skipped. They
                // do not go through LogChange, so they never mark a change.
                if (xml.IsEmpty())
                {
                    System.Console.WriteLine("Checking " + path + " failed. xml is empty...");
                    continue;
                }

                var modWebConfig = xml.ToWebConfigFile();
                if (modWebConfig == null)
                {
                    System.Console.WriteLine("Checking " + path + " failed. Unable to deserialize...");
                    continue;
                }

                var deps = modWebConfig.Configuration?.Runtime?.AssemblyBinding?.DependentAssemblies;
                // These dependencies only go into AssemblyVersions here. They reach the file when
                // Check() calls CheckRunTime again.
                if (deps != null)
                {
                    AddConfigDependenciesIn(deps);
                }

                if (modWebConfig.Configuration?.AppSettings?.All != null)
                {
                    AddDifferencesIn(modWebConfig.Configuration.AppSettings.All);
                }

                if (modWebConfig.Configuration?.SystemWebServer?.Rewrite?.Rules?.All != null)
                {
                    PrependDifferencesIn(modWebConfig.Configuration?.SystemWebServer?.Rewrite?.Rules.All);
                }
            }
        }

        /// <summary>
        /// Returns true only when entries with an empty Assembly value were removed. An empty list
        /// is set to null without logging and returns false, so that edit alone does not mark the
        /// run as changed.
        /// </summary>
        private bool CheckForEmptyAdds()
        {
            if (File.Configuration?.SystemWeb?.Compilation?.Assemblies?.Adds == null)
            {
                return false;
            }

            if (File.Configuration.SystemWeb.Compilation.Assemblies.Adds.Any() == false)
            {
                File.Configuration.SystemWeb.Compilation.Assemblies.Adds = null;
                return false;
            }

            bool isChange = false;
            foreach (var item in File.Configuration.SystemWeb.Compilation.Assemblies.Adds.Where(a => a.Assembly.IsEmpty()).ToArray())
            {
                File.Configuration.SystemWeb.Compilation.Assemblies.Adds.Remove(item);
                LogChange("Removed empty Compilation.Assembly");
                isChange = true;
            }
            return isChange;
        }

        /// <summary>
        /// An absent or empty compiler list causes the whole system.codedom section to be taken
        /// from the defaults. Otherwise compilers are matched only by Type. Those whose Type is not
        /// among the defaults are removed, and missing default Types are appended. Other attributes
        /// of a kept compiler are never compared or refreshed.
        /// </summary>
        private void CheckCompiler()
        {
            var compilers = File.Configuration.SystemCodeDom?.Compilers?.Compiler;
            if (compilers == null || !compilers.Any())
            {
                File.Configuration.SystemCodeDom = API.Default.Configuration.SystemCodeDom;
                LogChange("Compilers Updated");
                return;
            }

            var defaultCompilers = API.Default.Configuration.SystemCodeDom.Compilers.Compiler;

            foreach (var compiler in compilers.ToArray())
            {
                if (!defaultCompilers.Any(d => d.Type == compiler.Type))
                {
                    compilers.Remove(compiler);
                    LogChange("Removed Compiler: " + compiler.Type);
                }
            }

            foreach (var compiler in defaultCompilers)
            {
                if (!compilers.Any(d => d.Type == compiler.Type))
                {
                    compilers.Add(compiler);
                    LogChange("Added Compiler: " + compiler.Type);
                }
            }
        }
    }
}
