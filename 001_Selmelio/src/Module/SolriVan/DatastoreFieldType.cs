/*
 * Maps field type names to the classes that implement datastore item fields, and builds field
 * instances from those classes. DatastoreFieldType reads the FieldTypeAttribute entries declared
 * on one class. It offers their Type values as names and the first attribute's Label as the
 * display label, and it creates an instance for a given item and field by reflection.
 * DatastoreFieldTypes builds, on first use, a case-insensitive map from names to classes over
 * every DatastoreItemField type the website's plugins report. Callers resolve a stored field type
 * string to a class through Get.
 */
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Selmelio.Core;
using System.Reflection;
namespace Selmelio.Module.SolriVan
{
    public class DatastoreFieldType : TypeDefinition<FieldTypeAttribute, iDatastoreItemField>
    {
        private string _Label;

        public DatastoreFieldType(iWebsite website, Type type)
            : base(website, type)
        {
        }

        public override FieldTypeAttribute[] AttributesGetter()
        {
            // Passing false leaves out attributes declared only on base classes, so a subclass
            // without its own FieldTypeAttribute has no attributes here.
            return (FieldTypeAttribute[])this.Type.GetCustomAttributes(typeof(FieldTypeAttribute), false);
        }

        public override List<string> NamesGetter()
        {
            List<string> result = new List<string>();
            foreach (FieldTypeAttribute field in this.Attributes)
            {
                result.Add(field.Type);
            }

            return result;
        }

        public DatastoreItemField CreateInstance(Sitepages.CMS.DatastoreItem item, DatastoreField datastoreField)
        {
            DatastoreItemField result = null;
            try
            {
                // Activator picks the constructor taking the item and the field. A class without
                // such a constructor, or one that is not a DatastoreItemField, raises an exception
                // that is handled below.
                result = (DatastoreItemField)Activator.CreateInstance(this.Type, item, datastoreField);
                if (result == null)
                {
                    Logger.Important($"Error instantiating DatastoreItemField instance. type={this.Type.FullName}, spid={item.Spid}, id={item.Id}, field={datastoreField.Name}");
                }
                return result;
            }
            catch (Exception ex)
            {
                // Failures are recorded and logged rather than rethrown, and the method then
                // returns null, so callers must expect a null field.
                WEBSITE.Exceptions.Add(ex);
                Logger.Important($"Error instantiating DatastoreItemField instance. type={this.Type.FullName}, spid={item.Spid}, id={item.Id}, field={datastoreField.Name} ex={ex.ToString()}");
                return result;
            }
        }

        public string Label
        {
            get
            {
                // The first attribute's Label is cached once read. With no attributes, or a null
                // label, nothing is cached and the check runs again on every read.
                if (_Label == null && this.Attributes.Count > 0)
                {
                    _Label = this.Attributes[0].Label;
                }

                return _Label;
            }
        }
    }

    /// <summary>
    /// Interface for a class that looks up DatastoreItemField field types e.g.: TextField, 
    /// </summary>
    public class DatastoreFieldTypes
    {
        iWebsite WEBSITE { get; }
        public DatastoreFieldTypes(iWebsite website)
        {
            this.WEBSITE = website;
            // The map is built by AllGetter on the first read of All, not in the constructor.
            _All = Sitepages.CMS.ApplicationExtensions.GetLazy(AllGetter);
        }

        Lazy<ConcurrentDictionary<string, Type>> _All { get; }

        public ConcurrentDictionary<string, Type> All => _All.Value;

        /// <summary>
        /// Each type is registered under its full name and under its attribute's Type. TryAdd keeps
        /// the first type when two share a key. Keys ignore case, as DatastoreField.Type is read
        /// lower-cased ("buttonLabel" is stored, "buttonlabel" is looked up).
        /// </summary>
        ConcurrentDictionary<string, Type> AllGetter()
        {
            ConcurrentDictionary<string, Type> result = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in WEBSITE.Plugins.TypesFor<DatastoreItemField>())
            {
                result.TryAdd(type.FullName, type);
                // GetCustomAttribute reads a single attribute and throws AmbiguousMatchException
                // when a class carries more than one FieldTypeAttribute; only that one attribute's
                // Type is registered as a name.
                FieldTypeAttribute att = type.GetCustomAttribute<FieldTypeAttribute>();
                if (att != null)
                {
                    result.TryAdd(att.Type, type);
                }
            }
            return result;
        }

        internal bool Get(string typeName, out Type type)
        {
            // Case is ignored through the map's comparer. A missing name returns false with type
            // set to null, and a null name makes TryGetValue throw ArgumentNullException.
            return this.All.TryGetValue(typeName, out type);
        }
    }
}
