/*
 * An admin view for one role, chosen by the instance's AppId. RoleManagerView creates an Instance,
 * which loads the role and, if it is found, adds a Users tab. That tab lists every user by name,
 * with a toggle column bound to the role's user collection, so membership is changed from the
 * table. When the role is missing, the title shows the error and no tab is added.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Linq;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.Views.RoleManagerView
{
    public class Users : PluginViewTab<User>
    {
        public const string NAME = "users-assigned";
        public const string LABEL = "Assigned Users";

        private Role Parent
        {
            get;
        }

        public Users(Instance req, Role parent) : base(req, NAME, LABEL)
        {
            this.Icon = "user";
            this.Parent = parent;
        }

        public override void Configure()
        {
            // The user source is passed as a delegate, so the table fetches the users itself; rows
            // are ordered by name.
            var table = this.AddTable(() => this.WEBSITE.ArgyleFoxAPI().Users.All.Values.OrderBy(p => p.Name));

            table.Columns.Add("User", u => u.Name);
            table.Columns.Add("Email", u => u.Email);
            // Each row's toggle adds that user to this role's Users or removes the user from it.
            table.Columns.AddToggleButton("Add/Remove", this.Parent.Users);
            table.Columns.AddEditButton();
        }
    }

    public class RoleManagerView : PluginView
    {
        public const string Name = "role-manager";

        public RoleManagerView(Selmelio.Sitepages.CMS.iWebsite website) : base(website)
        {
        }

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
                return Name;
            }
        }

        public override void Configure()
        {

        }
        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }

    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) { }

        public override void Configure()
        {
            // AppId is the role id; Get reports a missing role through its bool result.
            if (!this.WEBSITE.ArgyleFoxAPI().Roles.Get(this.AppId, out Role role))
            {
                this.Title = "Error: Role not found. id=" + this.AppId;
                return;
            }

            this.Title = role.Name;
            this.SubTitles.Add("Role Manager");
            this.Tabs.Add(new Users(this, role));
        }
    }
}
