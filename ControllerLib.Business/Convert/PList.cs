/*
 * Wraps List<T> so that adding, inserting and removing items raises events that carry the affected
 * item and its position, which lets subscribers mirror the list. Each mutator changes the
 * underlying list first and raises its event afterwards, so handlers see the list already updated.
 * NListEventArgs carries the item and index for the per-item events. The methods hide the base
 * members rather than override them, so calls made through a List<T> or IList<T> reference change
 * the list without raising any event.
 */
using System;
using System.Collections.Generic;

namespace ControllerLib.Business.Convert
{
    /// <summary>
    /// list的子类
    /// </summary>
    public class PList<T> : List<T> where T : new()
    {
        public event EventHandler<NListEventArgs<T>> OnDelete = null;
        public event EventHandler OnDeleteALL = null;
        public event EventHandler OnClear = null;
        public event EventHandler<NListEventArgs<T>> OnInsert = null;
        new public void Add(T item)
        {
            base.Add(item);
            if (null != OnInsert)
            {
                // After base.Add, Count - 1 is the slot the item landed in; for example, the
                // fourth item reports Index 3.
                OnInsert(this, new NListEventArgs<T>(item, this.Count - 1));
            }
        }
        new public void Insert(int index, T item)
        {
            base.Insert(index, item);
            if (null != OnInsert)
            {
                OnInsert(this, new NListEventArgs<T>(item, index));
            }
        }
        new public void Remove(T item)
        {
            // The index is read before removal. If the item is absent, nothing is removed, but
            // OnDelete still fires with Index -1.
            int index = base.IndexOf(item);
            base.Remove(item);
            if (null != OnDelete)
            {
                OnDelete(this, new NListEventArgs<T>(item, index));
            }
        }
        new public void RemoveAt(int index)
        {
            T item = this[index];
            base.RemoveAt(index);
            if (null != OnDelete)
            {
                OnDelete(this, new NListEventArgs<T>(item, index));
            }
        }
        new public int RemoveAll(Predicate<T> match)
        {
            // A single OnDeleteALL fires for the whole batch without naming the removed items, and
            // it fires even when ret is 0.
            int ret = base.RemoveAll(match);
            if (null != OnDeleteALL)
            {
                OnDeleteALL(this, new EventArgs());
            }
            return ret;
        }
        new public void Clear()
        {
            base.Clear();
            if (null != OnClear)
            {
                OnClear(this, new EventArgs());
            }
        }
        new public void RemoveRange(int index, int count)
        {
            // Each pass removes whatever element now sits at index, because later elements shift
            // down into that slot. For index 2 and count 3, three OnDelete events fire, all with
            // Index 2.
            for (int i = index; i < index + count; i++)
            {
                RemoveAt(index);
            }
        }
        new public void AddRange(IEnumerable<T> collection)
        {
            // Events number the new items from the old Count, so adding two items to a list of 5
            // reports 5 and 6. The collection is enumerated twice, once by base.AddRange and once
            // by the loop below.
            int i = Count;
            base.AddRange(collection);
            foreach (T item in collection)
            {
                if (OnInsert != null)
                {
                    OnInsert(this, new NListEventArgs<T>(item, i));
                }
                i++;
            }
        }
        new public void InsertRange(int index, IEnumerable<T> collection)
        {
            // index is advanced for each item, so every event reports that item's final position;
            // inserting A and B at 1 reports 1 and then 2.
            base.InsertRange(index, collection);
            foreach (T item in collection)
            {
                if (OnInsert != null)
                {
                    OnInsert(this, new NListEventArgs<T>(item, index));
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Event payload that holds the item affected and its index at the time of the change.
    /// </summary>
    public class NListEventArgs<T> : EventArgs
    {
        public NListEventArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; set; }
        public int Index { get; set; }
    }
}
