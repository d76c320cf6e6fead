/*
 * Holds the site's WebResourcePack singletons, with a lookup by runtime type full name. Create
 * builds a new pack from its type's Model. Ordered lists packs by ListOrder with each pack's
 * dependencies placed ahead of it and repeats removed, and Displayable keeps only the enabled
 * ones. The generic getters return one pack's paths, or an empty array if that pack is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.Pages3
{
    public class WebResourcePacks : OfItemsAbstractSingletons<WebResourcePack, WebResourcePack.Model>
    {
        internal WebResourcePacks(API api) : base(api.WEBSITE, WebResourcePack.Spid)
        {
            // Keyed by the runtime type's full name, the same string packs use as Type.FullName
            // when looking up dependencies.
            ByTypeFullName = Lookups.Create(i => i.GetType().FullName);
        }

        internal Selmelio.Sitepages.CMS.OfItems<WebResourcePack>.OfItemsLookup<string> ByTypeFullName { get; }


        public override WebResourcePack Create(Type type) => Create(new WebResourcePack.Model(type));

        /// <summary>
        /// A pack already listed is skipped, so it keeps its first, earliest position. With list
        /// order [A, B] where A and B both depend on C, GetWithDependencies gives [C, A] and [C,
        /// B], and the result is [C, A, B].
        /// </summary>
        public WebResourcePack[] Ordered()
        {
            var rts = new List<WebResourcePack>();
            foreach (var r in All.Values.OrderBy(i=>i.ListOrder).ToArray())
            {
                foreach (var rt in GetWithDependencies(r))
                {
                    if (rts.Contains(rt))
                    {
                        continue;
                    }
                    rts.Add(rt);
                }
            }

            return rts.ToArray();
        }

        /// <summary>
        /// Depth first: each dependency's own dependencies come before it, and the item comes last.
        /// It looks up ByType by full name, and any missing dependency is logged and left out.
        /// </summary>
        private WebResourcePack[] GetWithDependencies(WebResourcePack item)
        {
            var rts = new List<WebResourcePack>();
            foreach (var t in item.Dependencies())
            {
                if (ByType.TryGetValue(t.FullName, out var rt))
                {
                    rts.AddRange(GetWithDependencies(rt));
                    continue;
                }
                Logger.Important("[" + item.GetType().FullName + "] Dependency not found: " + t.FullName);
            }
            rts.Add(item);
            return rts.ToArray();
        }

        /// <summary>
        /// Filtering happens after ordering, so a disabled dependency is dropped even when an
        /// enabled pack that needs it stays.
        /// </summary>
        public WebResourcePack[] Displayable() => Ordered().Where(i => i.IsEnabled).ToArray();


        /// <summary>
        /// Returns only the pack's own scripts, without its dependencies, or an empty array when no
        /// pack of type T exists.
        /// </summary>
        public string[] JavascriptResourcePaths<T>() where T : WebResourcePack
        {
            if (Get<T>(out var item)) return item.Javascript();
            return new string[] { };
        }

        public string[] CssResourcePaths<T>() where T : WebResourcePack
        {
            if (Get<T>(out var item)) return item.Css();
            return new string[] { };
        }

        public string[] SassMixinsResourcePaths<T>() where T : WebResourcePack
        {
            if (Get<T>(out var item)) return item.SassMixins();
            return new string[] { };
        }
    }
}
