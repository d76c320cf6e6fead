/*
 * Base class for CMS database items that wraps a Record and exposes the current website instance.
 */
using Selmelio.Database;
using Selmelio.Database.Collections;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS;

public abstract class DbItem : Selmelio.Database.Collections.DbItem
{
    protected DbItem(Record record) : base(record)
    {
    }

    public iWebsite WEBSITE => Website.INSTANCE;
}
