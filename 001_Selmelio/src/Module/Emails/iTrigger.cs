/*
 * Contract for a trigger that exposes a name and a full name.
 */
using Selmelio.Core.APIs;
using Selmelio.Database;
using System;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Emails;

public interface iTrigger
{
    String FullName { get; }
    String Name     { get; }
}
