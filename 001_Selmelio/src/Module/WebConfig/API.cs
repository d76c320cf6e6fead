/*
 * Loads, repairs and rewrites the site's web.config. The file is read from disk, converted from
 * XML to JSON and deserialized into a WebConfigFile model. If the file is missing, a default model
 * is deserialized from a bundled JSON resource and written out. `Checker` decides whether the
 * model changed; when it did, `Write` backs up the current file and saves the model. Per-domain
 * settings come from a datastore item. The `WebConfigAPI` extension keeps one shared instance,
 * which `ToWebConfigFile` also uses for error reporting.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.WebConfig;

public class API
{
    public const string Module = "WebConfig";
    public const string WebConfigPath = "/web.config";

    public iWebsite WEBSITE { get; }

    public API(iWebsite website)
    {
        WEBSITE = website;
        // The file model, the default model and the settings are each built on first access and
        // then reused. This means `Write` saves the same model object that `Check` inspected and
        // changed.
        _File = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(FileGetter);
        _Default = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(DefaultGetter);
        _Settings = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(SettingsGetter);
    }

    private Lazy<WebConfigFile> _File { get; }
    public WebConfigFile File => _File.Value;
    /// <summary>
    /// An empty or missing web.config is replaced on disk by the default model, so the first read
    /// also creates the file.
    /// </summary>
    public WebConfigFile FileGetter()
    {
        var xml = WEBSITE.FILESYSTEM.readfile(API.WebConfigPath);
        if (xml.IsNotEmpty())
        {
            return xml.ToWebConfigFile();
        }
        var model = DefaultGetter();
        model.WriteTo(WEBSITE.FILESYSTEM.EnsureLocalPath(WebConfigPath));
        return model;
    }

    private Lazy<WebConfigFile> _Default { get; }
    public WebConfigFile Default => _Default.Value;
    /// <summary>
    /// Returns null when the resource JSON fails to deserialize; the exception is logged and
    /// recorded on the website rather than thrown.
    /// </summary>
    public WebConfigFile DefaultGetter()
    {
        var json = WEBSITE.RESOURCES.Text("/functions/modules/webconfig/model/webconfig.json");
        try
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<WebConfigFile>(json);
        }
        catch (Exception ex)
        {
            WEBSITE.Exceptions.Add(ex);
            ConsoleLogger.Important(this.WEBSITE, this.GetType(), $"Error getting default json=" + json + ", ex=" + ex.ToString());
            return null;
        }
    }

    private Lazy<Settings> _Settings { get; }
    public Settings Settings => _Settings.Value;
    /// <summary>
    /// Looks up the datastore item whose name equals the current domain, so each domain gets its
    /// own settings record. If none exists it creates one, and it returns null if that creation
    /// fails.
    /// </summary>
    private Settings SettingsGetter()
    {
        var ds = WEBSITE.Datastores.GetOrCreate(Settings.Spid);
        var item = ds.Items.All().FirstOrDefault(di => di.Name == WEBSITE.ENVIRONMENT.Domain);
        if (item == null)
        {
            var values = new Dictionary<string, string>()
            {
                { "name", WEBSITE.ENVIRONMENT.Domain }
            };
            if (!ds.Items.Create(values, false, out item, out var errorMessage))
            {
                ConsoleLogger.Important(this.WEBSITE, this.GetType(), $"Error creating Settings datastore item because " + errorMessage);
                return null;
            }
        }
        return new Settings(this, item);
    }

    /// <summary>
    /// Writes only when the checker reports a change, and the return value tells the caller whether
    /// a write happened.
    /// </summary>
    public bool CheckAndWrite()
    {
        if (Check(File, WEBSITE.ENVIRONMENT, "/bin"))
        {
            Write();
            return true;
        }
        return false;
    }

    public bool Check(WebConfigFile file, EnvironmentConfiguration config, string binFolderPath)
    {
        var checker = new Checker(this, file, config, WEBSITE.FILESYSTEM.castLocalFile(binFolderPath));
        return checker.Check();
    }

    private bool CheckGlobalAsax()
    {
        return CheckGlobalAsax(new DirectoryInfo(WEBSITE.CONTEXT.ROOT));
    }

    /// <summary>
    /// The file is written both when it is missing and when it lacks the Application directive
    /// line. Writing replaces the whole file with that one line.
    /// </summary>
    private bool CheckGlobalAsax(DirectoryInfo dir)
    {
        var f = Path.Combine(dir.FullName, "global.asax");
        if (!System.IO.File.Exists(f))
        {
            WriteGlobalAsax(f);
            return true;
        }
        var t = WEBSITE.FILESYSTEM.readfile(f);
        if (!t.Contains(API.GlobalAsaxLine))
        {
            WriteGlobalAsax(f);
            return true;
        }
        return true;
    }

    private void WriteGlobalAsax(string path)
    {
        WEBSITE.FILESYSTEM.writeFileURL(path, API.GlobalAsaxLine);
    }

    private const string GlobalAsaxLine = "<%@ Application Inherits=\"Selmelio.Mvc.Application\" Language=\"C#\" %>";

    /// <summary>
    /// The global.asax check runs before the web.config check, and its result does not affect the
    /// return value.
    /// </summary>
    public bool EnsureCompatibility()
    {
        CheckGlobalAsax();
        var checker = new Checker(this);
        if (checker.Check())
        {
            Write();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The existing web.config is copied to a timestamped file under /files/backups before being
    /// overwritten, so each write leaves the previous version behind.
    /// </summary>
    public void Write()
    {
        WEBSITE.FILESYSTEM.copyFile(API.WebConfigPath, "/files/backups/web.config." + DateTime.Now.ToTimeStamp());
        File.WriteTo(WEBSITE.FILESYSTEM.EnsureLocalPath(API.WebConfigPath));
    }
}

public static class APIExtensions
{
    /// <summary>
    /// Double-checked locking builds one static instance. After that, the website argument is
    /// ignored and every caller gets the instance built for the first website.
    /// </summary>
    public static API WebConfigAPI(this iWebsite website)
    {
        if (API != null)
        {
            return API;
        }
        lock (APIInitializationLocker)
        {
            if (API != null)
            {
                return API;
            }
            return API = new API(website);
        }
    }

    private static object APIInitializationLocker = new object();
    private static API API;

    /// <summary>
    /// Converts web.config XML to the model through Json.NET's XML-to-JSON conversion. Returns null
    /// on malformed XML or on a shape that does not deserialize.
    /// </summary>
    public static WebConfigFile ToWebConfigFile(this string xmlData)
    {
        System.Xml.XmlDocument myXmlDocument = new System.Xml.XmlDocument();
        
        // Declares Json.NET's json namespace on the root element so the json:Array attributes
        // added below are recognized.
        xmlData = xmlData.DoReplace( "<configuration>", "<configuration xmlns:json=\"http://james.newtonking.com/projects/json\">");
        // Json.NET turns a lone child element into an object rather than an array, which would
        // break the List properties. Marking each element listed in ArrayKeys with
        // json:Array="true" forces an array. The first replace turns "<add>" into "<add >" so the
        // second replace matches both bare and attributed tags. For example, "<add>" becomes "<add
        // json:Array=\"true\" >", and "<add key=" becomes "<add json:Array=\"true\" key=". A tag
        // such as "<compilers>" is left alone because the key must be followed by a space.
        foreach (var key in WebConfigFile.ArrayKeys)
        {
            xmlData = xmlData.DoReplace("<" + key + ">", "<" + key + " >")
                .DoReplace("<" + key + " ", "<" + key + " json:Array=\"true\" ");
        }

        try
        {
            myXmlDocument.LoadXml(xmlData);
            string jsonText = Newtonsoft.Json.JsonConvert.SerializeXmlNode(myXmlDocument, Newtonsoft.Json.Formatting.Indented);

            var file = Newtonsoft.Json.JsonConvert.DeserializeObject<WebConfigFile>(jsonText);
            return file;
        }
        catch (Exception ex)
        {
            APIExtensions.API?.WEBSITE.Exceptions.Add(ex);
            Console.WriteLine("Error converting xml to WebConfigFile. ex=" + ex.ToString());
            return null;
        }

    }
}

/// <summary>
/// Settings record stored as a datastore item, linked back to the API that loaded it.
/// </summary>
public class Settings : OfItem
{
    public const string Spid = "webconfig-settings";

    public API API { get; }

    public Settings(API api, DatastoreItem item) : base(item)
    {
        API = api;
    }
}
