using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// A loaded type with the attributes that name it. Subclasses say which attributes count and
    /// which names they give.
    /// </summary>
    public abstract class TypeDefinition<TAttribute, TInterface> where TAttribute : Attribute
    {
        protected TypeDefinition(iWebsite website, Type type)
        {
            WEBSITE = website;
            Type = type;
            _Attributes = ApplicationExtensions.GetLazy(() => (AttributesGetter() ?? new TAttribute[0]).ToList());
            _Names = ApplicationExtensions.GetLazy(() => NamesGetter() ?? new List<string>());
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
        }

        public iWebsite WEBSITE { get; }

        public Type Type { get; }

        private Lazy<List<TAttribute>> _Attributes { get; }
        public List<TAttribute> Attributes => _Attributes.Value;

        private Lazy<List<string>> _Names { get; }
        public List<string> Names => _Names.Value;

        /// <summary>
        /// The first name, or the full name of the type when it has none.
        /// </summary>
        public string Name => Names.FirstOrDefault().OrDefault(Type.FullName);

        /// <summary>
        /// A type that can be built: concrete, and named by at least one attribute.
        /// </summary>
        public bool IsValid => !Type.IsAbstract && Attributes.Count > 0 && typeof(TInterface).IsAssignableFrom(Type);

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;

        public abstract TAttribute[] AttributesGetter();

        public abstract List<string> NamesGetter();
    }
}
