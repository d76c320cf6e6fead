/*
 * Declares the data-access contract: schema work on tables and fields, reads that return DICT
 * results or queues of string dictionaries, and writes by table name and integer record id. Tables
 * and records are addressed by name, id and clause text rather than by typed models. Many reads
 * come in overload chains, where later overloads add an order, a limit, a cache flag or a sender.
 */
using Selmelio.Database;
using System.Collections.Concurrent;

namespace Selmelio.Core;

public interface iDatabase
{
    bool IsDebugEnabled { get; set; }

    string Prefix { get; }

    void addField(string fTable, string fField, string fFieldType);
    void addFieldWithSize(string fTable, string fField, string fFieldType, int fSize);
    void alterField(string fTable, string fField, string fFieldType);
    void clearCache();
    DICT tableDefinitions(string fTable);
    DICT columns(string fTable);
    DICT CreateTable(string fTable, iDict fFieldDict);
    DICT CreateTable(string fTable);

    DICT dbCreateTable(string fTable, iDict fFieldDict);
    /// <summary>
    /// Both GetQueue overloads return rows as string-to-string dictionaries in a ConcurrentQueue,
    /// so several consumers on different threads can dequeue rows from it.
    /// </summary>
    ConcurrentQueue<Dictionary<string, string>> GetQueue(string sql, string idField);
    ConcurrentQueue<Dictionary<string, string>> GetQueue(string fTable, string fFields, string fClause, string fOrderBy, int fLimit);
    DICT dbGet(string fTable, string fFields, string fClause, string fOrderBy, int fLimit);
    /// <summary>
    /// The isCacheable flag lets the caller decide, for each call, whether the read may be cached.
    /// </summary>
    DICT dbGet(string fTable, string fFields, string fClause, string fOrderBy, int fLimit, bool isCacheable);
    /// <summary>
    /// This overload also passes the calling object as sender.
    /// </summary>
    DICT dbGet(object sender, string fTable, string fFields, string fClause, string fOrderBy, int fLimit, bool isCacheable);
    DICT dbGetTableFieldDict(string fTable, string fField);
    DICT dbSelect(string fSQL);
    DICT dbSelect(string fSQL, string fIDField);


    string DefaultDatabase();

    DICT DefaultTableFields();
    /// <summary>
    /// Both ids refer to records in the same table, fTable.
    /// </summary>
    int doDBCopyRecord(string fTable, int fSourceID, int fDestID);
    int doDBCreate(string fTable);
    /// <summary>
    /// The fullest create overload takes insert options and a field dictionary.
    /// </summary>
    int doDBCreate(string fTable, TableInsertOptions options, iDict fDict);
    int doDBCreate(string fTable, string fField, object fValue);
    void doDelete(string fTable, int fID);
    void doDeleteByClause(string fTable, string fSQL);
    /// <summary>
    /// doUpdate sets one field and doUpdateDict sets several from a dictionary, both on the record
    /// whose id is fID.
    /// </summary>
    void doUpdate(string fTable, int fID, string fField, object fValue);
    void doUpdateDict(string fTable, int fID, iDict fDict);

    bool FieldExists(string fTable, string fField);
    int getCount(string fTable, string fClause);
    string GenerateSID(string table, string field);

    object getData(string fTable, int fID, string fField);
    /// <summary>
    /// Generic form of getData that returns the field value as T instead of object.
    /// </summary>
    T getData<T>(string table, int id, string field);

    int[] getIDArray(string fTable, string fClause, string fOrderBy);
    int[] getIDArray(string fTable, string fClause, string fOrderBy, int fLimit);
    /// <summary>
    /// getIDArrayTop takes the same arguments as the limited getIDArray overload.
    /// </summary>
    int[] getIDArrayTop(string fTable, string fClause, string fOrderBy, int fLimit);
    int getIDByClause(string fTable, string fClause);
    int getIDByClause(string fTable, string fClause, string fOrderBy);
    int getIDByField(string fTable, string fField, string fValue);
    int getIDTop(string fTable, string fClause, string fOrderBy);
    string getServerID();

    void importTable(iDict fTableObj);
    void sql(string fSQL);
    /// <summary>
    /// fHandleErrors lets the caller choose whether this call handles its own errors.
    /// </summary>
    void sql(string fSQL, bool fHandleErrors);
    bool tableExists(string fTable);
    string[] tableFieldsArray(string fTable);
    DICT tables();

    void writeMeta(string fField, object fValue);
    DICT TableDefinitions();
}
