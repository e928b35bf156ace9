using System.Collections.Generic;

/// <summary>
/// The layout that DateFieldTable.Make turns into controls: rows of cells, left to right.
/// </summary>
public class TableLayoutFormat
{
    public List<RowLayoutFormat> Rows = new List<RowLayoutFormat>();
}

public class RowLayoutFormat
{
    public List<CellLayoutFormat> Cells = new List<CellLayoutFormat>();
}

/// <summary>
/// One cell: Type picks the control and Member the value it is bound to. Items is either the
/// characters of a charbutton or "query:" followed by the SQL that fills a combo or checklist.
/// </summary>
public class CellLayoutFormat
{
    public string Type = "";
    public string Member = "";
    public string Name = "";
    public string Text = "";
    public string Align = "";
    public string Style = "";
    public string Mask = "";
    public string Key = "";
    public string Items = "";
    public string Autosize = "";
    public int Length = 0;
    public int Width = 0;
    public int Height = 0;
    public int ColSpan = 1;
    public int RowSpan = 1;
    /// <summary>
    /// The nested layout of a cell of type "table".
    /// </summary>
    public TableLayoutFormat Table = null;
}
