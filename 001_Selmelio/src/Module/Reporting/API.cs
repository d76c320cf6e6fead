/*
 * Exposes the reporting module's report catalogue, report requests and settings, each built on
 * first access through a lazy wrapper. Settings are read from the first item of the
 * reporting-settings datastore, which is created if absent.
 */
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.Reporting;

public class API
{
    public const string Module = "reporting";
    public iWebsite WEBSITE { get; }
    public API(iWebsite website)
    {
        WEBSITE = website;
        _Reports = ApplicationExtensions.GetLazy(() => new Reports(this));
        _Requests = ApplicationExtensions.GetLazy(() => new ReportsRequests(this));
        _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
    }
    Lazy<Reports> _Reports { get; }
    public Reports Reports => _Reports.Value;
    Lazy<ReportsRequests> _Requests { get; }
    public ReportsRequests Requests => _Requests.Value;
    Lazy<Settings> _Settings { get; }
    public Settings Settings => _Settings.Value;

    Settings SettingsGetter() { return new Settings(this, WEBSITE.Datastores.GetOrCreate("reporting-settings").Items.FirstOrCreate()); }
}
public static class APIExtensions
{
    static object APIInitializationLocker = new object();
    internal static API API;

    /// <summary>
    /// Double-checked locking builds one API and stores it in a static field; later calls return
    /// that instance whatever website they pass.
    /// </summary>
    public static API ReportingAPI(this iWebsite website)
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
}
