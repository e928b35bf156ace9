/*
 * Opens a MySQL connection from the ENTERPRISE_DB environment variable, loads the users and makes
 * the first one current, then builds a three-row form whose controls DateFieldTable binds to a
 * Person record through its get and set events. Make must run before FillMembers, since the
 * controls it creates are the ones filled. Save writes the person through HistoryRecord.UpdateItem
 * and then reloads every history entry of type 1 into the read-only box, newest text joined by
 * blank lines.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Common;
using MySql.Data.MySqlClient;

/// <summary>
/// Edits one record in a form that DateFieldTable builds; Save writes it to history and shows
/// what the history holds for it.
/// </summary>
static class Program
{
    class Person : Sql.IdObject<Person>
    {
        /// <summary>
        /// IdObject returns 0 here, which keeps no history; 1 must match the type array passed to
        /// DefaultDecoder in the Save handler, or the saved entries would not be listed.
        /// </summary>
        public override uint GetHistoryType() { return 1; }
    }

    static RowLayoutFormat Row(params CellLayoutFormat[] cells)
    {
        RowLayoutFormat row = new RowLayoutFormat();
        row.Cells.AddRange(cells);
        return row;
    }

    [STAThread]
    static void Main()
    {
        MySqlConnection conn = new MySqlConnection(Environment.GetEnvironmentVariable("ENTERPRISE_DB"));
        conn.Open();
        // The host's own sign-in is not rebuilt here: the first user is signed in.
        CMN.User.LoadList(conn, "select id, name from users order by id", CMN.User.Users);
        // With an empty users table Users[0] throws ArgumentOutOfRangeException before any form
        // appears.
        CMN.User.Current = CMN.User.Users[0];

        TableLayoutFormat format = new TableLayoutFormat();
        format.Rows.Add(Row(new CellLayoutFormat { Type = "label", Text = "Name" }, new CellLayoutFormat { Type = "text", Member = "name" }));
        format.Rows.Add(Row(new CellLayoutFormat { Type = "label", Text = "Color" },
            new CellLayoutFormat { Type = "combo", Member = "color", Items = "query:select id, name from dictionary order by id", Mask = "Name" }));
        format.Rows.Add(Row(new CellLayoutFormat { Type = "checkbox", Member = "active", Text = "Active" }, new CellLayoutFormat { Type = "date", Member = "born" }));

        Person person = new Person();
        DateFieldTable table = new DateFieldTable();
        // The four handlers are the only link between the controls and person: reads come from its
        // fields by member name, and edits are written back with set.
        table.GetValueMember += (s, e) => e.Value = person.get(e.Member);
        table.GetDateMember += (s, e) => e.date = person.getDate(e.Member);
        table.SetValueMember += (s, e) => { person.set(e.Member, e.NewValue); e.Cancel = false; };
        table.SetDateMember += (s, e) => { person.set(e.Member, e.NewValue); e.Cancel = false; };

        Form form = new Form { Text = "Person", Width = 480, Height = 360 };
        TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        TextBox history = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        Button save = new Button { Text = "Save", Dock = DockStyle.Bottom };
        table.Make(format, panel, conn);
        table.FillMembers();
        save.Click += delegate
        {
            // The name box is found by its member in MemberIndex and handed to CaptureText before
            // the record is written; the cast holds only because that cell is of type "text".
            table.CaptureText((TextBox)table.MemberIndex["name"]);
            string err = "";
            // A failed update only shows err; the history below is still reloaded.
            if (!HistoryRecord.UpdateItem(person, conn, null, ref err))
                MessageBox.Show(err);
            HistoryRecord.DefaultDecoder decoder = new HistoryRecord.DefaultDecoder(new uint[] { 1 }, "Person");
            HistoryRecord.List_t list = new HistoryRecord.List_t();
            decoder.Load(conn, list, null, null, 0);
            // Each entry is shown as its date and user, then the decoded fields; "\n" becomes
            // "\r\n" because a multiline TextBox breaks lines only on CRLF.
            history.Text = string.Join("\r\n\r\n", list.Select(h => h.DateRecord + " " + h.UserName + "\r\n" + decoder.Text(h).Replace("\n", "\r\n")));
        };
        // WinForms docks controls from the last added to the first, so the top panel and bottom
        // button take their space before the Fill box gets the rest.
        form.Controls.Add(history);
        form.Controls.Add(save);
        form.Controls.Add(panel);
        Application.Run(form);
    }
}
