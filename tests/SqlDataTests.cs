/*
 * Database-backed tests that need the connection from Helpers.Open. They cover a field table that
 * binds form controls to a record through events, history records that are written, split,
 * searched and decoded, IdObject loading that runs queries while rows are read, and DictItem
 * lookups through the default connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Common;
using DataModel;
using Sql;
using Xunit;

public class SqlDataTests
{
    [Fact]
    public void GlobalDateFieldTableEditsARecord()
    {
        // Create takes alternating member names and values.
        CMN.Record rec = CMN.Record.Create("name", "Ann", "active", 1u, "size", 3u, "color", 2u, "tags", new List<uint> { 1, 3 },
            "pick", "old", "grade", "B", "born", new DTime(new DateTime(2026, 12, 31)), "notes", "n1,n2", "hint", "h", "inner", "deep");
        List<string> reported = new List<string>();
        int updates = 0;
        DateFieldTable t = new DateFieldTable();
        // Every read and write goes through these handlers to rec. The set handlers accept each
        // change by clearing Cancel and log it as member=value, though date changes are not
        // logged.
        t.GetValueMember += (s, e) => e.Value = rec.get(e.Member);
        t.GetDateMember += (s, e) => e.date = rec.getDate(e.Member);
        t.GetIdListMember += (s, e) => e.Value = rec.get(e.Member) as List<uint>;
        t.GetItemsMember += (s, e) => e.Items = new List<object> { "h", "i" };
        t.SetValueMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; reported.Add(e.Member + "=" + e.NewValue); };
        t.SetIdListMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; reported.Add(e.Member + "=" + string.Join(",", e.NewValue)); };
        t.SetDateMember += (s, e) => { rec.set(e.Member, e.NewValue); e.Cancel = false; };
        t.ClickButtonMember += (s, e) => { e.NewValue = "clicked"; e.CancelFieldUpdate = false; };
        t.Updated += () => updates++;

        using (Form form = new Form())
        using (var conn = Helpers.Open())
        {
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            Assert.True(t.Make(CmnDataTests.EveryCell(), panel, conn));
            // AddLastRow appends a seventh row (index 6) sized by percent and holding a GroupBox.
            DateFieldTable.AddLastRow(panel);
            form.Show();
            Assert.Equal(7, panel.RowCount);
            Assert.Equal(SizeType.Percent, panel.RowStyles[6].SizeType);
            Assert.IsType<GroupBox>(panel.GetControlFromPosition(0, 6));
            Assert.IsType<MaskedTextBox>(t.MemberIndex["phone"]);
            // Radio buttons are indexed as member:value, so the small button is also found under
            // size:2.
            Assert.Same(t.get("small"), t.MemberIndex["size:2"]);
            ComboBox combo = (ComboBox)t.get("color");
            // The combo opens with an empty entry, followed by the dictionary names from the
            // database.
            Assert.Equal(new[] { "", "red", "green", "blue" }, combo.Items.Cast<DictItem>().Select(i => i.Name));
            CheckedListBox tags = (CheckedListBox)t.get("tags");

            // Filling reads through the Get handlers. Size 3 checks large, color 2 selects green,
            // and tag ids 1 and 3 check indices 0 and 2, so id n sits at index n-1.
            Assert.True(t.FillMembers());
            Assert.Equal("Ann", t.get("name").Text);
            Assert.True(((CheckBox)t.get("active")).Checked);
            Assert.True(((RadioButton)t.get("large")).Checked);
            Assert.Equal("green", ((DictItem)combo.SelectedItem).Name);
            Assert.Equal(new[] { 0, 2 }, tags.CheckedIndices.Cast<int>());
            Assert.Equal("12/31/2026", t.get("born").Text);
            Assert.Equal(new object[] { "n1", "n2" }, ((ListBox)t.get("notes")).Items.Cast<object>());
            Assert.Equal("deep", t.get("inner").Text);

            // Filling must raise neither set events nor Updated.
            Assert.Empty(reported);
            Assert.Equal(0, updates);
            t.get("name").Text = "Bob";
            // The Return key commits the typed text, while the next edit is committed through
            // CaptureText instead.
            Helpers.Fire(t.get("name"), "OnKeyUp", new KeyEventArgs(Keys.Return));
            t.get("inner").Text = "deeper";
            t.CaptureText((TextBox)t.get("inner"));
            ((CheckBox)t.get("active")).Checked = false;
            ((RadioButton)t.get("small")).PerformClick();
            combo.SelectedIndex = 3;
            // Checking index 1 adds id 2, so the logged list becomes 1,2,3.
            tags.SetItemChecked(1, true);
            ((Button)t.get("pick")).PerformClick();
            ((Button)t.get("grade")).PerformClick();
            // The born date dialog allows an empty value, and checking its single checkbox clears
            // the date, leaving rec's born value null and the field blank.
            Helpers.AnswerDate(() => ((Button)t.get("born")).PerformClick(), d =>
            {
                Assert.True(d.UseEmpty);
                d.Controls.OfType<CheckBox>().Single().Checked = true;
            });
            Assert.Equal(new[] { "name=Bob", "inner=deeper", "active=0", "size=2", "color=3", "tags=1,2,3", "pick=clicked", "grade=C" }, reported);
            Assert.Null(rec.get("born"));
            Assert.Equal("", t.get("born").Text);
            // Updated is expected ten times across these edits.
            Assert.Equal(10, updates);
        }
    }

    /// <summary>
    /// The history type comes from a field, so one class can write history under types 7 and 6.
    /// </summary>
    class Note : IdObject<Note>
    {
        public uint Type = 7;
        public override uint GetHistoryType() { return Type; }
    }

    [Fact]
    public void HistoryKeepsWholeValuesPerObject()
    {
        using (var conn = Helpers.Open())
        {
            CMN.User.Users.Clear();
            Assert.True(CMN.User.LoadList(conn, "select id, name from users", CMN.User.Users));
            CMN.User.Current = CMN.User.Users[0];
            string err = "";
            Note note = new Note();
            // The 503-character value is expected to be written as three rows of type 7, and Load
            // later returns it as one record with the whole value.
            note.set("text", new string('x', 238) + "end" + new string('y', 262));
            Assert.True(HistoryRecord.UpdateItem(note, conn, null, ref err), err);
            Assert.Equal(3L, "select count(*) from history where obj_type=7".QueryCommand(conn).ExecuteScalar());
            // Removal writes a row whose obj_value is null.
            Assert.True(HistoryRecord.RemoveItem(note, conn, null, ref err), err);
            Assert.Equal(DBNull.Value, "select obj_value from history where obj_type=7 order by id desc limit 1".QueryCommand(conn).ExecuteScalar());
            Assert.True(HistoryRecord.UpdateItem(DictItem.Special(5, "x"), conn, null, ref err));
            Assert.True(HistoryRecord.RemoveItem(DictItem.Special(5, "x"), conn, null, ref err));
            // The DictItem update and removal add no rows, so the total stays at the three rows
            // plus the one removal row.
            Assert.Equal(4L, "select count(*) from history".QueryCommand(conn).ExecuteScalar());
            Assert.True(HistoryRecord.UpdateItem(new Note { Type = 6 }, conn, null, ref err), err);
            // An object with no members stores an empty string, not null.
            Assert.Equal("", "select obj_value from history where obj_type=6".QueryCommand(conn).ExecuteScalar());

            HistoryRecord.List_t list = new HistoryRecord.List_t();
            Assert.True(HistoryRecord.Load(conn, 7, 0, null, null, "", list));
            HistoryRecord hr = Assert.Single(list);
            Assert.Equal("text<=>" + new string('x', 238) + "end" + new string('y', 262), hr.getString("obj_value"));
            Assert.Equal("admin", hr.UserName);
            // With no name available for type 7, ObjectTypeName falls back to the number.
            Assert.Equal("7", hr.ObjectTypeName);
            list.Clear();
            // The search text must match inside the rejoined value within the last hour.
            Assert.True(HistoryRecord.Load(conn, 7, 0, 0, new DTime(DateTime.Now.AddHours(-1)), DTime.Now, "xend", list));
            Assert.Single(list);
            list.Clear();
            Assert.True(HistoryRecord.Load(conn, 7, 0, null, null, "nowhere", list));
            Assert.Empty(list);
            Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 1, 1, "name<=>Ann<;>age<=>31", 0));
            Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 2, 1, "name<=>Bob<;>age<=>40", 0));
            Assert.True(HistoryRecord.Load(conn, 1, 0, null, null, "userrecord", list));
            // userrecord matches no loaded record.
            Assert.Empty(list);
            Assert.True(HistoryRecord.Load(conn, 1, 0, null, null, "Bob", list));
            Assert.Equal(2u, Assert.Single(list).ObjectId);
            list.Clear();
            Assert.True(HistoryRecord.Load(conn, 1, 0, null, null, "", list));
            Assert.Equal(2, list.Count);

            Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 4, 9, "b<=>2", 0));
            // The pause gives the type-8 row a later time than the type-9 row, so the decoder is
            // expected to list 9 before 8.
            System.Threading.Thread.Sleep(300);
            Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 4, 8, "a<=>1<;>c<=>3", 0));
            HistoryRecord.DefaultDecoder decoder = new HistoryRecord.DefaultDecoder(new uint[] { 8, 9 }, "both");
            list.Clear();
            Assert.True(decoder.Load(conn, list, null, null, 4));
            Assert.Equal(new uint[] { 9, 8 }, list.Select(h => h.ObjectType));
            // Text puts the id first and then each stored pair on its own line as name: value.
            Assert.Equal("id: 4\na: 1\nc: 3", decoder.Text(list[1]));
            Assert.Equal("both", decoder.Title);
        }
    }

    class Loaded : IdObject<Loaded>
    {
        public long Count;
        /// <summary>
        /// InitMembers runs a query for each loaded item on the same connection that is reading the
        /// rows.
        /// </summary>
        public override bool InitMembers(IDbConnection conn, IDbTransaction tran)
        {
            Count = (long)"select count(*) from dictionary".QueryCommand(conn).ExecuteScalar();
            return true;
        }
        /// <summary>
        /// Inserts go to a table named missing, which the test uses to make DBCreate fail.
        /// </summary>
        protected override string DBTable() { return "missing"; }
    }

    [Fact]
    public void LoadedItemsMayQueryAndFailedInsertsSayWhy()
    {
        using (var conn = Helpers.Open())
        {
            Loaded.List_t list = new Loaded.List_t();
            Assert.True(Loaded.LoadList("select id, name from dictionary order by id".QueryCommand(conn), list));
            Assert.Equal(new uint[] { 1, 2, 3 }, list.Select(l => l.Id));
            // Each of the three loaded items ran its own count query and got 3.
            Assert.All(list, l => Assert.Equal(3L, l.Count));
            string err = "";
            Assert.False(list[0].DBCreate(conn, null, ref err));
            // The error text is expected to name the failing table.
            Assert.Contains("missing", err);
        }
    }

    [Fact]
    public void DataModelDictItemsLoadThroughTheDefaultConnection()
    {
        using (var conn = Helpers.Open())
        {
            // The string overload of LoadList uses this static connection.
            Sql.Sql.Connection = conn;
            DictItem.List_t list = new DictItem.List_t();
            Assert.True(DictItem.LoadList("select id, name from dictionary order by id", list));
            Assert.Equal(new[] { "red", "green", "blue" }, list.Select(i => i.Name));
            Assert.Same(list[2], DictItem.FindItem(3, list));
            Assert.Equal("green", DictItem.FindName(2, list));
            Assert.Equal("", DictItem.FindName(4, list));
            // A query without a name column fails and leaves the three loaded items in place.
            Assert.False(DictItem.LoadList("select id from dictionary", list));
            Assert.Equal(3, list.Count);

            ComboBox combo = new ComboBox();
            // The special item takes index 0, so dictionary id 2 sits at index 2. IndexOf returns
            // -1 for an absent id, and IdOf reads the id at a given index.
            combo.Items.Add(DictItem.Special(0, ""));
            combo.Items.AddRange(list.ToArray());
            Assert.Equal(2, DictItem.IndexOf(2, combo));
            Assert.Equal(-1, DictItem.IndexOf(9, combo));
            Assert.Equal(3u, DictItem.IdOf(3, combo));
        }
    }
}
