namespace DBMapper
{
    /// <summary>
    /// A record that knows its own id.
    /// </summary>
    public abstract class BaseIdObject : CMN.DBRecord
    {
        public abstract uint GetId();
    }
}
