/*
 * Makes page slugs unique. DeDupe first gives each parentless page the page that owns its parent
 * slug, creating that page if it is missing. It then groups all pages by slug and, in each group
 * with more than one page, renames every page except the lowest-Id one by giving it a numeric
 * suffix that is not yet taken. Progress goes to the logger as a percentage plus a message.
 * Numbers, the strings "1" to "99", is how a trailing suffix is recognised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Core;

namespace Selmelio.Module.Pages3
{
    public class PagesDeDuper
    {
        /// <summary>
        /// Built once for the type. Only 1 to 99 count as suffixes, so a trailing "-100" is treated
        /// as part of the name.
        /// </summary>
        private static readonly string[] Numbers = NumbersGetter();

        private API API { get; }

        public PagesDeDuper(API api)
        {
            API = api;
        }

        /// <summary>
        /// The orphan fix has to run first: PageGroup renames a page relative to its Parent's slug
        /// and skips pages whose Parent is null.
        /// </summary>
        public void DeDupe(Action<double,string> logger)
        {
            logger.Invoke(1, "Remapping orphaned slugs...");
            FixOrphanedSlugs(logger);

            logger.Invoke(20,"Organizing pages into groups...");
            if (!GetGroups(out var groups))
            {
                return;
            }

            logger.Invoke(20,$"Found {groups.Length} with duplicates...");
            groups.ForEach(pct =>
            {
                logger.Invoke(pct,"DeDuping Pages...");
            },group =>
            {
                group.DeDupe();
            },25);

            logger.Invoke(100, "DeDuping Finished.");
        }

        /// <summary>
        /// Groups by the exact Slug string and keeps only groups with at least two pages; each
        /// group's pages are sorted by Id inside PageGroup.
        /// </summary>
        private bool GetGroups(out PageGroup[] groups)
        {
            groups = API.Pages.All.Values.GroupBy(p => p.Slug).Select(g => new PageGroup(g)).Where(g => g.Count > 1)
                .ToArray();
            return true;
        }

        private void FixOrphanedSlugs(Action<double,string> logger)
        {
            API.Pages.All.Values.Where(p => p.Parent == default).Process(pct =>
            {
                logger.Invoke(pct, "Remapping Orphaned Slugs...");
            }, page =>
            {
                FixOrphanedSlug(page);
            });
        }

        /// <summary>
        /// Finds the parent slug by dropping the last path segment. "/a/b/c/" splits into [a, b,
        /// c], so max is 3 and slug is "/a/b/". "/a/" gives one part, so slug stays "/". The found
        /// or created page's Id is stored as "rootid".
        /// </summary>
        private void FixOrphanedSlug(Page page)
        {
            if (page.Parent != default)
            {
                return;
            }

            var parts = page.Slug.StripStarting("/").StripTrailing("/").Split('/');
            var max = parts.Length;

            var slug = "/";

            if (max > 1)
            {
                slug = "/" + parts.Take(max - 1).Join("/") + "/";
            }

            // For the root "/", the split gives a single empty part, so the slug is "/" and equal
            // to the page's own. This return keeps the root from being made its own parent.
            if (slug == page.Slug)
            {
                return;
            }

            if (!API.Pages.LookUp.TryGetValue(slug, out var parent))
            {
                parent = API.Pages.GetOrCreate(slug);
                Console.WriteLine("Created parent page " + slug);
            }

            page.DatastoreItem.Update("rootid", parent.Id);
        }
        
        /// <summary>
        /// Resets the clean URL to the slug of the page name for any page whose clean URL contains
        /// "-" followed by 1 to 99, then regenerates slugs and drops cached lookups. Contains
        /// matches anywhere, so "top-10-tips" matches through "-1" as well as "-10".
        /// </summary>
        private void CleanDeDupedSlugs(Action<double,string> logger)
        {
            API.Pages.All.Values.Process(pct =>
            {
                logger.Invoke(pct, "Cleaning DeDuped Slugs...");
            }, page =>
            {
                if (!Numbers.Any(n => page.Path.CleanUrl.Contains("-" + n)))
                {
                    return;
                }

                CleanDeDupedSlug(page);
            });
            logger.Invoke(10, "Regenerating Slugs...");
            API.Pages.RegenerateSlugs();

            API.Pages.InvalidateLookUps();
        }
        private void CleanDeDupedSlug(Page page)
        {
            // A locked clean URL is left as it is, even if it carries a suffix.
            if (page.Path.IsCleanUrlLocked)
            {
                return;
            }

            page.Path.CleanUrl = page.Name.ToSlug();
        }
        private static string[] NumbersGetter()
        {
            var rts = new List<string>();
            for (var i = 1; i < 100; i++)
            {
                rts.Add(i.ToString());
            }

            return rts.ToArray();
        }


        private class PageGroup
        {
            /// <summary>
            /// Sorting by Id ascending means the oldest page (lowest Id) is first and keeps its
            /// slug, because DeDupe skips it.
            /// </summary>
            public PageGroup(IGrouping<string,Page> group )
            {
                Pages = group.OrderBy(p => p.Id).ToArray();
                Count = Pages.Length;
            }

            public Page[] Pages { get; }
            public int Count { get; }

            public void DeDupe()
            {
                if (Count < 2)
                {
                    return;
                }


                foreach (var page in Pages.Skip(1))
                {
                    DeDupe(page);
                }
            }

            /// <summary>
            /// Fills an empty name with the Id and an empty clean URL from the name, then strips
            /// any trailing numeric suffix and tries "-2", "-3" and so on until the parent slug
            /// plus the new clean URL plus "/" is not in LookUp. With parent "/blog/" and clean URL
            /// "post-2", where "/blog/post-2/" and "/blog/post-3/" are taken, the base is "post"
            /// and the result is "post-4".
            /// </summary>
            private void DeDupe(Page page)
            {
                var parent = page.Parent;

                if (parent == default)
                {
                    Console.WriteLine($"{page.Id}'s ({page.Slug}) parent is null...");
                    return;
                }

                if (page.Name.IsEmpty())
                {
                    page.Name = page.Id.ToString();
                }

                if (page.Path.CleanUrl.IsEmpty())
                {
                    Console.WriteLine($"{page.Id}'s ({page.Slug}) cleanurl set to '{page.Name.ToSlug()}' ...");
                    page.Path.CleanUrl = page.Name.ToSlug();
                }
                
                var x = 2;
                var idx = GetTrailingIndex(page.Path.CleanUrl).ToString();
                var clean = page.Path.CleanUrl.StripTrailing(idx);
                var newClean = clean;

                const string sm = "/";
                var newSlug = parent.Slug + clean + sm;
                var isDupe = true;

                while (isDupe)
                {
                    newClean = clean + "-" + x.ToString();
                    newSlug = parent.Slug + newClean + sm;

                    isDupe = page.API.Pages.LookUp.TryGetValue(newSlug, out _);
                    x++;
                }
                page.Path.CleanUrl = newClean;
                page.Path.Slug = newSlug;
                // Adds the new slug to the lookups, so the next page in the same group sees it as
                // taken and picks a higher number.
                page.API.Pages.Lookups.OnUpdate(page);
            }

            /// <summary>
            /// Collects the final run of numeric parts, clearing it whenever a non-numeric part
            /// appears. "post-2" gives "-2", "post-2-3" gives "-2-3", and "2-post" or "post" gives
            /// "".
            /// </summary>
            private string GetTrailingIndex(string cleanUrl)
            {
                var parts = cleanUrl.Split('-');
                var rt = new StringBuilder();
                foreach (var part in parts)
                {
                    if (Numbers.Any(n=> n == part))
                    {
                        rt.Append("-").Append(part);
                        continue;
                    }
                    rt.Clear();
                }

                return rt.ToString();
            }
        }
    }
}
