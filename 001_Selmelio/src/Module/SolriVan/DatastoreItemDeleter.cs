/*
 * Reads records of deleted datastore items back from the caldeletes table of the website's
 * database, turning each row into a DeletedItemData. The spid-only overload returns every record
 * for that spid, while the parent-aware overload narrows them to records with no parent or with
 * the given parent. Both select the same column list, which DeletedItemData's constructor reads by
 * name.
 */
using Selmelio.Database;
using System.Collections.Generic;
using System.Data;
using Selmelio.Core;
using System;
using System.Linq;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    public class DatastoreItemDeleter
    {
        #region Constructors

        public DatastoreItemDeleter(iWebsite fWebsite)
        {
            WEBSITE = fWebsite;
        }

        #endregion Constructors

        #region Methods

        public IEnumerable<DeletedItemData> RestoreData(string spid)
        {
            return WEBSITE.DATABASE.Select("select " + FieldsList + " from caldeletes where spid=" + spid.Quote(), (DataRow row) => new DeletedItemData(row));
        }

        /// <summary>
        /// Keeps every query's columns in step with the names DeletedItemData reads from each row.
        /// </summary>
        private const string FieldsList = "linkid,body,name,datedeleted,username,spid";

        private bool Get(int id, out DeletedItemData data)
        {
            data = WEBSITE.DATABASE.Select($"select {FieldsList} from caldeletes where id={id}", (DataRow row) => new DeletedItemData(row)).FirstOrDefault();
            return data != null;
        }

        /// <summary>
        /// A parentId below 1 means no parent filter: for 0 this returns the same rows as
        /// RestoreData(childSpid), while for 7 it returns rows whose PARENTID is NULL or '7'.
        /// </summary>
        public IEnumerable<DeletedItemData> RestoreData(string childSpid, int parentId)
        {
            if (parentId < 1)
            {
                return RestoreData(childSpid);
            }
            return WEBSITE.DATABASE.Select($"select {FieldsList} from caldeletes where spid={childSpid.Quote()} and (PARENTID IS NULL OR PARENTID='{parentId}')", (DataRow row) => new DeletedItemData(row));
        }
        #endregion Methods

        #region Properties

        private iWebsite WEBSITE { get; }

        #endregion Properties

        public class DeletedItemData : iSerializable
        {
            public DeletedItemData(DataRow row)
            {
                LinkId = row.Get<int>("linkid");
                Json = row.Get<string>("body");
                Name = row.Get<string>("name");
                DateDeleted = row.Get<DateTime>("datedeleted");
                Username = row.Get<string>("username");
                Spid = row.Get<string>("spid");
            }

            public int LinkId { get; }
            public string Json { get; }
            public string Name { get; }
            public DateTime DateDeleted { get; }
            public string Username { get; }
            public string Spid { get; }
        }
    }
}
