/// <summary>
/// An id and a name; a ComboBox shows the name.
/// </summary>
public class KeyItem
{
    public KeyItem(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public int Id { get; private set; }
    public string Name { get; private set; }

    public override string ToString()
    {
        return Name;
    }
}
