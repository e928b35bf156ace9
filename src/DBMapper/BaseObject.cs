using System;
using System.Collections.Generic;
using System.Data;

namespace DBMapper
{
    /// <summary>
    /// A record loaded one per row of a query: Read takes the row, then InitMembers may load more.
    /// </summary>
    public abstract class BaseObject<T> : BaseIdObject where T : BaseObject<T>, new()
    {
        public class List_t : List<T>
        { }

        public virtual bool Read(IDataReader r)
        {
            return ReadFields(r);
        }

        public virtual bool InitMembers(IDbConnection conn, IDbTransaction tran)
        {
            return true;
        }

        /// <summary>
        /// Reads every row, closes the reader, then calls InitMembers on each item, so that it can
        /// run its own queries on the same connection. Nothing is added to results on a failure.
        /// </summary>
        public static bool LoadList(IDbCommand cmd, List_t results)
        {
            List_t items = new List_t();
            try
            {
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        T item = new T();
                        if (!item.Read(r))
                            return false;
                        items.Add(item);
                    }
                }
                foreach (T item in items)
                {
                    if (!item.InitMembers(cmd.Connection, cmd.Transaction))
                        return false;
                }
            }
            catch (Exception) { return false; }

            results.AddRange(items);
            return true;
        }
    }
}
