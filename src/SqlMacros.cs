using System.Data;

public static class SqlMacros
{
    public static IDbCommand QueryCommand(this string query, IDbConnection conn)
    {
        return DBData.DB.QueryCommand(query, conn, null);
    }

    /// <summary>
    /// The date as a quoted MySQL literal with milliseconds: '2026-12-31 21:05:07.250'.
    /// </summary>
    public static string SqlValue(DTime date)
    {
        return "'" + date.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'";
    }
}
