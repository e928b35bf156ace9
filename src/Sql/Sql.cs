using System;
using System.Data;
using DBMapper;

namespace Sql
{
    public static class Sql
    {
        /// <summary>
        /// The program's default connection, set once by the host.
        /// </summary>
        public static IDbConnection Connection = null;

        /// <summary>
        /// A null column leaves value as it is; a missing column throws.
        /// </summary>
        public static void ReadUInt(IDataReader r, string field, ref uint value)
        {
            object o = r[field];
            if (o != DBNull.Value)
                value = Convert.ToUInt32(o);
        }

        public static void ReadString(IDataReader r, string field, ref string value)
        {
            object o = r[field];
            if (o != DBNull.Value)
                value = Convert.ToString(o);
        }

        public static bool LoadList<T>(string query, BaseObject<T>.List_t results) where T : BaseObject<T>, new()
        {
            return BaseObject<T>.LoadList(SqlMacros.QueryCommand(query, Connection), results);
        }
    }
}
