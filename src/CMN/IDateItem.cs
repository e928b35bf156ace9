using System;

namespace CMN
{
    /// <summary>
    /// An item that DateItemStorage keeps under its date.
    /// </summary>
    public interface IDateItem
    {
        DateTime Date { get; }
    }
}
