/*
 * Keeps date-stamped items in date order and answers which item is in force on a date or across an
 * interval, where an item stays active from its date until the next item's date. DateItemStorage
 * holds one sorted list keyed by date. DateItemTypedStorage keeps one such storage per exact
 * runtime type of the items and forwards each query to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CMN
{
    public class DateItemStorage
    {
        /// <summary>
        /// Exposes the live sorted list, so changes made through it bypass Add and Remove.
        /// </summary>
        public SortedList<DateTime, IDateItem> All
        {
            get { return items_; }
        }

        public void Add(IDateItem t)
        {
            // Items are keyed by date alone, so SortedList.Add throws ArgumentException if an item
            // with the same date is already stored.
            items_.Add(t.Date, t);
        }

        public void Remove(IDateItem t)
        {
            // Removes whatever item holds t's date, which need not be t itself.
            if (items_.ContainsKey(t.Date))
                items_.Remove(t.Date);
        }

        public IDateItem[] Items
        {
            get { return items_.Values.ToArray(); }
        }

        /// <summary>
        /// Returns the last item dated on or before from, then every item dated after from up to
        /// and including to. Example: dates 1, 3, 5 and 9 with from 4 and to 8 give the items of 3
        /// and 5, because 3 replaces 1 and 9 ends the scan.
        /// </summary>
        public IDateItem[] ActiveOnInterval(DateTime from, DateTime to)
        {
            List<IDateItem> retVal = new List<IDateItem>();
            foreach (DateTime date in items_.Keys)
            {
                if (date > to)
                {
                    break;
                }
                // Count is 1 only while every item seen so far is on or before from, so each such
                // item overwrites the one before it.
                if (date <= from && retVal.Count == 1)
                    retVal[0] = items_[date];
                else
                    retVal.Add(items_[date]);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Keys ascend, so the last item not after dt wins. The result is null when the list is
        /// empty or every item is later than dt.
        /// </summary>
        public IDateItem ActiveOnDate(DateTime dt)
        {
            IDateItem retVal = null;
            foreach (DateTime date in items_.Keys)
            {
                if (date > dt)
                {
                    break;
                }
                retVal = items_[date];
            }
            return retVal;
        }

        public IDateItem Last()
        {
            IDateItem retVal = null;
            if (items_.Count > 0)
            {
                retVal = items_.Last().Value;
            }
            return retVal;
        }

        SortedList<DateTime, IDateItem> items_ = new SortedList<DateTime, IDateItem>();
    }

    /// <summary>
    /// Keys are exact runtime types from GetType, so a query with a base class or interface type
    /// finds nothing.
    /// </summary>
    public class DateItemTypedStorage : Dictionary<Type, DateItemStorage>
    {
        public IDateItem[] Items(Type itemType)
        {
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].Items;
            }

            // A missing type yields an empty array here, while the other queries below return
            // null.
            return new IDateItem[0];
        }

        public IDateItem Last(Type itemType)
        {
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].Last();
            }

            return null;
        }

        public IDateItem[] ActiveOnInterval(DateTime from, DateTime to, Type itemType)
        {
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].ActiveOnInterval(from, to);
            }
            return null;
        }
        public IDateItem ActiveOnDate(DateTime date, Type itemType)
        {
            if (itemType != null && ContainsKey(itemType))
            {
                return this[itemType].ActiveOnDate(date);
            }
            return null;
        }

        public void Add(IDateItem item)
        {
            if (item != null)
            {
                Type tp = item.GetType();
                // The per-type storage is created when the first item of that type arrives.
                if (!ContainsKey(tp))
                {
                    this[tp] = new DateItemStorage();
                }
                this[tp].Add(item);
            }
        }

        public void Remove(IDateItem item)
        {
            if (item != null)
            {
                Type tp = item.GetType();
                if (ContainsKey(tp))
                {
                    this[tp].Remove(item);
                }
            }
        }
    }
}
