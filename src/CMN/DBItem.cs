using System;
using System.Collections.Generic;
using System.Data;

namespace CMN
{
    /// <summary>
    /// A record with an id (the field "id"), loaded one per row of a query.
    /// </summary>
    public class DBItem<T> : DBRecord, Utils.IIdItem where T : DBItem<T>, new()
    {
        public class List_t : List<T>
        { }

        public uint Id
        {
            get { return getUInt("id"); }
            set { set("id", value); }
        }

        /// <summary>
        /// Adds one item per row. A failing command gives false instead of throwing; the rows read
        /// before the failure stay in results.
        /// </summary>
        public static bool LoadList(IDbCommand cmd, List_t results)
        {
            try
            {
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        T item = new T();
                        item.ReadFields(r);
                        results.Add(item);
                    }
                }
            }
            catch (Exception) { return false; }

            return true;
        }

        public static bool LoadList(IDbConnection conn, string query, List_t results)
        {
            return LoadList(DBData.DB.QueryCommand(query, conn, null), results);
        }
    }
}
