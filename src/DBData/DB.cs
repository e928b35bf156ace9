using System.Data;

namespace DBData
{
    public static class DB
    {
        /// <summary>
        /// A command for query on conn, inside tran when it is not null.
        /// </summary>
        public static IDbCommand QueryCommand(string query, IDbConnection conn, IDbTransaction tran)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            cmd.Transaction = tran;
            return cmd;
        }
    }
}
