/*
 * Models web.config as a tree of classes whose JSON property names match the XML element names.
 * This lets Json.NET convert between the model and XML in both directions: `ToXml` and `WriteTo`
 * serialize the model to JSON and then to an XmlDocument. `ArrayKeys` lists the element names the
 * XML reader must force into arrays. The two edit methods create any missing sections on the way
 * down before adding an entry, and they return whether the model changed, which tells the caller
 * whether to write.
 */
using Newtonsoft.Json;
using System.Xml;

namespace Selmelio.Module.WebConfig;

public class WebConfigFile
{
    /// <summary>
    /// Element names that may repeat and map to List properties. `ToWebConfigFile` marks every
    /// element with one of these names as an array so a single occurrence still deserializes as a
    /// list.
    /// </summary>
    public static readonly string[] ArrayKeys = new string[] {
            "compiler", "add", "error", "rule", "dependentAssembly", "remove", "mimeMap"
    };

    [JsonProperty("configuration")]
    public Configuration Configuration { get; set; }

    public string ToJson() => JsonConvert.SerializeObject(this);

    public string ToXml()
    {
        // The serialized JSON has the single "configuration" property at its root, which becomes
        // the XML root element that DeserializeXmlNode requires.
        XmlDocument myXmlDocument = JsonConvert.DeserializeXmlNode(this.ToJson());
        return myXmlDocument.OuterXml;
    }

    public void WriteTo(string localPath)
    {
        Console.WriteLine("Writing web.config to " + localPath);
        XmlDocument myXmlDocument = JsonConvert.DeserializeXmlNode(this.ToJson());
        // Overwrites any file at the path. Indented formatting makes the written web.config
        // readable; the null encoding leaves the encoding to the writer's default.
        using (XmlTextWriter writer = new XmlTextWriter(localPath, null))
        {
            writer.Formatting = System.Xml.Formatting.Indented;
            myXmlDocument.Save(writer);
        }
    }

    /// <summary>
    /// Expects Configuration to be non-null, since it is dereferenced without a check. Creating
    /// empty parent sections does not count as a change; only adding the rule does. Rules match by
    /// exact Name, so a second rule with an existing name is ignored and false is returned.
    /// </summary>
    public bool AddRuleIfDoesntExist(Rule rule)
    {
        var write = false;
        if (this.Configuration.SystemWebServer == null)
        {
            this.Configuration.SystemWebServer = new SystemWebServer();
        }
        if (this.Configuration.SystemWebServer.Rewrite == null)
        {
            this.Configuration.SystemWebServer.Rewrite = new Rewrite();
        }
        if (this.Configuration.SystemWebServer.Rewrite.Rules == null)
        {
            this.Configuration.SystemWebServer.Rewrite.Rules = new Rules();
        }
        if (this.Configuration.SystemWebServer.Rewrite.Rules.All == null)
        {
            this.Configuration.SystemWebServer.Rewrite.Rules.All = new List<Rule>();
        }

        if (!this.Configuration.SystemWebServer.Rewrite.Rules.All.Any(r => r.Name == rule.Name))
        {
            this.Configuration.SystemWebServer.Rewrite.Rules.All.Add(rule);
            write = true;
        }
        return write;
    }

    /// <summary>
    /// Unlike `AddRuleIfDoesntExist`, each created parent section counts as a change, so the result
    /// can be true even when the assembly entry already existed. Entries match by exact assembly
    /// string.
    /// </summary>
    public bool RemoveAssembly(string assemblyToRemove)
    {
        var write = false;
        if (this.Configuration == null)
        {
            this.Configuration = new Configuration();
        }
        if (this.Configuration.SystemWeb == null)
        {
            this.Configuration.SystemWeb = new SystemWeb();
            write = true;
        }
        if (this.Configuration.SystemWeb.Compilation == null)
        {
            this.Configuration.SystemWeb.Compilation = new Compilation();
            write = true;
        }
        if (this.Configuration.SystemWeb.Compilation.Assemblies == null)
        {
            this.Configuration.SystemWeb.Compilation.Assemblies = new Assemblies();
            write = true;
        }
        if (this.Configuration.SystemWeb.Compilation.Assemblies.Removes == null)
        {
            this.Configuration.SystemWeb.Compilation.Assemblies.Removes = new List<Assemblies.Remove>();
            write = true;
        }

        if (!this.Configuration.SystemWeb.Compilation.Assemblies.Removes.Any(r => r.Assembly == assemblyToRemove))
        {
            this.Configuration.SystemWeb.Compilation.Assemblies.Removes.Add(new Assemblies.Remove() { Assembly = assemblyToRemove });
            write = true;
        }
        return write;
    }
}
/// <summary>
/// Null sections are skipped on serialization through DefaultValueHandling.Ignore, so absent
/// sections are left out of the written XML instead of appearing as empty elements.
/// </summary>
public class Configuration
{
    [JsonProperty("system.codedom", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public SystemCodeDom SystemCodeDom { get; set; }

    [JsonProperty("system.web", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public SystemWeb SystemWeb { get; set; }

    [JsonProperty("system.webServer", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public SystemWebServer SystemWebServer { get; set; }

    [JsonProperty("runtime", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Runtime Runtime { get; set; }

    [JsonProperty("appSettings", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public AppSettings AppSettings { get; set; }

    [JsonProperty("system.serviceModel", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public SystemServiceModel SystemServiceModel { get; set; }
}
public class SystemCodeDom
{
    [JsonProperty("compilers", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Compilers Compilers { get; set; }
}

public class Compilers
{
    [JsonProperty("compiler", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public List<Compiler> Compiler { get; set; }
}
public class SystemWeb
{
    [JsonProperty("pages", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Pages Pages { get; set; }

    [JsonProperty("compilation", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Compilation Compilation { get; set; }

    [JsonProperty("httpRuntime", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public HttpRuntime HttpRuntime { get; set; }

    [JsonProperty("customErrors", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public CustomErrors CustomErrors { get; set; }

    [JsonProperty("sessionState", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public SessionState SessionState { get; set; }

    [JsonProperty("profile", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Profile Profile { get; set; }

    [JsonProperty("trace", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Trace Trace { get; set; }
}
