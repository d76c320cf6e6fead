/*
 * Empty method marker attribute, repeatable per method and not inherited.
 */
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
public class OnStartupAttribute : Attribute
{

}
