/*
 * Marks one item in a set as the default through a boolean "isdefault" data key, optionally
 * prefixed so one item can carry several independent default flags. With prefix "billing_" the key
 * becomes "billing_isdefault". SetAsDefault clears the flag on every item from the getter that has
 * it, then sets it on this item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS;

public class OfItemDefault<T> where T : OfItem
{
    public OfItemDefault(T item, Func<IEnumerable<T>> othersGetter) : this(item, string.Empty, othersGetter)
    {
    }

    public string Prefix { get; } = "";

    public OfItemDefault(T item, string prefix, Func<IEnumerable<T>> othersGetter)
    {
        Item = item;
        Prefix = prefix;
        OthersGetter = othersGetter;
    }

    public T Item { get; }
    private Func<IEnumerable<T>> OthersGetter { get; }
    public bool IsDefault
    {
        get => Get<bool>("isdefault");
        private set => Update("isdefault", value);
    }

    public void SetAsDefault()
    {
        // ToArray takes a snapshot before any update, and if the getter includes Item itself it is
        // cleared here and set again below.
        foreach (var item in OthersGetter().Where(i => i.Data.Get<bool>(Prefix + "isdefault")).ToArray())
        {
            item.Data.Update(Prefix + "isdefault", false);
        }
        IsDefault = true;
    }


    public virtual TType Get<TType>(string key)
    {
        return Item.Data.Get<TType>(Prefix + key);
    }

    private void Update(string key, bool value)
    {
        Item.Data.Update(Prefix + key, value);
    }

    private void Update(string key, string value)
    {
        Item.Data.Update(Prefix + key, value);
    }
}
