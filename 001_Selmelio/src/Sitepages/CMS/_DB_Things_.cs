/*
 * Core contracts of a website host and its parts. iWebsite gathers the context, database, file
 * system, datastores, service, hooks, resources, settings, cron jobs and plugins, and many of the
 * other contracts expose a WEBSITE property that points back to it. iOfItems describes an id-keyed
 * item collection with lookup, create, delete and change subscription. Its two-parameter form adds
 * create and update from a model. The remaining contracts cover resources, posted files, request
 * handling, services, type definitions and page sections.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Database.Collections;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.AspNetCore.StaticFiles;

namespace Selmelio.Sitepages.CMS;

public interface iOfItems<T> where T : Selmelio.Database.Collections.OfItem
{
    iWebsite WEBSITE { get; }
    Datastore Datastore { get; }

    T Get(int id);
    /// <summary>
    /// A try-pattern overload beside the plain Get. It returns a bool and hands the item out, the
    /// usual .NET shape for a lookup that can miss.
    /// </summary>
    bool Get(int id, out T item);

    ConcurrentDictionary<int, T> All { get; }

    T Create(Dictionary<string, string> record, bool allowIdInsert);
    bool Delete(T item, out string errorMessage);
    /// <summary>
    /// The array overload of Delete reports a single bool and one error message for the whole
    /// batch.
    /// </summary>
    bool Delete(T[] items, out string errorMessage);
    bool Exists(int id);
    string GenerateNewToken(string field);
    T CreateInstance(DatastoreItem datastoreItem);
    void Subscribe(OfItemOnCrud<T> callback);
}

/// <summary>
/// TModel must be an OfItemModel of the same T, which ties each model type to exactly one item type
/// for Create and Update.
/// </summary>
public interface iOfItems<T, TModel> : iOfItems<T> 
    where T : OfItem where TModel : OfItemModel<T>
{
    T Create(TModel model);
    void Update(T item, TModel model);
}
/// <summary>
/// This non-generic iPlugin, with an integer Id, a Name and its own hooks and resource controllers,
/// is a separate type from the generic iPlugin&lt;TRequest&gt; in the Plugins namespace.
/// </summary>
public interface iPlugin
{
    iHooksController HooksController { get; }
    iResourceController ResourceController { get; }

    int Id { get; }
    string Name { get; }
}

public interface iPostedFile
{
    long ContentLength { get; }
    string FileName { get; }

    bool SaveAs(string path, out string errorMessage);
}

public interface iRequestCallbacks
{
    void Attach(iWebsiteHooks hooks);
    void Attach(IEnumerable<iWebsiteHooks> hooks);
}
public interface iRequestContext
{
    iWebsite WEBSITE { get; }

    /// <summary>
    /// Receives the ASP.NET Core HttpContext directly and returns a Task, so each request is
    /// handled asynchronously.
    /// </summary>
    Task Handle(Microsoft.AspNetCore.Http.HttpContext httpContext);
}

public interface iResourceController
{
    iWebsite WEBSITE { get; }
    string Path { get; }

    StringBuilder String(string path);
    bool Contains(string path);
    string Text(string path);
    byte[] Binary(string path);
    bool Stream(string path, out System.IO.Stream stream, out string errorMessage);
    bool Exists(string path);
    string[] Find(string pathPattern);
    string[] List();

    Dictionary<string, Selmelio.Core.DICT> PageSections { get; }

    void Install();
    void InstallDatastores();
    void Configure();
    string[] Datastores();
    bool IsSendable(string path);

    Dictionary<string, string> ResourceMap { get; }
    Dictionary<string, string> InstallableDatastores();

    bool AddPageHeaders { get; }

    string[] SolriVanJavascripts();
    string[] SolriVanCssFiles();
    string[] WebConfigDefinitionPaths();
    void EnsureConfigured();
}

public interface iService
{
    iWebsite WEBSITE { get; }

    ConsoleLogger GetLogger(object sender);
    void ConsoleMessage(string message);
    /// <summary>
    /// Three Run overloads exist: one takes a CronJob, and two take an action string, one of which
    /// adds an isolateBinaries flag. All three return a bool and pass error text out.
    /// </summary>
    bool Run(CronJob cronJob, out string errorMessage);
    bool Run(string action, out string errorMessage);
    bool Run(string action, bool isolateBinaries, out string errorMessage);
    void Disconnect();
}

public interface iTypeDefinition<TAttribute, TInterface>
{
    iWebsite WEBSITE { get; }
    List<string> Names { get; }
    string Name { get; }
    Type Type { get; }
    bool IsValid { get; }
    List<TAttribute> Attributes { get; }

    TInterface CreateInstance(Selmelio.Core.DICT record);
}

/// <summary>
/// A registry of definitions keyed by name in a ConcurrentDictionary. Its CreateInstance takes a
/// name as well as the record.
/// </summary>
public interface iTypeDefinitions<T, TInterface>
{
    iWebsite WEBSITE { get; }
    ConcurrentDictionary<string, T> All { get; }

    T Get(string name);
    TInterface CreateInstance(string name, Selmelio.Core.DICT record);
}

public interface iWebsite : IDisposable
{
    Selmelio.Core.iContext CONTEXT { get; }
    Selmelio.Database.Database DATABASE { get; }
    WebsiteDatabases Databases { get; }
    Selmelio.Core.EnvironmentConfiguration ENVIRONMENT { get; }
    Selmelio.Core.iFileSystem FILESYSTEM { get; }
    Datastores Datastores { get; }
    iService SERVICE { get; }
    HooksControllers HOOKS { get; }

    Selmelio.Core.iLogger GetLogger(object sender);

    WebsiteResources RESOURCES { get; }
    WebsiteSettings Settings { get; }
    ActionQueue ActionQueue { get; }
    Exceptions Exceptions { get; }

    void Flush();
    void Shutdown();
    void OnReady(Action action);

    bool IsShuttingDown { get; }
    Config Config { get; }
    CronJobs CRONJOBS { get; }
    RequestContexts RequestContexts { get; }
    WebsiteProperties PROPERTIES { get; }
    WebsiteCronJobbers JOBBERS { get; }
    Plugins Plugins { get; }
}

public interface iWebsiteHooks
{
    iWebsite WEBSITE { get; }
}

/// <summary>
/// A page section renders from raw section data, a PageSection or a LibrarySection, each together
/// with the Page. ToDraftHtml covers only the PageSection case.
/// </summary>
public interface iWebsiteSection : iWebsiteHooks
{
    string ToHtml(Selmelio.Core.iDict sectionData, Selmelio.Module.Pages3.Page page);
    string ToHtml(Selmelio.Module.Pages3.PageSection section, Selmelio.Module.Pages3.Page page);
    string ToHtml(Selmelio.Module.Pages3.LibrarySection section, Selmelio.Module.Pages3.Page page);

    string Module { get; }
    string Section { get; }

    string ToDraftHtml(Selmelio.Module.Pages3.PageSection section, Selmelio.Module.Pages3.Page page);
    bool LinkedItem(Selmelio.Module.Pages3.PageSection section, out iOfItem result);
}
