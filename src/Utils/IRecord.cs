namespace Utils
{
    /// <summary>
    /// Anything whose members can be read by name.
    /// </summary>
    public interface IRecord
    {
        object get(string member);
    }
}
