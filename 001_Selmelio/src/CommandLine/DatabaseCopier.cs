/*
 * Copies every table of a source database into the website's own database, one table at a time in
 * name order. Copy(out) gets the source database from the configuration, then calls the per-table
 * Copy. That method reads each source table through GetTableRecordBatches, a lazy iterator that
 * fetches id-ordered batches of up to BatchSize records. Each source record updates the
 * destination record with the same Id, or is inserted when no such record exists. Progress and
 * per-record errors go to the console.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.SqlStatements;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.CommandLine
{
    internal class DatabaseCopier
    {
        ///================================================================ PROPERTIES ========
        private const int BatchSize = 10000;

        private iWebsite WEBSITE { get; }
        private EnvironmentConfiguration SourceDatabaseConfig { get; }
        ///================================================================ CONSTRUCTORS ======
        internal DatabaseCopier(iWebsite website, EnvironmentConfiguration sourceDatabaseConfig)
        {
            WEBSITE              = website;
            SourceDatabaseConfig = sourceDatabaseConfig;
        }
        ///================================================================ METHODS ==========
        private void Log(double pct, string text)
        {
            System.Console.WriteLine($"{pct}% {text}");
        }
        ///<summary>
        /// The deployment program will keep its own copy of the databsae for querying purposes, but as two databases cannot be joined
        /// in an SQL query when they are on seperate servers (eg. the development server is a local PC), this program needs to copy the
        /// data from the development/newly updated database to the deployment database.
        ///</summary>
        internal bool Copy(out string errorMessage)
        {
            // The failure message is prefixed so the caller can tell which step failed.
            if (!GetSourceDatabase(out var sourceDatabase, out errorMessage)) { errorMessage = "could not get source database because " + errorMessage; return false; }

            // Ordered by name so tables are always copied in the same order; a table that cannot
            // be copied stops the copy.
            foreach (var sourceTable in sourceDatabase.Tables.All.Values.OrderBy( i => i.Name ).ToArray())
            {
                if (!Copy(sourceTable)) { errorMessage = "could not copy table " + sourceTable.Name; return false; }
            }

            errorMessage = null;
            return true;
        }
        private bool GetSourceDatabase(out Selmelio.Database.Database database, out string errorMessage)
        {
            return SourceDatabaseConfig.GetDatabase( true, out database, out errorMessage );
        }
        private bool Copy( DatabaseTable sourceTable )
        {
            Log(0, $"[{sourceTable.Name}] Copying...");

            //Assume the schema matches for both databases, because we are using the same program to run both databases

            var destinationTable = WEBSITE.DATABASE.Tables.GetOrCreate( sourceTable.Name );             if ( destinationTable == null ) { return false; }

            // Total record count, used as the denominator of the progress percentage.
            var sourceRecordCount   = sourceTable.Records.Count().ToDouble();
            var batchCount          = 0;
            var recordCount         = 0.0;

            foreach (var records in GetTableRecordBatches( sourceTable ))
            {
                batchCount++;
                // lastUpdate is reset at the start of every batch, so it only suppresses repeated
                // log lines within a single batch.
                var lastUpdate = 0.0;

                foreach (var sourceRecord in records)
                {
                    recordCount += 1;
                    var pctFinished = recordCount.ToPercentageOf( sourceRecordCount);
                    // Progress is logged only when the percentage is an exact multiple of 10.
                    if (pctFinished != lastUpdate && pctFinished % 10 == 0)
                    {
                        lastUpdate = pctFinished;
                        Log(pctFinished, $"[{sourceTable.Name}][{recordCount}/{sourceRecordCount}] Copying...");
                    }

                    // Records are matched by Id alone, so rerunning the copy overwrites existing
                    // rows instead of duplicating them.
                    if (destinationTable.Records.Get( sourceRecord.Id, out var destinationRecord ))
                    {
                        // A failed update or insert is printed and skipped, and the copy moves on
                        // to the next record.
                        if (!destinationRecord.Update( sourceRecord.Data, false, out var errorMessage ))
                        {
                            System.Console.WriteLine( "    [Update][" + sourceTable.Name + "] " + errorMessage );
                        }
                    }
                    else
                    {
                        if (!destinationTable.Insert( sourceRecord.Data, true, out destinationRecord, out var errorMessage ))
                        {
                            System.Console.WriteLine( "    [Insert]["+ sourceTable.Name + "] " + errorMessage );
                        }
                    }
                }
            }
            
            // Returns true even when individual records failed, because those failures were only
            // logged.
            return true;
        }
        private IEnumerable<DatabaseTableRecord[]> GetTableRecordBatches(DatabaseTable sourceTable)
        {
            bool isFinished = false;
            int  lastId     = 0;

            // Keyset paging: the loop ends at the first batch that comes back empty.
            while (!isFinished)
            {
                if (GetTableRecordBatches( sourceTable, lastId, out var records ))
                {
                    // The highest Id in this batch becomes the exclusive lower bound for the next
                    // query, so no record is fetched twice and no offset is needed; this depends
                    // on the ascending sort done when the batch is fetched.
                    lastId = records.Last().Id;
                    yield return records;
                }
                else
                {
                    isFinished = true;
                }
            }
        }
        private bool GetTableRecordBatches( DatabaseTable sourceTable, int lastId, out DatabaseTableRecord[] records )
        {
            // Only records with an Id above lastId are selected, ordered by the id field and
            // capped at BatchSize; on the first call lastId is 0.
            var select = new Select( sourceTable ) { Where   = $"{sourceTable.IdField} > {lastId}",
                                                     OrderBy = sourceTable.IdField,
                                                     Limit   = BatchSize
                                                   };
            // Sorting again in memory ensures that Last() is the largest Id even if Fetch returns
            // records in some other order.
            records = sourceTable.Records.Fetch(select).OrderBy( i => i.Id ).ToArray();

            // An empty result tells the iterator that the table is exhausted.
            return records.Length > 0;
        }
    }
}
