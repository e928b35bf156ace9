using System.Data;
using MySql.Data.MySqlClient;

namespace sql
{
    /// <summary>
    /// A MySQL database known by its connection string.
    /// </summary>
    public class database
    {
        public database(string connectionString)
        {
            connectionString_ = connectionString;
        }

        /// <summary>
        /// The connection, opened on first use and reused after.
        /// </summary>
        public IDbConnection Open
        {
            get
            {
                if (conn_ == null)
                {
                    MySqlConnection conn = new MySqlConnection(connectionString_);
                    conn.Open();
                    conn_ = conn;
                }
                return conn_;
            }
        }

        string connectionString_;
        MySqlConnection conn_ = null;
    }
}
