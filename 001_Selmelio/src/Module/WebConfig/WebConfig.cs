/*
 * Maps a web configuration document onto JSON-serializable objects for Newtonsoft.Json, and builds
 * or compares assembly binding redirects and rewrite rules. Property names beginning with "@"
 * follow Newtonsoft's XML-to-JSON convention for attributes, and the other names become child
 * elements. Members marked DefaultValueHandling.Ignore are left out when they hold their type's
 * default (null, 0 or false), while unmarked members are always written. DependentAssembly.From
 * turns a DLL into an identity plus a redirect. UpdateIfHigher keeps whichever redirect has the
 * greater NewVersion, using BindingRedirect.IsHigherThan, which compares four-part versions
 * through AssemblyVersion. The Equals methods on Rule, Match, Conditions and Action compare
 * rewrite rules field by field.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;

namespace Selmelio.Module.WebConfig
{
    /// <summary>
    /// Every section is marked Ignore, so a section left null is omitted and only the sections that
    /// were assigned appear in the output.
    /// </summary>
    public class SystemWebServer
    {
        [JsonProperty("defaultDocument", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DefaultDocument DefaultDocument { get; set; }
        [JsonProperty("rewrite", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Rewrite Rewrite { get; set; }
        [JsonProperty("security", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Security Security { get; set; }
        [JsonProperty("caching", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Caching Caching { get; set; }
        [JsonProperty("httpProtocol", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public HttpProtocol HttpProtocol { get; set; }
        [JsonProperty("staticContent", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public StaticContent StaticContent { get; set; }
        [JsonProperty("urlCompression", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public UrlCompression UrlCompression { get; set; }
        [JsonProperty("httpErrors", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public HttpErrors HttpErrors { get; set; }
        [JsonProperty("handlers", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Handlers Handlers { get; set; }
        [JsonProperty("modules", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Modules Modules { get; set; }
    }

    public class Modules
    {
        /// <summary>
        /// This is nullable so an explicit false is still written; only null is dropped. A plain
        /// bool with Ignore would lose false.
        /// </summary>
        [JsonProperty("@runAllManagedModulesForAllRequests", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? RunAllManagedModulesForAllRequests { get; set; }
        [JsonProperty("remove", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Module[] Remove { get; set; }
        [JsonProperty("add", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Module[] Add { get; set; }
    }

    /// <summary>
    /// Name carries no Ignore, so it is written even when null. Type is omitted when null.
    /// </summary>
    public class Module
    {
        [JsonProperty("@name")]
        public string Name { get; set; }
        [JsonProperty("@type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Type { get; set; }
    }

    public class Handlers
    {
        [JsonProperty("remove", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Handler[] Remove { get; set; }
        [JsonProperty("add", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Handler[] Add { get; set; }
    }

    /// <summary>
    /// Only Name is always written. Path, Verb, Type and PreCondition are left out while null.
    /// </summary>
    public class Handler
    {
        [JsonProperty("@name")]
        public string Name { get; set; }
        [JsonProperty("@path", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Path { get; set; }
        [JsonProperty("@verb", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Verb { get; set; }
        [JsonProperty("@type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Type { get; set; }
        [JsonProperty("@preCondition", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PreCondition { get; set; }
    }

    public class Runtime
    {
        [JsonProperty("assemblyBinding", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public AssemblyBinding AssemblyBinding { get; set; }
    }

    public class AssemblyBinding
    {
        /// <summary>
        /// Omitted when null, so the namespace attribute appears only if it is set.
        /// </summary>
        [JsonProperty("@xmlns", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string XmlNs { get; set; }
        [JsonProperty("dependentAssembly", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<DependentAssembly> DependentAssemblies { get; set; }

    }

    /// <summary>
    /// Pairs an assembly's identity with the version redirect that applies to it.
    /// DependentAssembly.From creates instances, and UpdateIfHigher merges a newer redirect into an
    /// existing one.
    /// </summary>
    public class DependentAssembly
    {
        [JsonProperty("assemblyIdentity")]
        public AssemblyIdentity AssemblyIdentity { get; set; }
        [JsonProperty("bindingRedirect")]
        public BindingRedirect BindingRedirect { get; set; }

        /// <summary>
        /// Both this instance and other must have non-null AssemblyIdentity and BindingRedirect,
        /// because each is dereferenced, either directly or inside the nested Equals.
        /// </summary>
        public bool Equals(DependentAssembly other)
        {
            return other.AssemblyIdentity.Equals(AssemblyIdentity) && other.BindingRedirect.Equals(BindingRedirect);
        }

        public override string ToString()
        {
            // A null identity or redirect renders as an empty piece, for example
            // "assemblyIdentity=, bindingRedirect=".
            return $"assemblyIdentity=" + AssemblyIdentity?.ToString() + ", bindingRedirect=" + BindingRedirect?.ToString();
        }

        /// <summary>
        /// Returns true only when this instance's redirect was replaced. It does not compare
        /// AssemblyIdentity, so the caller decides which entries belong together.
        /// </summary>
        public bool UpdateIfHigher(DependentAssembly other)
        {
            // An incoming entry with no redirect can never win, so the current one is kept.
            if (other.BindingRedirect == null)
                return false;
            if (BindingRedirect == null || other.BindingRedirect.IsHigherThan(BindingRedirect))
            {
                // Assigns the reference, so both entries now share the same BindingRedirect
                // object, including its OldVersion range.
                BindingRedirect = other.BindingRedirect;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false with dep null and a message when the DLL cannot be loaded or yields an
        /// empty public key token. Otherwise it returns true and fills dep.
        /// </summary>
        public static bool From(FileInfo dllFile, out DependentAssembly dep, out string errorMessage)
        {
            if (!dllFile.GetAssembly(out var assembly, out errorMessage))
            {
                // Prefixes the message that GetAssembly reported, so the caller can see which
                // stage failed.
                errorMessage = "Error loading assembly because " + errorMessage;
                dep = null;
                return false;
            }

            var publicKeyToken = assembly.GetPublicKeyToken();
            // An assembly without a public key token is refused, so only assemblies that yield a
            // token get an entry.
            if (publicKeyToken.IsEmpty())
            {
                errorMessage = "PublicKeyToken is empty";
                dep = null;
                return false;
            }

            var version = assembly.GetName().Version.ToString();
            // Culture is set to "neutral" whatever the assembly itself declares.
            dep = new DependentAssembly
            {
                AssemblyIdentity = new AssemblyIdentity()
                {
                    Culture = "neutral",
                    Name = assembly.GetName().Name,
                    PublicKeyToken = publicKeyToken
                },
                BindingRedirect = new BindingRedirect
                {
                    OldVersion = "0.0.0.0-" + version,
                    NewVersion = version
                }
            };
            return true;
        }
    }

    public class AssemblyVersion
    {
        public AssemblyVersion(string version)
        {
            var parts = version.Split('.');
            // With fewer than four parts, all four components stay 0. For example, "1.2.3" becomes
            // 0.0.0.0. Any parts after the fourth are ignored.
            if (parts.Length < 4) return;
            A = parts[0].ToInteger();
            B = parts[1].ToInteger();
            C = parts[2].ToInteger();
            D = parts[3].ToInteger();
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }

        public override string ToString()
        {
            return $"{A}.{B}.{C}.{D}";
        }

        public bool IsHigherThan(AssemblyVersion other)
        {
            if (A > other.A)
                return true;
            if (A < other.A)
                return false;
            if (B > other.B)
                return true;
            if (B < other.B)
                return false;
            if (C > other.C)
                return true;
            if (C < other.C)
                return false;
            if (D > other.D)
                return true;
            // Equal versions return false, so the test is strictly greater-than.
            return false;
        }
    }

    /// <summary>
    /// Identifies an assembly by name, public key token and culture.
    /// </summary>
    public class AssemblyIdentity
    {
        [JsonProperty("@name")]
        public string Name { get; set; }
        [JsonProperty("@publicKeyToken")]
        public string PublicKeyToken { get; set; }
        [JsonProperty("@culture")]
        public string Culture { get; set; } = "neutral";

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive. Tokens that differ only in letter
        /// case count as different identities.
        /// </summary>
        public bool Equals(AssemblyIdentity other)
        {
            return other.Name == Name && other.PublicKeyToken == PublicKeyToken && other.Culture == Culture;
        }

        public override string ToString()
        {
            return $"{Name},{PublicKeyToken},{Culture}";
        }
    }

    /// <summary>
    /// Holds the version range to redirect and the target version, both as dotted strings.
    /// </summary>
    public class BindingRedirect
    {
        [JsonProperty("@oldVersion")]
        public string OldVersion { get; set; }
        [JsonProperty("@newVersion")]
        public string NewVersion { get; set; }

        public bool Equals(BindingRedirect other)
        {
            return other.OldVersion == OldVersion && other.NewVersion == NewVersion;
        }

        /// <summary>
        /// Only NewVersion is compared. OldVersion plays no part in deciding which redirect wins.
        /// </summary>
        public bool IsHigherThan(BindingRedirect other)
        {
            // A missing redirect on the other side always counts as lower.
            if (other == null)
                return true;
            return new AssemblyVersion(NewVersion).IsHigherThan(new AssemblyVersion(other.NewVersion));
        }

        public override string ToString()
        {
            return OldVersion + "-->" + NewVersion;
        }
    }

    public class AppSettings
    {
        /// <summary>
        /// Each Add becomes one entry, and its Key and Value are always written, even when null.
        /// </summary>
        [JsonProperty("add")]
        public List<Add> All { get; set; }

        public class Add
        {
            [JsonProperty("@key")]
            public string Key { get; set; }
            [JsonProperty("@value")]
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// The attributes are omitted while null. WarningLevel is an int, so a level of 0 is omitted
    /// too.
    /// </summary>
    public class Compiler
    {
        [JsonProperty("@language", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Language { get; set; }
        [JsonProperty("@extension", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Extension { get; set; }

        [JsonProperty("@type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Type { get; set; }
        [JsonProperty("@warningLevel", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int WarningLevel { get; set; }
        [JsonProperty("@compilerOptions", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CompilerOptions { get; set; }
    }

    public class Pages
    {
        /// <summary>
        /// The string is omitted while null, but the two bools carry no Ignore and are always
        /// written, false included.
        /// </summary>
        [JsonProperty("@controlRenderingCompatibilityVersion", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ControlRenderingCompatibilityVersion { get; set; }
        [JsonProperty("@validateRequest")]
        public bool ValidateRequest { get; set; }
        [JsonProperty("@enableSessionState")]
        public bool EnableSessionState { get; set; }
        [JsonProperty("namespaces")]
        public Namespaces Namespaces { get; set; }
    }

    public class Compilation
    {
        /// <summary>
        /// These four flags are always written. The strings and nested sections are dropped while
        /// null.
        /// </summary>
        [JsonProperty("@debug")]
        public bool Debug { get; set; }
        [JsonProperty("@strict")]
        public bool Strict { get; set; }
        [JsonProperty("@explicit")]
        public bool Explicit { get; set; }
        [JsonProperty("@optimizeCompilations")]
        public bool OptimizeCompilations { get; set; }

        [JsonProperty("@targetFramework", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TargetFramework { get; set; }

        [JsonProperty("@tempDirectory", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TempDirectory { get; set; }

        [JsonProperty("assemblies", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Assemblies Assemblies { get; set; }

        [JsonProperty("codeSubDirectories", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public CodeSubDirectories CodeSubDirectories { get; set; }
    }


    /// <summary>
    /// The nested Add types in this and the next sections are separate classes, so each must be
    /// named through its parent, such as Namespaces.Add.
    /// </summary>
    public class Namespaces
    {
        [JsonProperty("add")]
        public List<Add> Adds { get; set; }

        public class Add
        {
            [JsonProperty("@namespace")]
            public string Namespace { get; set; }
        }
    }

    public class Assemblies
    {
        /// <summary>
        /// The add and remove lists are each omitted while null, so either may appear alone.
        /// </summary>
        [JsonProperty("add", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<Add> Adds { get; set; }

        [JsonProperty("remove", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<Remove> Removes { get; set; }

        public class Add
        {
            [JsonProperty("@assembly")]
            public string Assembly { get; set; }
        }

        public class Remove
        {
            [JsonProperty("@assembly")]
            public string Assembly { get; set; }
        }
    }

    public class CodeSubDirectories
    {
        [JsonProperty("add")]
        public List<Add> Adds { get; set; }

        public class Add
        {
            [JsonProperty("@directoryName")]
            public string DirectoryName { get; set; }
        }
    }

    public class HttpRuntime
    {
        /// <summary>
        /// An int with Ignore: a length of 0 is not written, so 0 cannot be set explicitly.
        /// </summary>
        [JsonProperty("@maxRequestLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int MaxRequestLength { get; set; }

        [JsonProperty("@requestValidationMode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RequestValidationMode { get; set; }

        [JsonProperty("@targetFramework", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TargetFramework { get; set; }

        [JsonProperty("@requestPathInvalidCharacters", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RequestPathInvalidCharacters { get; set; }

        /// <summary>
        /// Nullable, so only null is omitted and 0 would still be written.
        /// </summary>
        [JsonProperty("@maxUrlLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MaxUrlLength { get; set; }
    }

    public class CustomErrors
    {
        /// <summary>
        /// Always written. The remaining attributes and the error list are omitted while null.
        /// </summary>
        [JsonProperty("@allowNestedErrors")]
        public bool AllowNestedErrors { get; set; }
        [JsonProperty("@defaultRedirect", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DefaultRedirect { get; set; }
        [JsonProperty("@redirectMode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RedirectMode { get; set; }
        [JsonProperty("@mode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Mode { get; set; }
        [JsonProperty("error", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<Error> Errors { get; set; }

        public class Error
        {
            /// <summary>
            /// Nullable without Ignore, so a missing code is written as null instead of being
            /// dropped.
            /// </summary>
            [JsonProperty("@statusCode")]
            public int? StatusCode { get; set; }
            [JsonProperty("@redirect", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Redirect { get; set; }

        }

    }

    public class SessionState
    {
        [JsonProperty("@mode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Mode { get; set; }
    }

    public class Profile
    {
        [JsonProperty("@enabled")]
        public bool Enabled { get; set; }
    }

    public class Trace
    {
        [JsonProperty("@enabled")]
        public bool Enabled { get; set; }
    }

    public class DefaultDocument
    {
        /// <summary>
        /// Holds the default document list. Clear and the add list are written even when null.
        /// </summary>
        [JsonProperty("files")]
        public Files Files { get; set; }
    }

    public class Files
    {
        [JsonProperty("clear")]
        public Clear Clear { get; set; }
        [JsonProperty("add")]
        public List<Add> Adds { get; set; }

        public class Add
        {
            [JsonProperty("@value")]
            public string Value { get; set; }
        }
    }

    public class Rewrite
    {
        [JsonProperty("rewriteMaps", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RewriteMaps RewriteMaps { get; set; }
        [JsonProperty("rules", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Rules Rules { get; set; }
    }

    public class RewriteMaps
    {
        [JsonProperty("@configSource")]
        public string ConfigSource { get; set; }
    }

    public class Rules
    {
        /// <summary>
        /// The rules are kept in list order.
        /// </summary>
        [JsonProperty("rule")]
        public List<Rule> All { get; set; }

        public bool Contains(Rule rule)
        {
            return false;
        }
    }

    /// <summary>
    /// A rewrite rule consisting of its name, a stop flag, a URL match, optional conditions and the
    /// action to take.
    /// </summary>
    public class Rule
    {
        [JsonProperty("@name")]
        public string Name { get; set; }

        [JsonProperty("@stopProcessing")]
        public bool StopProcessing { get; set; }

        [JsonProperty("match", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Match Match { get; set; }

        [JsonProperty("conditions", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Conditions Conditions { get; set; }

        [JsonProperty("action", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Action Action { get; set; }

        /// <summary>
        /// Name and StopProcessing must always match. Match, Conditions and Action are compared
        /// only when both rules have them, so a rule with no Action equals a rule of the same name
        /// that has one.
        /// </summary>
        public bool Equals(Rule other)
        {
            if (Name != other.Name)
                return false;
            if (StopProcessing != other.StopProcessing)
                return false;
            // Match.Equals compares only Url, ordinally and case-sensitively.
            if (Match != null && other.Match != null && !Match.Equals(other.Match))
                return false;
            // Conditions.Equals needs both Adds lists to be non-null.
            if (Conditions != null && other.Conditions != null && !Conditions.Equals(other.Conditions))
                return false;
            if (Action != null && other.Action != null && !Action.Equals(other.Action))
                return false;
            return true;
        }

        public override string ToString()
        {
            // The parts follow one another with no separator, for example
            // "ruleStopProcessing=TrueMatch=^a$Conditions=Count=1Action=...".
            return new System.Text.StringBuilder(Name)
                .Append($"StopProcessing={StopProcessing}")
                .Append($"Match={Match?.ToString()}")
                .Append($"Conditions={Conditions?.ToString()}")
                .Append($"Action={Action?.ToString()}")
                .ToString();
        }
    }

    public class Match
    {
        [JsonProperty("@url")]
        public string Url { get; set; }

        public bool Equals(Match other)
        {
            // Two matches are equal when their Url strings are identical, with null equal to null.
            return Url == other.Url;
        }

        public override string ToString()
        {
            return Url;
        }
    }

    /// <summary>
    /// Holds the conditions of a rule. ToString and Equals both dereference Adds, so Adds must not
    /// be null.
    /// </summary>
    public class Conditions
    {
        [JsonProperty("add")]
        public List<Add> Adds { get; set; }

        public override string ToString()
        {
            return $"Count={Adds.Count}";
        }

        /// <summary>
        /// The counts must match, and then each condition here must appear somewhere in other.
        /// Order is ignored.
        /// </summary>
        public bool Equals(Conditions other)
        {
            if (Adds.Count != other.Adds.Count)
                return false;

            // Duplicates are not paired off: [a, a] against [a, b] counts as equal, because both
            // a's are found in other.
            return !Adds.Any(@add => !other.Adds.Any(a => a.Equals(@add)));
        }

        public class Add
        {
            [JsonProperty("@input", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Input { get; set; }
            [JsonProperty("@pattern", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string Pattern { get; set; }

            [JsonProperty("@matchType", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string MatchType { get; set; }

            [JsonProperty("@negate")]
            public bool Negate { get; set; }

            /// <summary>
            /// Compares all four fields. Negate is always written, while the three strings are
            /// omitted while null.
            /// </summary>
            public bool Equals(Add other)
            {
                return Input == other.Input && Pattern == other.Pattern && MatchType == other.MatchType && Negate == other.Negate;
            }
        }
    }

    /// <summary>
    /// Describes what a rule does when it matches. Type, Url and RedirectType are omitted while
    /// null.
    /// </summary>
    public class Action
    {
        [JsonProperty("@type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("@url", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Url { get; set; }

        /// <summary>
        /// No Ignore, so false is written explicitly.
        /// </summary>
        [JsonProperty("@appendQueryString")]
        public bool AppendQueryString { get; set; }

        [JsonProperty("@redirectType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RedirectType { get; set; }

        public bool Equals(Action other)
        {
            // Every field must match, and the strings are compared ordinally.
            return Type == other.Type && Url == other.Url && AppendQueryString == other.AppendQueryString && RedirectType == other.RedirectType;
        }

        public override string ToString()
        {
            return $"Type={Type},Url={Url},AppendQueryString={AppendQueryString},RedirectType={RedirectType}";
        }
    }

    /// <summary>
    /// Has no members, so an instance serializes as an empty object with no attributes.
    /// </summary>
    public class Clear
    {
    }

    public class Security
    {
        [JsonProperty("requestFiltering")]
        public RequestFiltering RequestFiltering { get; set; }
    }

    public class RequestFiltering
    {
        [JsonProperty("requestLimits")]
        public RequestLimits RequestLimits { get; set; }
    }

    public class RequestLimits
    {
        /// <summary>
        /// A long with Ignore, so a limit of 0 is left out.
        /// </summary>
        [JsonProperty("@maxAllowedContentLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long MaxAllowedContentLength { get; set; }
    }

    public class Caching
    {
        [JsonProperty("@enabled")]
        public bool Enabled { get; set; }
        [JsonProperty("@enableKernelCache")]
        public bool EnableKernelCache { get; set; }
    }

    public class HttpProtocol
    {
        [JsonProperty("@allowKeepAlive")]
        public bool AllowKeepAlive { get; set; }
    }

    public class StaticContent
    {
        [JsonProperty("clientCache")]
        public ClientCache ClientCache { get; set; }
        [JsonProperty("mimeMap", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MimeMap[] MimeMaps { get; set; }
    }

    public class ClientCache
    {
        [JsonProperty("@cacheControlMode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CacheControlMode { get; set; }
    }

    public class MimeMap
    {
        [JsonProperty("@fileExtension", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FileExtension { get; set; }
        [JsonProperty("@mimeType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MimeType { get; set; }
    }

    public class UrlCompression
    {
        [JsonProperty("@doStaticCompression")]
        public bool DoStaticCompression { get; set; }
        [JsonProperty("@doDynamicCompression")]
        public bool DoDynamicCompression { get; set; }
    }

    public class HttpErrors
    {
        /// <summary>
        /// Defaults to "Detailed" and has no Ignore, so this value is written unless it is
        /// replaced.
        /// </summary>
        [JsonProperty("@errorMode")]
        public string ErrorMode { get; set; } = "Detailed";
    }

    public class WebSocket
    {
        /// <summary>
        /// Populate sets a missing value to its default, false, during deserialization, and the
        /// value is still written on serialization.
        /// </summary>
        [JsonProperty("@enabled", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool Enabled { get; set; }
    }

    public class SystemServiceModel
    {
        [JsonProperty("serviceHostingEnvironment")]
        public ServiceHostingEnvironment ServiceHostingEnvironment { get; set; }
    }

    public class ServiceHostingEnvironment
    {
        /// <summary>
        /// Nullable so an explicit false survives. Only null is omitted.
        /// </summary>
        [JsonProperty("@aspNetCompatibilityEnabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? AspNetCompatibilityEnabled { get; set; }
    }
}
