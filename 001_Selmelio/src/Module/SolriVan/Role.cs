using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// A security role. Items require roles (through their Permission), and users hold them. Roles
    /// made in the Users Manager are plain roles; the built-in ones are subclasses, one item each.
    /// </summary>
    public class Role : OfItem
    {
        public const string Spid = "system-roles";

        public Role(DatastoreItem datastoreItem) : base(datastoreItem)
        {
            _Users = ApplicationExtensions.GetLazy(() => new LinkedItems<User, UserRole>(API.Users.RoleLinks, () => API.Users, Id, false));
        }

        protected SolriVan API => WEBSITE.SolriVanAPI();

        /// <summary>
        /// The kind of role: "Custom" for roles made by hand, else the name of the built-in role
        /// type.
        /// </summary>
        public string Type => GetType() == typeof(Role) ? "Custom" : GetType().Name;

        private Lazy<LinkedItems<User, UserRole>> _Users { get; }

        /// <summary>
        /// The users that hold this role.
        /// </summary>
        public LinkedItems<User, UserRole> Users => _Users.Value;

        public virtual void OnEdit(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("name", "Name"),
                new ToggleField("active", "Status")
            );

            editor.Tabs.Manager.AddFields(Spid, Id,
                new ManagementField(Views.RoleManagerView.RoleManagerView.Name)
            );
        }

        public class Model : OfItemData<Role>
        {
            public Model()
            {
            }

            public Model(Type type)
            {
                TypeName = type.FullName;
            }

            [JsonProperty("__typename__")]
            public string TypeName { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("active")]
            public bool? IsEnabled { get; set; } = true;
        }
    }

    /// <summary>
    /// The role of the administrators: its users may see every item.
    /// </summary>
    public class SuperAdminRole : Role
    {
        public SuperAdminRole(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public const string DefaultName = "Super Admin";
    }

    /// <summary>
    /// The role every back-office user holds; it is what an item requires when it sets nothing
    /// else.
    /// </summary>
    public class UsersRole : Role
    {
        public UsersRole(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public const string DefaultName = "Users";
    }

    /// <summary>
    /// The roles of the back office. The built-in role types have one item each.
    /// </summary>
    public class Roles : OfItemsAbstracts<Role, Role.Model>
    {
        public Roles(SolriVan api) : base(api.WEBSITE, Role.Spid)
        {
            API = api;
        }

        private SolriVan API { get; }

        private readonly object CreateLocker = new object();

        /// <summary>
        /// The one role of type T, made if it does not exist yet.
        /// </summary>
        public bool Get<T>(out T role) where T : Role
        {
            role = GetAll<T>().OrderBy(r => r.Id).FirstOrDefault();
            if (role != null)
                return true;

            lock (CreateLocker)
            {
                role = GetAll<T>().OrderBy(r => r.Id).FirstOrDefault();
                if (role != null)
                    return true;

                return Create<T>(NewModel(typeof(T)), out role, out _);
            }
        }

        public SuperAdminRole SuperAdmin => Get<SuperAdminRole>(out var role) ? role : null;

        public UsersRole Users => Get<UsersRole>(out var role) ? role : null;

        /// <summary>
        /// Makes the one item of every built-in role type that has none.
        /// </summary>
        public void CreateNewTypes()
        {
            foreach (var type in Types.Values.Where(t => t != typeof(Role) && !t.IsAbstract).ToArray())
            {
                if (GetAll(type, out var items) && items.Length > 0)
                    continue;

                lock (CreateLocker)
                {
                    if (GetAll(type, out items) && items.Length > 0)
                        continue;

                    Create(NewModel(type));
                    Logger.Important("Created role " + type.FullName);
                }
            }
        }

        private static Role.Model NewModel(Type type)
        {
            var name = type.GetField("DefaultName")?.GetValue(null) as string;
            return new Role.Model(type)
            {
                Name = name.OrDefault(type.Name)
            };
        }

        /// <summary>
        /// The links of a deleted role go with it.
        /// </summary>
        public override bool Delete(Role item, out string errorMessage)
        {
            var id = item.Id;

            if (!base.Delete(item, out errorMessage))
                return false;

            API.Users.RoleLinks.UnlinkItem2(id);
            API.Permissions.RoleLinks.UnlinkItem2(id);

            return true;
        }
    }

    /// <summary>
    /// A right that a user may hold, such as the right to sign in to the back office.
    /// </summary>
    public class Right : OfItem
    {
        public const string Spid = "system-rights";

        public Right(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public class Model : OfItemData<Right>
        {
            public Model(string name)
            {
                Name = name;
            }

            [JsonProperty("name")]
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// The rights, found by name.
    /// </summary>
    public class Rights : OfItems<Right, Right.Model>
    {
        public const string LoginToArgyleFoxName = "LoginToArgyleFox";

        public Rights(SolriVan api) : base(api.WEBSITE, Right.Spid)
        {
            ByName = Lookups.Create(i => i.Name.ToLowerInvariant(), k => k.ToLowerInvariant());
        }

        internal OfItemsLookup<string> ByName { get; }

        private readonly object CreateLocker = new object();

        public override Right CreateInstance(DatastoreItem datastoreItem) => new Right(datastoreItem);

        public Right GetOrCreate(string name)
        {
            if (ByName.TryGetValue(name.ToLowerInvariant(), out var right))
                return right;

            lock (CreateLocker)
            {
                if (ByName.TryGetValue(name.ToLowerInvariant(), out right))
                    return right;

                return Create(new Right.Model(name));
            }
        }

        /// <summary>
        /// The right to sign in to the back office.
        /// </summary>
        public Right LoginToArgyleFox => GetOrCreate(LoginToArgyleFoxName);

        public Right LoginToSolriVan => LoginToArgyleFox;
    }

    /// <summary>
    /// A group of users.
    /// </summary>
    public class Group : OfItem
    {
        public const string Spid = "system-groups";

        public Group(DatastoreItem datastoreItem) : base(datastoreItem)
        {
            _Users = ApplicationExtensions.GetLazy(() => new LinkedItems<User, UserGroup>(API.Users.GroupLinks, () => API.Users, Id, false));
        }

        private SolriVan API => WEBSITE.SolriVanAPI();

        private Lazy<LinkedItems<User, UserGroup>> _Users { get; }

        /// <summary>
        /// The users of the group.
        /// </summary>
        public LinkedItems<User, UserGroup> Users => _Users.Value;

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("name", "Name")
            );

            editor.Tabs.Manager.AddFields(Spid, Id,
                new ManagementField("user-group-manager")
            );
        }

        public class Model : OfItemData<Group>
        {
            [JsonProperty("name")]
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// The groups of users.
    /// </summary>
    public class Groups : OfItems<Group, Group.Model>
    {
        public Groups(SolriVan api) : base(api.WEBSITE, Group.Spid)
        {
            API = api;
        }

        private SolriVan API { get; }

        public override Group CreateInstance(DatastoreItem datastoreItem) => new Group(datastoreItem);

        /// <summary>
        /// The memberships of a deleted group go with it.
        /// </summary>
        public override bool Delete(Group item, out string errorMessage)
        {
            var id = item.Id;

            if (!base.Delete(item, out errorMessage))
                return false;

            API.Users.GroupLinks.UnlinkItem2(id);

            return true;
        }
    }

    /// <summary>
    /// Who may see one item: the roles it requires and the users it is given to. An item without
    /// a permission requires the Users role.
    /// </summary>
    public class Permission : OfItem
    {
        public const string Spid = "system-permissions";

        public Permission(DatastoreItem datastoreItem) : base(datastoreItem)
        {
            _Roles = ApplicationExtensions.GetLazy(() => new LinkedItems<Role, PermissionRole>(API.Permissions.RoleLinks, () => API.Roles, Id, true));
            _Users = ApplicationExtensions.GetLazy(() => new LinkedItems<User, PermissionUser>(API.Permissions.UserLinks, () => API.Users, Id, true));
        }

        private SolriVan API => WEBSITE.SolriVanAPI();

        public string ItemSpid => Data.Get("itemspid");
        public int ItemId => Data.Get<int>("itemid");

        private Lazy<LinkedItems<Role, PermissionRole>> _Roles { get; }

        /// <summary>
        /// The roles of which a user needs one to see the item.
        /// </summary>
        public LinkedItems<Role, PermissionRole> Roles => _Roles.Value;

        private Lazy<LinkedItems<User, PermissionUser>> _Users { get; }

        /// <summary>
        /// The users that may see the item whatever their roles.
        /// </summary>
        public LinkedItems<User, PermissionUser> Users => _Users.Value;

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Id = Id,
                ItemSpid = ItemSpid,
                ItemId = ItemId,
                Roles = Roles.All.Select(r => new Serializable.Member() { Id = r.Id, Name = r.Name }).ToArray(),
                Users = Users.All.Select(u => new Serializable.Member() { Id = u.Id, Name = u.Name }).ToArray()
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("spid")] public string ItemSpid { get; set; }
            [JsonProperty("itemid")] public int ItemId { get; set; }
            [JsonProperty("roles")] public Member[] Roles { get; set; }
            [JsonProperty("users")] public Member[] Users { get; set; }

            public class Member : iSerializable
            {
                [JsonProperty("id")] public int Id { get; set; }
                [JsonProperty("name")] public string Name { get; set; }
            }
        }

        public class Model : OfItemData<Permission>
        {
            public Model(string itemSpid, int itemId)
            {
                ItemSpid = itemSpid;
                ItemId = itemId;
            }

            [JsonProperty("itemspid")] public string ItemSpid { get; set; }
            [JsonProperty("itemid")] public int ItemId { get; set; }
        }
    }

    /// <summary>
    /// The permissions of the items, found by item spid and id.
    /// </summary>
    public class Permissions : OfItems<Permission, Permission.Model>
    {
        public Permissions(SolriVan api) : base(api.WEBSITE, Permission.Spid)
        {
            API = api;
            ByItem = Lookups.Create(i => Key(i.ItemSpid, i.ItemId), k => k.ToLowerInvariant());
            _RoleLinks = ApplicationExtensions.GetLazy(() => new PermissionsRoles(API));
            _UserLinks = ApplicationExtensions.GetLazy(() => new PermissionsUsers(API));
        }

        private SolriVan API { get; }

        internal OfItemsLookup<string> ByItem { get; }

        private Lazy<PermissionsRoles> _RoleLinks { get; }
        internal PermissionsRoles RoleLinks => _RoleLinks.Value;

        private Lazy<PermissionsUsers> _UserLinks { get; }
        internal PermissionsUsers UserLinks => _UserLinks.Value;

        private readonly object CreateLocker = new object();

        private static string Key(string spid, int id) => (spid + "|" + id).ToLowerInvariant();

        public override Permission CreateInstance(DatastoreItem datastoreItem) => new Permission(datastoreItem);

        public bool Get(string spid, int id, out Permission permission)
        {
            return ByItem.TryGetValue(Key(spid, id), out permission);
        }

        public Permission GetOrCreate(string spid, int id)
        {
            if (Get(spid, id, out var permission))
                return permission;

            lock (CreateLocker)
            {
                if (Get(spid, id, out permission))
                    return permission;

                return Create(new Permission.Model(spid, id));
            }
        }

        /// <summary>
        /// Makes the role one of those the item requires.
        /// </summary>
        public void Add(DatastoreItem item, Role role)
        {
            if (item == null || role == null)
                return;

            GetOrCreate(item.Spid, item.Id).Roles.Add(role);
        }

        /// <summary>
        /// The links of a deleted permission go with it.
        /// </summary>
        public override bool Delete(Permission item, out string errorMessage)
        {
            var id = item.Id;

            if (!base.Delete(item, out errorMessage))
                return false;

            RoleLinks.UnlinkItem1(id);
            UserLinks.UnlinkItem1(id);

            return true;
        }
    }

    public class PermissionRole : ItemLink
    {
        public const string Spid = "system-permissions-roles";
        public PermissionRole(DatastoreItem item) : base(item, "permissionid", "roleid") { }
    }

    /// <summary>
    /// Which permission requires which role.
    /// </summary>
    public class PermissionsRoles : ItemLinks<PermissionRole>
    {
        public PermissionsRoles(SolriVan api) : base(api, PermissionRole.Spid, "permissionid", "roleid") { }
        public override PermissionRole CreateInstance(DatastoreItem datastoreItem) => new PermissionRole(datastoreItem);
    }

    public class PermissionUser : ItemLink
    {
        public const string Spid = "system-permissions-users";
        public PermissionUser(DatastoreItem item) : base(item, "permissionid", "userid") { }
    }

    /// <summary>
    /// Which permission is given to which user.
    /// </summary>
    public class PermissionsUsers : ItemLinks<PermissionUser>
    {
        public PermissionsUsers(SolriVan api) : base(api, PermissionUser.Spid, "permissionid", "userid") { }
        public override PermissionUser CreateInstance(DatastoreItem datastoreItem) => new PermissionUser(datastoreItem);
    }
}
