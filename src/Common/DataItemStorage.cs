using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A record that holds its date in the field "date".
    /// </summary>
    public abstract class DataItem : CMN.Record
    {
        public DTime Date
        {
            get { return getDate("date"); }
            set { set("date", value); }
        }
    }

    /// <summary>
    /// The items of one type in date order, earliest first; an item joins after those of the same
    /// time.
    /// </summary>
    public class DataItemStorage
    {
        public void Add(DataItem item)
        {
            int index = items_.Count;
            while (index > 0 && items_[index - 1].Date.Value > item.Date.Value)
                index--;
            items_.Insert(index, item);
        }

        public void Remove(DataItem item)
        {
            items_.Remove(item);
        }

        public List<DataItem> Items
        {
            get { return items_; }
        }

        /// <summary>
        /// Newest first.
        /// </summary>
        public List<DataItem> ReversedItems
        {
            get { return Enumerable.Reverse(items_).ToList(); }
        }

        /// <summary>
        /// The items of the latest calendar day on or before date; empty when every item is later.
        /// </summary>
        public List<DataItem> ActiveOnDate(DateTime date)
        {
            List<DataItem> before = items_.Where(i => i.Date.Date <= date).ToList();
            if (before.Count == 0)
                return before;
            DateTime day = before[before.Count - 1].Date.Date;
            return before.Where(i => i.Date.Date == day).ToList();
        }

        public DataItem FirstActiveOnDate(DateTime date)
        {
            return ActiveOnDate(date).FirstOrDefault();
        }

        List<DataItem> items_ = new List<DataItem>();
    }

    public class DataItemDescription
    {
        public DataItemDescription(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }
}
