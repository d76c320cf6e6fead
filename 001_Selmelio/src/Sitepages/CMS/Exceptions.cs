/*
 * Records exceptions as stored items, deduplicated by an MD5 of the exception text. A repeat of a
 * known hash adds an occurrence to the stored item, and a new hash creates an item. A static
 * concurrent dictionary shared by all instances holds each hash while it is being recorded, so
 * concurrent reports of the same hash do not both reach the store.
 */
using System;
using System.Collections.Concurrent;

using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;

namespace Selmelio.Sitepages.CMS {

    public class Exceptions : OfItems<Exception_, Exception_.Model> {

        public Exceptions(iWebsite application) : base(application, "exceptions") {

            // Index of stored items by their Hash, which Add uses to find an earlier record of the
            // same exception.
            ByHash =      Lookups.Create (e => e.Hash);

        }

        private Selmelio.Database.Collections.OfItems<Exception_>.OfItemsLookup<string> ByHash { get; }

        public override Exception_ CreateInstance(DatastoreItem datastoreItem) {
            return new Exception_(datastoreItem);
        }

        private static ConcurrentDictionary<string, Exception> CurrentContext { get; } = new ConcurrentDictionary<string, Exception>();

        public void Add(Exception ex, string description = null) {

            Console.WriteLine (ex.ToString());

            // Out-of-memory exceptions are still written to the console but are never stored.
            if (ex is OutOfMemoryException) {
                return;
            }

            // Only one level is unwrapped: when there is an inner exception, it alone is hashed
            // and stored, and the wrapper is dropped.
            if (GetInnerException (ex, out Exception inner)) {
                ex = inner;
            }

            // The hash covers the whole ToString text, which includes the message, so the same
            // stack with a different message counts as a different exception.
            var hashedStackTrace = ex.ToString ().ToMD5 ();
            // While one thread is recording a given hash, any other report with that hash
            // returns here, before it is counted or stored.
            if (!CurrentContext.TryAdd (hashedStackTrace, ex)) {
                return;
            }

            try {

                if (ByHash.TryGetValue (hashedStackTrace, out Exception_ existing)) {
                    existing.AddOccurence ();
		} else {
                    Create(new Exception_.Model(ex, description));
                }

            } catch (Exception ee) {
                // A failure while storing is logged and swallowed, so Add never throws from this
                // block.
                Logger.Important (ee.ToString());
            } finally {
                // Runs on success and on failure, so the hash is always released and later reports
                // of it are counted again.
                CurrentContext.TryRemove (hashedStackTrace, out _);
            }

        }

        private bool GetInnerException(Exception e, out Exception ex) {

            if (e.InnerException != null) {
                ex = e.InnerException;
                return true;
            }

            ex = null;
            return false;

        }
    }
}
