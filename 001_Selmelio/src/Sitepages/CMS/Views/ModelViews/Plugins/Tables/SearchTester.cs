/*
 * Declares a six-way text comparison mode and a three-state boolean option whose zero default,
 * NotSet, is distinct from both Enabled and Disabled.
 */
using System.Collections.Concurrent;
using Selmelio.Core;
using Selmelio.Database;
using Newtonsoft.Json.Linq;
using Module = Selmelio.Module;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

public enum TextMatchTypes
{
    Contains,
    StartsWith,
    EndsWith,
    DoesNotContain,
    Equals,
    NotEqual
}

public enum BooleanFilterOptions
{
    NotSet,
    Enabled,
    Disabled
}
