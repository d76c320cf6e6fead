/*
 * Keeps the scaffolding items and supplies a fallback for unknown ids. Get returns Default for ids
 * below 1 and for ids not in All, and GetOrCreate finds an item by template path or creates one
 * with that path.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    public class Scaffoldings : Items<Scaffolding>
    {
        private object GetOrCreateLocker = new object();

        public Scaffoldings (API api) : base(api, Scaffolding.Spid)
		{
			// Default is the item whose template path equals this literal text; it is created
			// during construction if no such item exists.
			Default = GetOrCreate("Disabled when Config.TemplateModule was removed. See Scaffoldings.cs");
		}

		public Scaffolding Default {get;set;}

		public override Scaffolding CreateInstance(DatastoreItem datastoreItem)
		{
			return new Scaffolding(API, datastoreItem);
		}
        
        public override Scaffolding Get(int id)
        {
            if (id < 1)
            {
                return Default;
            }

            if (All.TryGetValue(id, out var item))
            {
                return item;
            }
            
            return Default;
        }

        /// <summary>
        /// Double-checked: a lookup without the lock first, then a second lookup under the lock, so
        /// a caller that waited can find an item another caller just created instead of creating a
        /// second one.
        /// </summary>
        public Scaffolding GetOrCreate(string templatePath)
        {
            //Once around is ok. 
            var item = All.Values.FirstOrDefault(s => s.TemplatePath.IsSameAs(templatePath));
            if (item != null)
            {
                return item;
            }

            lock (GetOrCreateLocker)
            {
                //Try again, we may have filled it while we waited.. 
                 item = All.Values.FirstOrDefault(s => s.TemplatePath.IsSameAs(templatePath));
                if (item != null)
                {
                    return item;
                }
                
                Logger.Important("Created Scaffolding: " + templatePath);
                
                return Create(new Dictionary<string,string>() { {"templatepath",templatePath} });
            }
        }
    }
}
