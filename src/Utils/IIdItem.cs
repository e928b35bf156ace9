namespace Utils
{
    /// <summary>
    /// An item known by its id, as the checklists of DateFieldTable hold them.
    /// </summary>
    public interface IIdItem
    {
        uint Id { get; }
    }
}
