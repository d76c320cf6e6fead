/*
 * An admin view for one user group, selected by AppId, with an Assigned Users tab for adding and
 * removing members. The Instance and the tab each look up the group by AppId. A missing group
 * gives an error title in the instance and an empty tab. Unlike the role view, the table has no
 * email column.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;
using Selmelio.Core;
using Newtonsoft.Json;
using Selmelio.Module.SolriVan;

namespace Selmelio.Module.SolriVan.Views.UserGroupManagerView
{
    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) { }

        /// <summary>
        /// Not cached: every read asks the groups API again, so Configure looks the group up twice.
        /// </summary>
        private Group Group
        {
            get
            {
                return WEBSITE.ArgyleFoxAPI().Groups.Get(this.AppId);
            }
        }

        public override void Configure()
        {
            if (this.Group == null)
            {
                this.Title = "Error: Group not found. id=" + this.AppId;
                return;
            }

            this.Title = this.Group.Name + " Group Manager";
            this.Tabs.Add(new Users(this));
        }
    }

    public class Users : PluginViewTab<User>
    {
        public const string NAME = "users-assigned";
        public const string LABEL = "Assigned Users";

        public Users(Instance req) : base(req, NAME, LABEL)
        {
            this.Icon = "user";
        }

        public override void Configure()
        {
            // The tab looks the group up again from the instance's AppId instead of receiving it,
            // and adds no table when the group is missing.
            Group previous = this.WEBSITE.ArgyleFoxAPI().Groups.Get(this.Instance.AppId);

            if (previous == null)
            {
                return;
            }

            var table = this.AddTable(() => this.WEBSITE.ArgyleFoxAPI().Users.All.Values.OrderBy(p => p.Name));
            table.Columns.Add("User", i => i.Name);
            // The toggle is bound to the group's Users collection, so each row adds or removes
            // that user.
            table.Columns.AddToggleButton("Add/Remove", previous.Users);
            table.Columns.AddEditButton();
        }
    }

    public class View : PluginView
    {
        public override string Module
        {
            get
            {
                return "argylefox";
            }
        }

        public override string Section
        {
            get
            {
                return "user-group-manager";
            }
        }

        public View(Selmelio.Sitepages.CMS.iWebsite website) : base(website)
        {

        }

        public override void Configure()
        {
        }
        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }

}
