/*
 * An id and name pair read from rows with "id" and "name" columns, with static helpers that find
 * entries by id in a loaded list or a combo box. Lookups that miss give null, an empty string, -1
 * or 0 rather than throwing.
 */
using System;
using System.Windows.Forms;
using System.Data;

using Sql;

namespace DataModel
{
    public class DictItem: IdObject<DictItem>
    {
        string name_ = "";

        public string Name 
        {
            get { return name_; }
            set { name_ = value; }
        }

        public override bool InitMembers(IDbConnection conn, IDbTransaction tran)
        {
            return true;
        }

        /// <summary>
        /// Any read failure is reported as false instead of an exception.
        /// </summary>
        public override bool Read(IDataReader r)
        {
            try
            {
                Sql.Sql.ReadUInt(r, "id", ref id_);
                Sql.Sql.ReadString(r, "name", ref name_);
            }
            catch (Exception) { return false; }
            return true;
        }

        public static bool LoadList(string query, List_t results)
        {
            return Sql.Sql.LoadList<DictItem>(query, results);
        }

        /// <summary>
        /// Linear scan that returns the first entry with the id, or null; FindName turns a miss
        /// into an empty string.
        /// </summary>
        public static DictItem FindItem(uint id, List_t list)
        {
            foreach (DictItem di in list)
            {
                if (di.Id == id)
                    return di;
            }
            return null;
        }

        public static string FindName(uint id, List_t list)
        {
            DictItem di = FindItem(id, list);
            return di == null ? "" : di.Name;
        }


        /// <summary>
        /// Combo entries that are not DictItem still count toward the position but never match; a
        /// miss gives -1.
        /// </summary>
        public static int IndexOf(uint id, ComboBox cob)
        {
            int count = 0;
            foreach (object o in cob.Items)
            {
                DictItem di = o as DictItem;
                if (di != null && di.Id == id)
                {
                    return count;
                }
                count++;
            }
            return -1;
        }

        public static uint IdOf(int index, ComboBox cob)
        {
            // A non-DictItem entry at the index gives 0.
            DictItem di = cob.Items[index] as DictItem;
            if (di != null)
            {
                return di.id_;
            }
            return 0;
        }

        /// <summary>
        /// Builds an entry in memory from the given id and name, without reading a row.
        /// </summary>
        public static DictItem Special(uint id, string name)
        {
            return new DictItem() { id_ = id, name_ = name };
        }
    }
}
