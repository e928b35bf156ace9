/*
 * Groups loaded DataItem objects by their runtime type, one DataItemStorage per type, and answers
 * date-based queries per type. Items are filed under item.GetType(), so a query must pass the
 * exact concrete type; asking with a base type finds nothing. StateDataItem adds a numeric state
 * field and static helpers that pick, from one type's items, the entry in force on a date,
 * comparing by calendar day only. Type descriptions registered through AddType live in a separate
 * map and do not affect item storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using System.Data;

namespace Common
{
    public class DataItemMultiStorage : Dictionary<Type, DataItemStorage>
    {
        /// <summary>
        /// Registering a description for a type that already has one replaces it.
        /// </summary>
        public void AddType(DataItemDescription d)
        {
            types_[d.Type] = d;
        }
        public DataItemDescription Type(Type t) { return types_.ContainsKey(t) ? types_[t] : null; }

        public DataItem FirstActiveOnDate(DateTime date, Type itemType)
        {
            // A null type, or a type with no stored items, gives null rather than an empty result.
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].FirstActiveOnDate(date);
            }
            return null;
        }

        public List<DataItem> ActiveOnDate(DateTime date, Type itemType)
        {
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].ActiveOnDate(date);
            }
            return null;
        }

        /// <summary>
        /// Items are keyed by calendar day, so when several share a day only the last one in the
        /// list survives. The result is ascending by day; reverse gives newest first.
        /// </summary>
        public static DataItem[] Sort(List<DataItem> list, bool reverse = false)
        {
            SortedList<DateTime, DataItem> sorted = new SortedList<DateTime, DataItem>();
            foreach (DataItem item in list)
            {
                sorted[item.Date.Date] = item;
            }
            DataItem[] result = sorted.Values.ToArray();
            if (reverse)
            {
                Array.Reverse(result);
            }
            return result;
        }

        public DataItem[] ReversedItems(Type itemType)
        {
            List<DataItem> list = new List<DataItem>();
            if (itemType != null && ContainsKey(itemType))
            {
                // The items are copied into a new array, so changing the result does not touch the
                // storage.
                list.AddRange(this[itemType].ReversedItems);
            }
            return list.ToArray();
        }

        // get loaded items
        public List<DataItem> GetItems(Type itemType)
        {
            // An unknown or null type gives a new empty list, so callers can iterate without a
            // null check.
            if (itemType != null && ContainsKey(itemType))
                return this[itemType].Items;
            else
                return new List<DataItem>();
        }

        public List<DataItem> GetItems(Type[] itemTypes)
        {
            List<DataItem> items = new List<DataItem>();
            // Results are concatenated in the order the types are given.
            foreach (Type t in itemTypes)
            {
                items.AddRange(GetItems(t));
            }
            return items;
        }

        public void ClearItems(Type t)
        {
            // Drops the whole storage for the type; descriptions registered with AddType stay.
            this.Remove(t);
        }

        public void AddItem(DataItem item)
        {
            if (item != null)
            {
                Type t = item.GetType();
                // A storage is created on the first item of each concrete type.
                if (!ContainsKey(t))
                {
                    this[t] = new DataItemStorage();
                }
                this[t].Add(item);
            }
        }

        public void RemoveItem(DataItem item)
        {
            if (item != null)
            {
                Type t = item.GetType();
                // Items of a type that was never added are ignored, and a storage emptied this way
                // stays registered.
                if (ContainsKey(t))
                {
                    this[t].Remove(item);
                }
            }
        }

        Dictionary<Type, DataItemDescription> types_ = new Dictionary<Type, DataItemDescription>();
    }


    public abstract class StateDataItem : DataItem
    {
        /// <summary>
        /// Walks items in storage order, and among those on or before the day, moves to an item
        /// only when it is not earlier and has a different state than the current pick. Example:
        /// (day 1, A), (day 2, A), (day 3, B) queried on day 3 picks day 1, keeps it for day 2
        /// because A did not change, then moves to day 3. With extended, when nothing qualifies and
        /// the first stored item is later than the day, that first item is returned.
        /// </summary>
        public static StateDataItem DistinctItemOnDate(DateTime date, DataItemMultiStorage storage, Type type, bool extended)
        {
            StateDataItem prev = null;
            List<DataItem> items = storage.GetItems(type);
            foreach (StateDataItem item in items)
            {
                if (item.Date.Date > date)
                    continue;
                if (prev == null || (prev.Date.Date <= item.Date.Date && prev.State != item.State))
                    prev = item;
            }
            if (extended && prev == null && items.Count > 0 && items[0].Date.Date > date)
            {
                prev = items[0] as StateDataItem;
            }

            return prev;
        }


        public static StateDataItem ItemOnDate(DateTime date, DataItemMultiStorage storage, Type type)
        {
            return ItemOnDate(date, storage, type, false);
        }

        /// <summary>
        /// Keeps items strictly before to, then drops those older than the latest day on or before
        /// from, which leaves the state in force at from plus the later changes. Example: days 1,
        /// 3, 5, 7 with from 4 and to 7 give days 3 and 5.
        /// </summary>
        public static StateDataItem[] ItemsInInterval(DateTime from, DateTime to, DataItemMultiStorage storage, Type type)
        {
            List<DataItem> list = storage.GetItems(type).Where(i => i.Date.Date < to).ToList();
            List<DataItem> list2 = list.Where(s => s.Date.Date <= from).ToList();
            DateTime? lastDate = list2.Any() ? list2.Max(s => s.Date.Date) : (DateTime?)null;
            if (lastDate.HasValue)
                list.RemoveAll(s => s.Date.Date < lastDate.Value);
            return list.Cast<StateDataItem>().ToArray();
        }

        public static StateDataItem ItemOnDate(DateTime date, DataItemMultiStorage storage, Type type, bool extended)
        {
            // Sorts by full timestamp first, so the match is the latest item whose day is on or
            // before the date, and a later time on the same day wins.
            List<DataItem> list = storage.GetItems(type).OrderBy(i => i.Date.Value).ToList();
            StateDataItem prev = list.LastOrDefault(i => i.Date.Date <= date) as StateDataItem; // last item with Date <= date
            // With extended and every item later than the date, the earliest item stands in.
            if (extended && prev == null && list.Count > 0 && list[0].Date.Date > date)
            {
                prev = list[0] as StateDataItem;
            }
            return prev;
        }

        /// <summary>
        /// Considers only items whose state equals value: the latest one on or before the day, with
        /// ties going to the later item in storage order. With extended and no such item, it falls
        /// back to the earliest matching item after the day, with ties going to the first in order.
        /// </summary>
        public static StateDataItem ItemOnDate(uint value, DateTime date, DataItemMultiStorage storage, Type type, bool extended)
        {
            StateDataItem prev = null;
            List<DataItem> items = storage.GetItems(type);
            foreach (StateDataItem item in items)
            {
                if (item.Date.Date > date || item.State != value)
                    continue;
                if (prev == null || prev.Date.Date <= item.Date.Date)
                    prev = item;
            }
            if (extended && prev == null)
            {
                foreach (StateDataItem item in items)
                {
                    if (item.Date.Date <= date || item.State != value)
                        continue;
                    if (prev == null || prev.Date.Date > item.Date.Date)
                        prev = item;
                }
            }

            return prev;
        }


        #region common

        /// <summary>
        /// The key the state is stored under; subclasses can override it to read state from another
        /// field.
        /// </summary>
        protected virtual string f_state { get { return "state"; } }

        /// <summary>
        /// Missing state reads as 0 through getUInt.
        /// </summary>
        public uint State { get { return getUInt(f_state); } set { set(f_state, value); } }
        #endregion
    }
}
