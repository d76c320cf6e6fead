/*
 * Finds plugin classes marked with ForType for a given target type, optionally only those that
 * implement an interface, and caches each answer in a static dictionary. Each match becomes a
 * ForTypePlugin that pairs the attribute with the plugin class; ListOrder is left at zero here.
 */
namespace Selmelio.Sitepages.CMS
{
    using Selmelio.Core;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    
    public static class ForTypeExtensions
    {
        private static Type Attribute { get; } = typeof(ForTypeAttribute);
        private static ConcurrentDictionary<string, ConcurrentBag<ForTypePlugin>> All { get; } = new ConcurrentDictionary<string, ConcurrentBag<ForTypePlugin>>();
        private static object Locker = new object();

        public static ConcurrentBag<ForTypePlugin> PluginTypes(this object item, iWebsite website)
        {
            return PluginsFinder(website, item.GetType(), null);
        }

        public static ConcurrentBag<ForTypePlugin> PluginTypes(this object item, iWebsite website, Type intface)
        {
            return PluginsFinder(website, item.GetType(), intface);
        }

        public static ConcurrentBag<ForTypePlugin> PluginTypes(this Type type, iWebsite website, Type intface)
        {
            return PluginsFinder(website, type, intface);
        }


        private static ConcurrentBag<ForTypePlugin> PluginsFinder(iWebsite website, Type forType, Type intface)
        {
            // The cache key is the target's full name, plus "|" and the interface's full name when
            // one is given, so the same target with and without an interface is cached separately.
            var key = forType.FullName;
            var nkey = key;
            if (intface != null)
            {
                nkey += "|" + intface.FullName;
            }
            // The cache is static and its key holds no website, so the bag built for the first
            // website asked is returned for every later one.
            if (All.TryGetValue(nkey, out var result))
            {
                return result;
            }
            lock (Locker)
            {
                // Checked again under the lock, so only one caller builds a missing entry; every
                // caller gets that same cached bag.
                if (All.TryGetValue(nkey, out result))
                {
                    return result;
                }
                result = new ConcurrentBag<ForTypePlugin>();
                var att = typeof(ForTypeAttribute);
                var query = website.Plugins.Types.Where(t => t.IsDefined(att, false));
                if(intface != null)
                {
                    query = query.Where(t => t.HasInterface(intface));
                }
                foreach (var type in query)
                {
                    // Matches on the full name of the exact target type, so an attribute naming a
                    // base class or interface of it does not match. A class with several matching
                    // attributes is added once per attribute.
                    var atts = type.GetCustomAttributes(att, false).Cast<ForTypeAttribute>().Where(a => a.For.FullName == key);
                    foreach (var item in atts)
                    {
                        result.Add(new ForTypePlugin(item, type));
                    }
                }
                All.TryAdd(nkey, result);
                return result;
            }
        }
    }

    /// <summary>
    /// AllowMultiple lets one plugin class declare several target types, and Inherited = false
    /// keeps subclasses of a plugin from matching.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class ForTypeAttribute : Attribute
    {
        public Type For { get; }

        public ForTypeAttribute(Type forType)
        {
            For = forType;
        }
    }

    public class ForTypePlugin
    {
        public ForTypeAttribute Attribute { get; }
        public Type Type { get; }

        public ForTypePlugin(ForTypeAttribute attribute, Type type)
        {
            Attribute = attribute;
            Type = type;
        }

        public int ListOrder { get; set; }
    }
}
