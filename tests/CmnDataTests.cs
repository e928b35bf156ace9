/*
 * Builds a layout with every cell type, binds DateFieldTable to a Record through its get and set
 * events, and checks three stages: the controls and positions Make creates, the values FillMembers
 * shows, and the set events that user edits raise. DictItem loading, its mapping between ids and
 * combo positions, and KeyItemLoader are checked against a dictionary table whose rows are 1 red,
 * 2 green and 3 blue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CMN;
using Xunit;
using Record = CMN.Record;

public class CmnDataTests
{
    const string Query = "query:select id, name from dictionary order by id";

    /// <summary>
    /// The name defaults to the member, so t.get can find most controls by member; Text is set to
    /// the type.
    /// </summary>
    static CellLayoutFormat Cell(string type, string member, string name = "", string items = "", string mask = "")
    {
        return new CellLayoutFormat { Type = type, Member = member, Name = name == "" ? member : name, Items = items, Mask = mask, Text = type };
    }

    /// <summary>
    /// A layout with every cell type that Make knows, one row per line.
    /// </summary>
    public static TableLayoutFormat EveryCell()
    {
        TableLayoutFormat inner = new TableLayoutFormat();
        inner.Rows.Add(new RowLayoutFormat { Cells = { Cell("text", "inner") } });
        TableLayoutFormat f = new TableLayoutFormat();
        f.Rows.Add(new RowLayoutFormat { Cells = { Cell("label", "", "caption"), Cell("text", "name"), Cell("mask", "phone", mask: "000-0000") } });
        // A radio member "size:N" binds to the field size and is checked when it holds N: size 3
        // checks large, and choosing small reports size=2.
        f.Rows.Add(new RowLayoutFormat { Cells = { Cell("checkbox", "active"), Cell("radio", "size:2", "small"), Cell("radio", "size:3", "large") } });
        f.Rows.Add(new RowLayoutFormat { Cells = { Cell("combo", "color", items: Query, mask: "Name"), Cell("checklist", "tags", items: Query, mask: "Name") } });
        // A charbutton cycles through its Items characters: grade B becomes C on a click.
        f.Rows.Add(new RowLayoutFormat { Cells = { Cell("button", "pick", mask: "..."), Cell("charbutton", "grade", items: "ABC"), Cell("date", "born") } });
        f.Rows.Add(new RowLayoutFormat { Cells = { Cell("listbox", "notes"), Cell("list", "", "plain"), Cell("hinttext", "hint") } });
        // The nested table spans three columns and appears as a GroupBox at column 0 of row 5.
        f.Rows.Add(new RowLayoutFormat { Cells = { new CellLayoutFormat { Type = "table", Name = "box", Table = inner, ColSpan = 3 } } });
        return f;
    }

    [Fact]
    public void DateFieldTableEditsARecord()
    {
        Record rec = Record.Create("name", "Ann", "phone", "555-1234", "active", 1u, "size", 3u, "color", 2u,
            "tags", new List<uint> { 1, 3 }, "pick", "old", "grade", "B", "born", new DTime(new DateTime(2026, 12, 31)),
            "notes", new List<string> { "n1", "n2" }, "hint", "h", "inner", "deep");
        List<string> reported = new List<string>();
        int updates = 0;
        CMN.DateFieldTable t = new CMN.DateFieldTable();
        t.GetValueMember += (s, e) => e.Value = rec.get(e.Member);
        t.GetDateMember += (s, e) => e.date = rec.getDate(e.Member);
        t.GetIdListMember += (s, e) => e.Value = rec.get(e.Member) as List<uint>;
        t.GetItemsMember += (s, e) => e.Items = new List<object> { "h", "i" };
        t.SetValueMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; reported.Add(e.Member + "=" + e.NewValue); };
        t.SetIdListMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; reported.Add(e.Member + "=" + string.Join(",", e.NewValue)); };
        t.SetDateMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; };
        t.ClickButtonMember += (s, e) => { e.NewValue = "clicked"; e.Cancel = false; };
        t.Updated += () => updates++;

        using (Form form = new Form())
        using (var conn = Helpers.Open())
        {
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            Assert.True(t.Make(EveryCell(), panel, conn));
            form.Show();
            // GetControlFromPosition takes the column first, then the row.
            Assert.IsType<Label>(panel.GetControlFromPosition(0, 0));
            Assert.IsType<MaskedTextBox>(panel.GetControlFromPosition(2, 0));
            Assert.IsType<RadioButton>(panel.GetControlFromPosition(2, 1));
            Assert.IsType<Button>(panel.GetControlFromPosition(2, 3));
            Assert.IsType<ListBox>(panel.GetControlFromPosition(1, 4));
            Assert.IsType<GroupBox>(panel.GetControlFromPosition(0, 5));
            ComboBox combo = (ComboBox)t.get("color");
            // The combo starts with an empty item before the three query rows, so position 2 holds
            // id 2 and color 2 selects green.
            Assert.Equal(new[] { "", "red", "green", "blue" }, combo.Items.Cast<DictItem>().Select(i => i.Name));
            CheckedListBox tags = (CheckedListBox)t.get("tags");
            // A checklist has no empty item: ids 1 and 3 are checked at indices 0 and 2.
            Assert.Equal(3, tags.Items.Count);

            Assert.True(t.FillMembers());
            Assert.Equal("Ann", t.get("name").Text);
            Assert.Equal("555-1234", t.get("phone").Text);
            Assert.True(((CheckBox)t.get("active")).Checked);
            Assert.False(((RadioButton)t.get("small")).Checked);
            Assert.True(((RadioButton)t.get("large")).Checked);
            Assert.Equal("green", ((DictItem)combo.SelectedItem).Name);
            Assert.Equal(new[] { 0, 2 }, tags.CheckedIndices.Cast<int>());
            Assert.Equal("old", t.get("pick").Text);
            Assert.Equal("B", t.get("grade").Text);
            // Dates show as MM/dd/yyyy.
            Assert.Equal("12/31/2026", t.get("born").Text);
            Assert.Equal(new object[] { "n1", "n2" }, ((ListBox)t.get("notes")).Items.Cast<object>());
            Assert.Equal("h", t.get("hint").Text);
            Assert.Equal("deep", t.get("inner").Text);

            // Filling raises no set event and no Updated.
            Assert.Empty(reported);
            Assert.Equal(0, updates);
            t.get("name").Text = "Bob";
            // A text change is reported when the box is left, and a masked box also reports on
            // Return key-up.
            Helpers.Fire(t.get("name"), "OnLeave", EventArgs.Empty);
            t.get("phone").Text = "555-9876";
            Helpers.Fire(t.get("phone"), "OnKeyUp", new KeyEventArgs(Keys.Return));
            ((CheckBox)t.get("active")).Checked = false;
            ((RadioButton)t.get("small")).Checked = true;
            // Index 3 is blue, id 3; checking index 1 adds id 2, reported as the whole list 1,2,3.
            combo.SelectedIndex = 3;
            tags.SetItemChecked(1, true);
            ((Button)t.get("pick")).PerformClick();
            ((Button)t.get("grade")).PerformClick();
            // The date button opens AskDate with the current date; the answer is stored through
            // SetDateMember and shown as 02/03/2027.
            Helpers.AnswerDate(() => ((Button)t.get("born")).PerformClick(), d =>
            {
                Assert.Equal(new DateTime(2026, 12, 31), d.Date.Date);
                d.Date = new DTime(new DateTime(2027, 2, 3));
            });
            // Unchecking active reports 0, and the button's handler value "clicked" both reaches
            // the record and becomes the button text.
            Assert.Equal(new[] { "name=Bob", "phone=555-9876", "active=0", "size=2", "color=3", "tags=1,2,3", "pick=clicked", "grade=C" }, reported);
            Assert.Equal(new DateTime(2027, 2, 3), rec.getDate("born").Value);
            Assert.Equal("02/03/2027", t.get("born").Text);
            Assert.Equal("clicked", t.get("pick").Text);
            Assert.Equal(10, updates);

            // A hint list with no GetItemsMember handler still lets the fields after it fill.
            CMN.DateFieldTable bare = new CMN.DateFieldTable();
            bare.GetValueMember += (s, e) => e.Value = rec.get(e.Member);
            TableLayoutFormat two = new TableLayoutFormat();
            two.Rows.Add(new RowLayoutFormat { Cells = { Cell("hinttext", "hint"), Cell("text", "name") } });
            // The panel need not be on a form for Make and FillMembers to succeed.
            Assert.True(bare.Make(two, new TableLayoutPanel(), conn));
            Assert.True(bare.FillMembers());
            Assert.Equal("Bob", bare.get("name").Text);
        }
    }

    [Fact]
    public void DictItemsLoadAndMapToComboPositions()
    {
        DictItem.List_t list = new DictItem.List_t();
        using (var conn = Helpers.Open())
            Assert.True(DictItem.LoadList(conn, "select id, name from dictionary order by id", list));
        DictItem.List_t again = new DictItem.List_t();
        // This overload opens its own connection from the connection string; "id > 1" leaves ids 2
        // and 3.
        Assert.True(DictItem.LoadList(new sql.database(Environment.GetEnvironmentVariable("ENTERPRISE_DB")), "select id, name from dictionary where id > 1", again));
        Assert.Equal(new[] { "red", "green", "blue" }, list.Select(i => i.Name));
        Assert.Equal(new uint[] { 2, 3 }, again.Select(i => i.Id));
        Assert.Same(list[1], DictItem.FindItem(2, list));
        Assert.Equal("blue", DictItem.FindName(3, list));
        // An unknown id gives an empty name rather than null.
        Assert.Equal("", DictItem.FindName(9, list));
        Assert.False(DictItem.LoadList(new sql.database(Environment.GetEnvironmentVariable("ENTERPRISE_DB")), "select nothing from nowhere", again));

        ComboBox combo = new ComboBox();
        // Items that are not DictItem are skipped: the special id 0 is at index 1, so id 3 is at
        // index 4 and an absent id gives -1.
        combo.Items.Add("not an item");
        combo.Items.Add(DictItem.Special(0, ""));
        combo.Items.AddRange(list.ToArray());
        Assert.Equal(4, DictItem.IndexOf(3, combo));
        Assert.Equal(1, DictItem.IndexOf(0, combo));
        Assert.Equal(-1, DictItem.IndexOf(7, combo));
        // IdOf goes from position to id: index 3 is green, id 2, and the plain string at index 0
        // gives 0.
        Assert.Equal(2u, DictItem.IdOf(3, combo));
        Assert.Equal(0u, DictItem.IdOf(0, combo));
    }

    [Fact]
    public void KeyItemLoaderGivesIdsAndNames()
    {
        using (var conn = Helpers.Open())
        {
            // Column names select the id and name; a failing query gives an empty list instead of
            // throwing.
            List<KeyItem> items = KeyItemLoader.Load("select id, name from dictionary order by id", conn, "id", "name");
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.Id));
            Assert.Equal(new[] { "red", "green", "blue" }, items.Select(i => i.ToString()));
            Assert.Empty(KeyItemLoader.Load("select nothing from nowhere", conn, "id", "name"));
        }
    }
}
