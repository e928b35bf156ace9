/*
 * Copies columns from the current row of a data reader into the record's dictionary, turning
 * database nulls into null and DateTime values into DTime. ReadFields walks either every column
 * the reader reports or a given list of names, calling the overridable ReadField for each and
 * stopping at the first one that fails.
 */
using System;

namespace CMN
{
    public class DBRecord : CMN.Record
    {
        /// <summary>
        /// Reads one column without storing it, using the same conversion as ReadField.
        /// </summary>
        static public object get(System.Data.IDataReader r, string field)
        {
            object o = r[field] == DBNull.Value ? null : r[field];
            if (o != null && o.GetType() == typeof(DateTime))
            {
                o = new DTime((DateTime)o);
            }
            return o;
        }

        /// <summary>
        /// Any exception thrown while reading the column or storing it is caught and reported as
        /// false. ReadFields calls through this virtual method, so an override changes how both of
        /// its overloads read.
        /// </summary>
        virtual public bool ReadField(System.Data.IDataReader r, string field)
        {
            try
            {
                object o = r[field] == DBNull.Value ? null : r[field];
                if (o != null && o.GetType() == typeof(DateTime))
                {
                    o = new DTime((DateTime)o);
                }
                set(field, o);

            }
            catch (Exception) { return false; }

            return true;
        }

        public bool ReadFields(System.Data.IDataReader r)
        {
            int count = r.FieldCount;
            bool bResult = true;
            for (int i = 0; i < count; i++)
            {
                // Keys are taken from the reader's own column names, so they match the names a
                // later get or getString must use.
                string field = r.GetName(i);
                bResult = ReadField(r, field);
                // Fields read before the failing one stay set in the record; the caller only sees
                // false.
                if (!bResult)
                    break;
            }

            return bResult;
        }

        public bool ReadFields(System.Data.IDataReader r, string[] fields)
        {
            // A null list falls back to reading every column; an empty array reads nothing and
            // returns true.
            if (fields == null) return ReadFields(r);
            bool bResult = true;
            foreach (string field in fields)
            {
                bResult = ReadField(r, field);
                if (!bResult)
                    break;
            }

            return bResult;
        }

        public class Item : CMN.DBItem<Item>
        { }
    }
}
