/*
 * Holds the configured reports stored under reporting-reports, creates singleton report types
 * named by their label, and returns the first stored report of a given type.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.Reporting;

public class Reports : OfItemsAbstracts<Report, Report.Model>
{
    API API { get; }
    public Reports(API api) : base(api.WEBSITE, "reporting-reports") { API = api; }
    public override void AutoCreateSingleton(Type type)
    {
        var model = new Report.Model(type) { Name = type.ToLabel() };
        Create(model);
    }
    public bool TryGet<T>(out T report)
        where T : Report
    {
        var all = GetAll<T>();
        if(all.Length == 0) { report = default; return false; }
        report = all[0];
        return true;
    }
}
