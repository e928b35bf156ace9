namespace Sql
{
    /// <summary>
    /// An object whose changes HistoryRecord writes to the history table. Type 0 keeps no history.
    /// </summary>
    public interface HistoryObject
    {
        uint GetHistoryType();
        uint GetHistoryId();
        int GetHistoryRefValue();
        string GetHistoryValue();
    }
}
