/*
 * Builds a grid of Windows Forms controls from a table layout description and binds each control
 * to a named member through events, without storing the member values itself. Make walks the rows
 * and cells, creates one control per known cell type, tags it with its cell format and records it
 * in the control list and in the name and member indexes; nested tables recurse into an inner
 * panel. FillMembers later asks the host for each member's value through the Get events and writes
 * it into the matching control, with a flag that keeps the change handlers quiet. User edits go
 * back out through the Set events followed by Updated, and some handlers then refill dependent
 * members by prefix. Make must run before FillMembers, because only controls that were registered
 * are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sql;
using System.Drawing;
using System.Data;
using Utils.Dialog;
using DBMapper;
using DataModel;

public class DateFieldTable
{
    public DateFieldTable()
	{
	}

    /// <summary>
    /// Filled by DateButton_Click after the date dialog returns OK; a SetDateMember handler stores
    /// NewValue and clears Cancel so the button is redrawn from NewValue, which the handler may
    /// also replace before returning.
    /// </summary>
    public class SetDateArgs : EventArgs
    {
        public string Member;
        public DTime NewValue;
        /// <summary>
        /// Starting true means the table leaves its control as it was unless a handler sets Cancel
        /// to false; with no handler attached the control is never redrawn from the new value.
        /// </summary>
        public bool Cancel = true;
    }

    /// <summary>
    /// A GetDateMember handler fills date and may set type; DateButton_Click turns on the dialog's
    /// UseEmpty when type is left null or is DTime, and opens the dialog at DTime.Now when date
    /// stays null.
    /// </summary>
    public class GetDateArgs : EventArgs
    {
        public Type type;
        public string Member = "";
        public DTime date = null;
    }
    public class GetTextArgs : EventArgs { public string Member=""; public string Text = ""; }
    /// <summary>
    /// NewValue carries a string from text, masked and hint fields and char buttons, a UInt32 from
    /// check boxes and radio buttons, the result of DictItem.IdOf from combos, and the click
    /// handler's value from buttons and list boxes.
    /// </summary>
    public class SetValueArgs : EventArgs
    {
        public string Member;
        public object NewValue;
        public bool Cancel = true;
    }
    /// <summary>
    /// NewValue lists the ids of the checked BaseIdObject items in list order; checked items of any
    /// other type are left out.
    /// </summary>
    public class SetIdListArgs : EventArgs
    {
        public string Member;
        public List<UInt32> NewValue = new List<uint>();
        /// <summary>
        /// Only a handler that clears Cancel makes CheckList_ItemCheck refill the members that
        /// start with Member followed by a dot.
        /// </summary>
        public bool Cancel = true;
    }
    /// <summary>
    /// Items becomes the DataSource of a checked list whose cell has no Items text, and of a
    /// hint-text combo after an empty entry is put at its front.
    /// </summary>
    public class GetItemsArgs : EventArgs
    {
        public string Member = "";
        public List<Object> Items = new List<Object>();
    }
    /// <summary>
    /// Value left null is shown as a blank, an unchecked box or radio button, an empty list, or
    /// combo id 0, depending on the control type.
    /// </summary>
    public class GetValueArgs : EventArgs
    {
        public string Member = "";
        public Object Value = null;
    }
    /// <summary>
    /// FillCheckedListBox checks exactly the items whose id is in Value and unchecks every other
    /// BaseIdObject item, so an empty list clears the whole list.
    /// </summary>
    public class GetIdListArgs : EventArgs
    {
        public string Member = "";
        public List<UInt32> Value = new List<uint>();
    }
    /// <summary>
    /// CancelFieldUpdate starts true, so by default a click only raises ClickButtonMember; clearing
    /// it passes NewValue on to SetValueMember, and RefreshValue makes the control be refilled from
    /// a fresh GetValueMember call instead of from NewValue.
    /// </summary>
    public class ClickButtonArgs : EventArgs
    {
        public string Member;
        public Object NewValue;
        public bool CancelFieldUpdate = true;
        public bool RefreshValue = false;
    }
    public delegate void SetDateEvent(object sender, SetDateArgs e);
    public delegate void GetDateEvent(object sender, GetDateArgs e);
    public delegate void GetTextEvent(object sender, GetTextArgs e);
    public delegate void SetValueEvent(object sender, SetValueArgs e);
    public delegate void SetIdListEvent(object sender, SetIdListArgs e);
    public delegate void GetItemsEvent(object sender, GetItemsArgs e);
    public delegate void GetValueEvent(object sender, GetValueArgs e);
    public delegate void GetIdListEvent(object sender, GetIdListArgs e);
    public delegate void ClickButton(object sender, ClickButtonArgs e);
    public delegate void UpdatedEventType();

    /// <summary>
    /// Last text each TextBox was filled with or reported as, so TextField_Changed can skip a Leave
    /// that changed nothing.
    /// </summary>
    private Dictionary<TextBox, string> textboxValues_ = new Dictionary<TextBox, string>();
    private Dictionary<ComboBox, object> comboValues_ = new Dictionary<ComboBox, object>();

    /// <summary>
    /// Returns an empty string for a text box that was never filled or reported, so an empty result
    /// does not tell that case apart from an empty recorded text.
    /// </summary>
    public string OldTextValue(TextBox te)
    {
        return textboxValues_.ContainsKey(te) ? textboxValues_[te] : "";
    }

    /// <summary>
    /// Maps each non-empty member to its control; a later cell with the same member replaces the
    /// earlier entry, unlike namedControls_, which keeps the first.
    /// </summary>
    private Dictionary<string, Control> memberIndex_ = new Dictionary<string, Control>();
    public Dictionary<string, Control> MemberIndex { get { return memberIndex_; } }
    /// <summary>
    /// Raised right after each SetDate, SetValue, SetIdList or ClickButton handler runs, and not at
    /// all when that event has no handler.
    /// </summary>
    public event UpdatedEventType Updated;
    /// <summary>
    /// Make reads ReadOnly while building each control to decide whether change handlers are
    /// hooked; the date, button and char button click handlers also check it at click time, but the
    /// other handlers do not.
    /// </summary>
    private bool ro = false;
    // Set while FillMembers loads values, so the change handlers do not report them as edits.
    private bool filling_ = false;
    public bool ReadOnly { get { return ro; } set { ro = value; } }

    public event SetDateEvent SetDateMember;
    public event GetDateEvent GetDateMember;
    public event GetTextEvent GetTextMember;
    public event GetValueEvent GetValueMember;
    public event GetIdListEvent GetIdListMember;
    public event GetItemsEvent GetItemsMember;
    public event SetValueEvent SetValueMember;
    public event SetIdListEvent SetIdListMember;
    public event GetValueEvent GetComboIndex;
    public event ClickButton ClickButtonMember;

    /// <summary>
    /// Name to control; set keeps the first control registered under a name and ignores later ones
    /// with the same name.
    /// </summary>
    Dictionary<string, Control> namedControls_ = new Dictionary<string, Control>();
    /// <summary>
    /// Every control registered through set, in order, including the inner panels of nested tables;
    /// FillMembers and GetControls walk it and skip controls whose Tag is not a CellLayoutFormat.
    /// </summary>
    List<Control> controls_ = new List<Control>();

    /// <summary>
    /// A null date gives an empty caption; the slashes in the custom format string are replaced by
    /// the current culture's date separator.
    /// </summary>
    void FillDateButton(DTime date, Button b)
    {
        b.Text = (date == null) ? "" : date.Date.ToString("MM/dd/yyyy");
    }
    /// <summary>
    /// Replaces every item with the strings ObjectToList gives, so an unsupported value type leaves
    /// the list empty.
    /// </summary>
    void FillListBox(Object value, ListBox b)
    {
        b.Items.Clear();
        b.Items.AddRange(ObjectToList(value).ToArray());
    }

    /// <summary>
    /// Only BaseIdObject items are touched: each is checked when its id is in value and unchecked
    /// otherwise, and a null value unchecks them all. SetItemChecked raises ItemCheck, which
    /// CheckList_ItemCheck ignores while filling_ is set.
    /// </summary>
    void FillCheckedListBox(List<uint> value, CheckedListBox b)
    {
        for (int i = 0; i < b.Items.Count; i++)
        {
            BaseIdObject obj = b.Items[i] as BaseIdObject;
            if (obj != null)
            {
                b.SetItemChecked(i, value != null && value.Contains(obj.GetId()));
            }

        }
    }
    void FillButtonText(Object value, Button b)
    {
        b.Text = ObjectToText(value);
    }

    /// <summary>
    /// Records the shown text in textboxValues_, so a later Leave without edits is not reported as
    /// a change.
    /// </summary>
    void FillText(Object value, TextBox te)
    {
        te.Text = ObjectToText(value);
        textboxValues_[te] = te.Text;
    }

    /// <summary>
    /// Clears the selection before setting the text, so the shown text need not match any item in
    /// the list.
    /// </summary>
    void FillText(Object value, ComboBox te)
    {
        te.SelectedItem = null;
        te.Text = ObjectToText(value);

    }

    /// <summary>
    /// Accepts only an exact List&lt;string&gt;, string array or string; a string is split on
    /// commas with empty pieces dropped, so "a,,b" gives two items, and null or any other type
    /// gives an empty list. A List&lt;string&gt; is returned as the same instance.
    /// </summary>
    List<string> ObjectToList(object value)
    {
        List<string> result = new List<string>();
        if (value != null)
        {
            if (value.GetType() == typeof(List<string>))
            {
                result = value as List<string>;
            }
            else if (value.GetType() == typeof(string[]))
            {
                result = new List<string>(value as string[]);
            }
            else if (value.GetType() == typeof(string))
            {
                result = new List<string>((value as string).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            }
        }
        return result;
    }

    /// <summary>
    /// Types are matched exactly, so a subclass of DTime falls through to Convert.ToString. An int
    /// zero gives "0", while a UInt32 zero gives an empty string and a UInt32 of 42 gives "42";
    /// null gives an empty string.
    /// </summary>
    string ObjectToText(object value)
    {
        string text = "";
        if (value == null)
        {
            text = "";
        }
        else if (value.GetType() == typeof(DTime))
        {
            text = DTime.ToMMddyyyy(value as DTime, "/");
        }
        else if (value.GetType() == typeof(int))
        {
            text = Convert.ToInt32(value).ToString();
        }
        else if (value.GetType() == typeof(UInt32))
        {
            UInt32 i32 = Convert.ToUInt32(value);
            text = (i32 > 0) ? Convert.ToString(i32) : "";
        }
        else
        {
            text = Convert.ToString(value);
        }
        return text;
    }

    /// <summary>
    /// Handles only buttons whose cell type is "date" with a non-empty member: it reads the current
    /// date through GetDateMember, shows an AskDate dialog, and on OK raises SetDateMember with the
    /// chosen date.
    /// </summary>
    void DateButton_Click(object sender, EventArgs e)
    {
        if (ReadOnly) return;
        Button b = sender as Button;
        if (b != null)
        {
            CellLayoutFormat format = b.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member.Length > 0 && format.Type == "date")
                {
                    // get the date
                    GetDateArgs ga = new GetDateArgs();
                    ga.Member = format.Member;
                    if (GetDateMember != null)
                    {
                        GetDateMember(this, ga);
                    }
                    // ask for a new one
                    AskDate askDate = new AskDate();
                    if (ga.type == typeof(DTime) || ga.type == null)
                    {
                        askDate.UseEmpty = true;
                    }
                    if (ga.date == null)
                    {
                        askDate.Date = DTime.Now;
                    }
                    else
                    {
                        askDate.Date = ga.date;
                    }
                    if (askDate.ShowDialog() == DialogResult.OK)
                    {
                        // set the date to the new
                        SetDateArgs sa = new SetDateArgs();
                        sa.Member = format.Member;
                        sa.NewValue = askDate.Date;
                        if (SetDateMember != null)
                        {
                            SetDateMember(this, sa);
                            if (Updated != null) Updated();
                        }
                        if (sa.Cancel == false)
                        {
                            // update the button
                            FillDateButton(sa.NewValue, b);
                        }
                    }
                }

            }
        }

    }

    /// <summary>
    /// Null controls are ignored; the same control can be added twice, and FillMembers then fills
    /// it twice.
    /// </summary>
    public void set(Control c)
    {
        if (c != null)
        {
            controls_.Add(c);
        }
    }
    /// <summary>
    /// The name is registered only when it is non-empty, not yet used and the control is not null;
    /// the control still goes into the list either way through set(Control).
    /// </summary>
    public void set(string name, Control c)
    {
        if (name.Length > 0 && c != null && !namedControls_.ContainsKey(name))
        {
            namedControls_.Add(name, c);
        }
        set(c);
    }
    /// <summary>
    /// Returns null for an unknown name; for a nested table cell the name gives the inner panel,
    /// because Make registers the panel before the group box.
    /// </summary>
    public Control get(string key)
    {
        if (namedControls_.ContainsKey(key))
            return namedControls_[key];
        else
            return null;
    }
    /// <summary>
    /// An empty prefix returns every control tagged with a cell format; otherwise the member must
    /// start with startWith, so "addr" also matches "address".
    /// </summary>
    public List<Control> GetControls(string startWith)
    {
        List<Control> result = new List<Control>();
        foreach (Control c in controls_)
        {
            CellLayoutFormat format = c.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (startWith == "" || format.Member.StartsWith(startWith))
                {
                    result.Add(c);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same as passing an empty prefix: every registered control with a member is refilled.
    /// </summary>
    public bool FillMembers()
    {
        return FillMembers("");
    }
    /// <summary>
    /// For each registered control whose member passes the prefix filter, asks the host for the
    /// value through the event that suits the cell type and writes it into the control. A type
    /// string with no matching branch leaves the control as it is. Always returns true.
    /// </summary>
    public bool FillMembers(string startWith)
    {
        filling_ = true;
        foreach (Control c in controls_)
        {
            CellLayoutFormat format = c.Tag as CellLayoutFormat;
            if (format != null)
            {
                // A failure on one control (a wrong cast or a bad radio suffix) is dropped, and
                // filling continues with the next control.
                try
                {
                    // Cells without a member, such as labels and tables, are skipped; with the
                    // prefix "addr." a member "addr.city" is refilled but "addr" itself is not.
                    if (format.Member.Length > 0)
                    {

                        // filter tree
                        if (startWith.Length > 0 && format.Member.StartsWith(startWith) == false)
                        {
                            continue;
                        }
                        if (format.Type == "checklist")
                        {
                            CheckedListBox check = c as CheckedListBox;
                            // A cell without Items text gets its entries from GetItemsMember;
                            // cells filled by a query in Make keep their items, and in both cases
                            // the checked state then comes from GetIdListMember.
                            if (format.Items == "")
                            {
                                GetItemsArgs ga = new GetItemsArgs();
                                ga.Member = format.Member;
                                if (GetItemsMember != null)
                                    GetItemsMember(this, ga);
                                check.DataSource = ga.Items;
                                if (format.Mask.Length > 0)
                                    check.DisplayMember = format.Mask;
                            }
                            GetIdListArgs ga2 = new GetIdListArgs();
                            ga2.Member = format.Member;
                            if (GetIdListMember != null) GetIdListMember(this, ga2);
                            FillCheckedListBox(ga2.Value, check);
                        }
                        else if (format.Type == "listbox")
                        {
                            // The value is turned into strings by ObjectToList, so a
                            // comma-separated string fills one line per piece.
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null)
                                GetValueMember(this, ga);

                            ListBox list = c as ListBox;
                            FillListBox(ga.Value, list);
                        }
                        else if (format.Type == "date")
                        {
                            GetDateArgs ga = new GetDateArgs();
                            ga.Member = format.Member;
                            if (GetDateMember != null) GetDateMember(this, ga);
                            FillDateButton(ga.date, c as Button);
                        }
                        else if (format.Type == "charbutton")
                        {
                            // A null value shows a single space, the blank state that
                            // CharButton_Click cycles from; a value that is not a string throws
                            // and the control is skipped.
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            (c as Button).Text = (ga.Value == null) ? " " : (string)ga.Value;
                        }
                        else if (format.Type == "button")
                        {
                            // ObjectToText decides the caption, so a UInt32 zero gives an empty
                            // button.
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            Button b = c as Button;
                            FillButtonText(ga.Value, b);
                        }
                        else if (format.Type == "hinttext")
                        {
                            ComboBox combo = c as ComboBox;
                            GetItemsArgs ga = new GetItemsArgs();
                            ga.Member = format.Member;
                            if (GetItemsMember != null) GetItemsMember(this, ga);
                            // An empty entry is put at the front unless the first item is already
                            // that same empty string object, so the list always starts with a
                            // blank choice.
                            if (ga.Items.Count == 0 || ga.Items[0] != ((object)""))
                            {
                                ga.Items.Insert(0, "");
                            }
                            combo.DataSource = ga.Items;
                            GetValueArgs ga2 = new GetValueArgs();
                            ga2.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga2);
                            FillText(ga2.Value, combo);
                        }
                        else if (format.Type == "text")
                        {
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            TextBox te = c as TextBox;
                            FillText(ga.Value, te);
                        }
                        else if (format.Type == "mask")
                        {
                            // The value must be a string or null; any other type throws on the
                            // cast and the control is skipped.
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            MaskedTextBox te = c as MaskedTextBox;
                            te.Text = (ga.Value == null) ? "" : (string)ga.Value;
                        }
                        else if (format.Type == "combo")
                        {
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            ComboBox combo = c as ComboBox;
                            // A null value is looked up as id 0, and the index DictItem.IndexOf
                            // returns for the id becomes the selected index.
                            UInt32 comboId = ga.Value == null ? 0 : Convert.ToUInt32(ga.Value);
                            Int32 idx = DataModel.DictItem.IndexOf(comboId, combo);
                            combo.SelectedIndex = idx;
                        }
                        else if (format.Type == "radio")
                        {
                            GetValueArgs ga = new GetValueArgs();
                            //name
                            String mem = format.Member;
                            // A member such as "size:3" is split into the member "size" and the
                            // value 3 this radio button stands for; without a colon the value is
                            // 1.
                            UInt32 val = 1;
                            if (mem.Contains(":"))
                            {
                                val = Convert.ToUInt32(mem.Substring(mem.IndexOf(":") + 1));
                                mem = mem.Substring(0, mem.IndexOf(":"));
                            }
                            ga.Member = mem;
                            // Here the radio button itself is the sender, unlike the other
                            // branches, which pass the table.
                            if (GetValueMember != null) GetValueMember(c, ga);
                            RadioButton radio = c as RadioButton;
                            // A Boolean sets the check directly; anything else is converted to
                            // UInt32 and checks the button only when it equals the button's own
                            // value, so for "size:3" a value of 3 checks it and 2 clears it.
                            if (ga.Value == null)
                            {
                                radio.Checked = false;
                            }
                            else if (ga.Value.GetType() == typeof(Boolean))
                            {
                                radio.Checked = (Boolean)ga.Value;
                            }
                            else
                            {
                                radio.Checked = (Convert.ToUInt32(ga.Value) == val);
                            }

                        }
                        else if (format.Type == "checkbox")
                        {

                            // For numbers only the value 1 checks the box: UInt32 and Int32 are
                            // compared directly and other types by their text, so 2 leaves it
                            // unchecked.
                            GetValueArgs ga = new GetValueArgs();
                            ga.Member = format.Member;
                            if (GetValueMember != null) GetValueMember(this, ga);
                            CheckBox check = c as CheckBox;
                            if (ga.Value == null)
                            {
                                check.Checked = false;
                            }
                            else if (ga.Value.GetType() == typeof(Boolean))
                            {
                                check.Checked = (Boolean)ga.Value;
                            }
                            else if (ga.Value.GetType() == typeof(UInt32))
                            {
                                check.Checked = ((UInt32)ga.Value == 1);
                            }
                            else if (ga.Value.GetType() == typeof(Int32))
                            {
                                check.Checked = (Convert.ToInt32(ga.Value) == 1);
                            }
                            else
                            {
                                // Other types, such as a long or a byte, are checked when they read as 1.
                                check.Checked = (ga.Value.ToString() == "1");
                            }

                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        // Reached after every control is done; exceptions are caught per control inside the loop,
        // so a failing control does not leave the flag set.
        filling_ = false;
        return true;
    }
    /// <summary>
    /// Creates a control for each cell and places it at the running column c and row r, growing the
    /// grid to cover spans; cells whose Items is a query load their entries through conn. Returns
    /// false only when a nested table's build returns false.
    /// </summary>
    public bool Make(TableLayoutFormat format, TableLayoutPanel layout, IDbConnection conn)
    {
        int r = 0;
        layout.Padding = new Padding(0);
        foreach (RowLayoutFormat row in format.Rows)
        {
            int c = 0;
            foreach (CellLayoutFormat cell in row.Cells)
            {
                // The grid grows to fit each span: a cell at column 2 with ColSpan 2 makes
                // ColumnCount at least 4, and rows are grown the same way.
                if (layout.ColumnCount < c + cell.ColSpan)
                {
                    layout.ColumnCount = c + cell.ColSpan;
                }
                if (layout.RowCount < r + cell.RowSpan)
                {
                    layout.RowCount = r + cell.RowSpan;
                }
                // Row styles are added until there is one per row, so RowStyles[r] exists before
                // it is set to AutoSize.
                while (layout.RowStyles.Count < layout.RowCount)
                    layout.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.AutoSize));
                layout.RowStyles[r].SizeType = SizeType.AutoSize;
                Control control = null;
                // Style is tested by substring, so "readonly" anywhere in it makes the cell
                // read-only, and the table-wide ReadOnly does the same for every cell; "multi",
                // "onecol" and "hidden" are tested the same way below.
                bool isreadonly = cell.Style.Contains("readonly") || ReadOnly;
                // The type is lowercased for this switch; an unknown type creates no control but
                // still moves the column on by its span.
                switch (cell.Type.ToLower())
                {
                    case "label":
                        Label label = new Label();
                        label.Text = cell.Text;
                        label.Dock = DockStyle.Fill;
                        label.AutoSize = true;
                        label.TextAlign = ContentAlignment.MiddleLeft;
                        control = label;
                        if (cell.Align == "center")
                        {
                            label.TextAlign = ContentAlignment.MiddleCenter;
                        }
                        else if (cell.Align == "right")
                        {
                            label.TextAlign = ContentAlignment.MiddleRight;
                        }
                        break;
                    case "list":
                        ListBox list = new ListBox();
                        list.Dock = DockStyle.Fill;
                        control = list;
                        if (isreadonly) list.BackColor = Color.AliceBlue;
                        break;
                    case "hinttext":
                        ComboBox combo = new ComboBox();
                        combo.DropDownStyle = ComboBoxStyle.DropDown;
                        combo.Dock = DockStyle.Fill;
                        control = combo;
                        if (cell.Length > 0)
                        {
                            combo.MaxLength = cell.Length;
                        }
                        // A read-only hint combo is disabled; otherwise its text is reported on
                        // Leave and on Return, and only when the cell has a member.
                        if (isreadonly)
                        {
                            combo.Enabled = false;
                            combo.BackColor = Color.AliceBlue;
                        }
                        else if (cell.Member.Length > 0)
                        {
                            if (isreadonly == false)
                            {
                                combo.Leave += new EventHandler(TextField_Changed);
                                combo.KeyUp += new KeyEventHandler(TextField_KeyUp);
                            }
                        }
                        break;
                    case "text":
                        TextBox text = new TextBox();
                        text.Dock = DockStyle.Fill;
                        control = text;
                        if (cell.Length > 0)
                        {
                            text.MaxLength = cell.Length;
                        }
                        if (cell.Style.Contains("multi"))
                        {
                            text.Multiline = true;
                        }
                        // Edits are reported on Leave and on Return, and only for cells with a
                        // member.
                        if (isreadonly)
                        {
                            text.ReadOnly = true;
                            text.BackColor = Color.AliceBlue;
                        }
                        else if (cell.Member.Length > 0)
                        {
                            if (isreadonly == false)
                            {
                                text.Leave += new EventHandler(TextField_Changed);
                                text.KeyUp += new KeyEventHandler(TextField_KeyUp);
                            }
                        }
                        break;
                    case "mask":
                        MaskedTextBox mask = new MaskedTextBox();
                        mask.Mask = cell.Mask;
                        mask.Dock = DockStyle.Fill;
                        control = mask;
                        if (cell.Length > 0)
                        {
                            mask.MaxLength = (cell.Length);
                        }
                        if (isreadonly)
                        {
                            mask.ReadOnly = true;
                            mask.BackColor = Color.AliceBlue;
                        }
                        else if (cell.Member.Length > 0)
                        {
                            if (isreadonly == false)
                            {
                                mask.Leave += new EventHandler(MaskedTextField_Changed);
                                mask.KeyUp += new KeyEventHandler(MaskedTextField_KeyUp);
                            }
                        }
                        break;
                    case "checkbox":
                        CheckBox checkbox = new CheckBox();
                        checkbox.Dock = DockStyle.Fill;
                        checkbox.Text = cell.Text;
                        checkbox.AutoSize = true;
                        control = checkbox;
                        // Unlike the text cells, the change handler is hooked even when the cell
                        // has no member.
                        if (isreadonly)
                        {
                            checkbox.Enabled = false;
                            checkbox.BackColor = Color.AliceBlue;
                        }
                        else
                            checkbox.CheckedChanged += new EventHandler(Checkbox_Changed);
                        break;
                    case "radio":
                        RadioButton rb = new RadioButton();
                        rb.Dock = DockStyle.Fill;
                        rb.Text = cell.Text;
                        rb.AutoSize = true;
                        control = rb;
                        // Click is hooked, so only the button the user clicked reports its value,
                        // and RadioButton_Changed sends only when it is checked.
                        if (isreadonly)
                        {
                            rb.Enabled = false;
                            rb.BackColor = Color.AliceBlue;
                        }
                        else
                            rb.Click += new EventHandler(RadioButton_Changed);
                        break;
                    case "checklist":
                        CheckedListBox check = new CheckedListBox();
                        check.MultiColumn = true;
                        check.Dock = DockStyle.Fill;
                        control = check;
                        // Multi-column unless the style contains "onecol"; Key and Mask become the
                        // value and display members.
                        if (cell.Style.Contains("onecol")) check.MultiColumn = false;
                        if (cell.Key.Length > 0) check.ValueMember = cell.Key;
                        if (cell.Mask.Length > 0) check.DisplayMember = cell.Mask;
                        if (cell.Member.Length > 0)
                        {
                            if (!isreadonly)
                            {
                                check.ItemCheck += new ItemCheckEventHandler(this.CheckList_ItemCheck);
                            }
                            else
                            {
                                check.Enabled = false;
                                check.BackColor = Color.AliceBlue;
                            }
                        }
                        if (cell.Items.Length > 0)
                        {
                            // Only Items text that starts with "query:" is used: the rest after
                            // that six-character prefix goes to SqlMacros.QueryCommand with conn,
                            // and the loaded DictItem rows become the items.
                            if (cell.Items.StartsWith("query:") == true)
                            {
                                // parse query, make formatted for current drop down/values
                                string query = cell.Items.Substring(6);
                                BaseObject<DictItem>.List_t items = new BaseObject<DictItem>.List_t();
                                BaseObject<DictItem>.LoadList(SqlMacros.QueryCommand(query, conn), items);
                                check.Items.AddRange(items.ToArray());
                            }
                        }
                        break;
                    case "combo":
                        combo = new ComboBox();
                        combo.DropDownStyle = ComboBoxStyle.DropDownList;
                        combo.Dock = DockStyle.Fill;
                        control = combo;
                        if (cell.Key.Length > 0)
                            combo.ValueMember = cell.Key;
                        if (cell.Mask.Length > 0)
                            combo.DisplayMember = cell.Mask;
                        if (cell.Member.Length > 0)
                        {
                            if (!isreadonly)
                            {
                                combo.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
                            }
                            else
                            {
                                combo.Enabled = false;
                                combo.BackColor = Color.AliceBlue;
                            }
                        }
                        if (cell.Items.Length > 0)
                        {
                            if (cell.Items.StartsWith("query:") == true)
                            {
                                // parse query, make formatted for current drop down/values
                                string query = cell.Items.Substring(6);
                                BaseObject<DictItem>.List_t items = new BaseObject<DictItem>.List_t();
                                // A spacer built from id 0 and empty text is added before the
                                // loaded rows, so index 0 holds the spacer rather than a query
                                // row.
                                DictItem spacer = DictItem.Special(0, "");
                                items.Add(spacer);
                                BaseObject<DictItem>.LoadList(SqlMacros.QueryCommand(query, conn), items);
                                combo.Items.AddRange(items.ToArray());
                            }
                        }
                        break;
                    case "listbox":
                        list = new ListBox();
                        list.Dock = DockStyle.Fill;
                        control = list;
                        if (cell.Key.Length > 0)
                            list.ValueMember = cell.Key;
                        if (cell.Mask.Length > 0)
                            list.DisplayMember = cell.Mask;
                        if (cell.Member.Length > 0)
                        {
                            if (!isreadonly)
                            {
                                // A double click on a list box goes through Button_Click, the same
                                // path as a button, so ClickButtonMember decides its new contents.
                                list.DoubleClick += new EventHandler(Button_Click);
                            }
                            else
                            {
                                list.BackColor = Color.AliceBlue;
                            }
                        }
                        break;
                    case "table":
                        GroupBox group = new GroupBox();
                        group.Dock = DockStyle.Fill;
                        group.AutoSize = true;
                        group.Padding = new Padding(5,0,5,5);
                        TableLayoutPanel panel = new TableLayoutPanel();
                        group.Controls.Add(panel);
                        panel.Dock = DockStyle.Fill;
                        panel.AutoSize = true;
                        if (cell.Mask.Length > 0)
                        {
                            group.Text = cell.Mask;
                        }
                        set(cell.Name,panel);
                        // The inner panel was registered under the cell's name just above, so the
                        // group box registered below with the same name only enters the control
                        // list, and get returns the panel.
                        control = group;
                        if (cell.Autosize.Length > 0)
                        {
                            group.AutoSize = true;
                            if (cell.Autosize == "shrink") group.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        }
                        // The nested table is built into the inner panel with the same connection,
                        // and its controls share this object's indexes and events.
                        if (Make(cell.Table, panel, conn) == false)
                        {
                            return false;
                        }
                        break;
                    case "date":
                        Button button = new Button();
                        button.Dock = DockStyle.Fill;
                        // This Tag is replaced by the cell format after the switch, which is what
                        // DateButton_Click reads.
                        button.Tag = cell.Member;
                        control = button;
                        if (cell.Autosize.Length > 0)
                        {
                            button.AutoSize = true;
                            if (cell.Autosize == "shrink") button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        }
                        if (cell.Member.Length > 0)
                        {
                            if (!isreadonly)
                            {
                                button.Click += new EventHandler(DateButton_Click);
                            }
                            else
                            {
                                button.BackColor = Color.AliceBlue;
                            }
                        }
                        break;
                    case "button":
                        button = new Button();
                        button.Dock = DockStyle.Fill;
                        if (cell.Mask.Length > 0)
                        {
                            button.Text = cell.Mask;
                        }
                        control = button;
                        if (cell.Autosize.Length > 0)
                        {
                            button.AutoSize = true;
                            if (cell.Autosize == "shrink") button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        }
                        if (cell.Member.Length > 0)
                        {
                            if (!isreadonly)
                            {
                                button.Click += new EventHandler(Button_Click);
                            }
                            else
                            {
                                button.BackColor = Color.AliceBlue;
                            }
                        }
                        break;
                    case "charbutton":
                        button = new Button();
                        button.Dock = DockStyle.Fill;
                        control = button;
                        if (cell.Autosize.Length > 0)
                        {
                            button.AutoSize = true;
                            if (cell.Autosize == "shrink") button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        }
                        // The click handler is hooked whether or not the cell has a member;
                        // without one the button only cycles its own text.
                        if (isreadonly == false)
                        {
                            button.Click += new EventHandler(CharButton_Click);
                        }
                        break;

                }
                if (control != null)
                {
                    // Every created control's Tag holds its cell format, which FillMembers,
                    // GetControls and the handlers read back to find the member and type.
                    control.Tag = cell;
                    if (cell.Member.Length > 0)
                        memberIndex_[cell.Member] = control;
                    set(cell.Name, control);
                    layout.Controls.Add(control, c, r);
                    layout.SetColumnSpan(control, cell.ColSpan);
                    layout.SetRowSpan(control, cell.RowSpan);
                    // A fixed width pins the control's minimum and maximum width and makes its
                    // column Absolute at that width; the AutoSizeColumns call after the loop sets
                    // every column to AutoSize, leaving the control sizes to hold the width.
                    if (cell.Width > 0)
                    {
                        control.MaximumSize = new Size(cell.Width, control.MaximumSize.Height);
                        control.MinimumSize = new Size(cell.Width, control.MinimumSize.Height);

                        while (layout.ColumnStyles.Count < layout.ColumnCount)
                        {
                            layout.ColumnStyles.Add(new ColumnStyle());
                        }
                        layout.ColumnStyles[c].SizeType = SizeType.Absolute;
                        layout.ColumnStyles[c].Width = cell.Width;
                    }
                    if (cell.Height > 0)
                    {
                        control.Height = (cell.Height);
                    }
                    if (cell.Style.Contains("hidden"))
                    {
                        control.Visible = false;
                    }
                }
                // The column advances by the span even when no control was created, so later cells
                // in the row stay aligned.
                c += cell.ColSpan;
            }
            r++;
        }
        // auto size on 
        AutoSizeColumns(layout);
        // For AutoSize rows, as set above, the panel ignores Height; the zero heights only take
        // effect if a row's style is later changed to Absolute or Percent.
        for (int i = 0; i < layout.RowCount; i++)
        {
            layout.RowStyles[i].Height = 0;
        }
        return true;
    }

    /// <summary>
    /// Makes every existing row AutoSize, then adds one row holding a hidden group box that spans
    /// all columns and appends a Percent row style, the only style this call does not set to
    /// AutoSize.
    /// </summary>
    public static void AddLastRow(TableLayoutPanel layout)
    {
        AutoSizeRows(layout);
        int r = layout.RowCount;
        layout.RowCount += 1;
        GroupBox group = new GroupBox();
        group.Dock = DockStyle.Fill;
        group.Visible = false;
        layout.Controls.Add(group, 0, r);
        if (layout.ColumnCount > 0)
        {
            layout.SetColumnSpan(group, layout.ColumnCount);
        }
        layout.RowStyles.Add(new RowStyle(SizeType.Percent));
    }
    /// <summary>
    /// Builds the full list of checked ids and sends it through SetIdListMember; nothing is sent
    /// while filling_ is set or when the member is null.
    /// </summary>
    private void CheckList_ItemCheck(object sender, ItemCheckEventArgs e)
    {
        if (filling_) return;
        CheckedListBox list = sender as CheckedListBox;
        if (list != null)
        {
            CellLayoutFormat format = list.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member != null)
                {
                    List<UInt32> ids = new List<uint>();
                    for (int index = 0; index < list.Items.Count; ++index)
                    {
                        // ItemCheck fires before the item's state changes, so the clicked item's
                        // new state comes from e.NewValue while the others are read from the list.
                        // Example: items with ids 3 and 5, 3 already checked, the user checks 5,
                        // giving [3, 5].
                        bool check = (e.Index == index) ? e.NewValue == CheckState.Checked : list.GetItemChecked(index);
                        if (check == true)
                        {
                            BaseIdObject ob = list.Items[index] as BaseIdObject;
                            if (ob != null)
                            {
                                ids.Add(ob.GetId());
                            }
                        }
                    }
                    SetIdListArgs sa = new SetIdListArgs();
                    sa.Member = format.Member;
                    sa.NewValue = ids;
                    if (SetIdListMember != null)
                    {
                        SetIdListMember(this, sa);
                        if (Updated != null) Updated();
                        if (sa.Cancel == false)
                        {
                            // The trailing dot limits the refresh to dependent members such as
                            // "member.x", not the list itself.
                            FillMembers(sa.Member + ".");
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Shared by buttons and double-clicked list boxes: raises ClickButtonMember for the member,
    /// then, if the handler cleared CancelFieldUpdate, sends its NewValue through SetValueMember
    /// and, if that is not cancelled, refreshes the control.
    /// </summary>
    void Button_Click(object sender, EventArgs e)
    {
        Control b = sender as Control;
        if (ReadOnly) return;
        if (b != null)
        {
            CellLayoutFormat format = b.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member.Length > 0)
                {
                    ClickButtonArgs ca = new ClickButtonArgs();
                    ca.Member = format.Member;
                    if (ClickButtonMember != null)
                    {
                        ClickButtonMember(this, ca);
                        if (Updated != null) Updated();

                    }
                    if (ca.CancelFieldUpdate == false)
                    {
                        SetValueArgs sa = new SetValueArgs();
                        sa.Member = format.Member;
                        sa.NewValue = ca.NewValue;
                        if (SetValueMember != null)
                        {
                            SetValueMember(this, sa);
                            if (Updated != null) Updated();
                        }
                        if (sa.Cancel == false)
                        {
                            object newvalue = sa.NewValue;
                            // With RefreshValue set the control shows the member's value as
                            // re-read through GetValueMember, which may differ from what was sent.
                            if (ca.RefreshValue)
                            {
                                GetValueArgs ga = new GetValueArgs();
                                ga.Member = format.Member;
                                if (GetValueMember != null)
                                {
                                    GetValueMember(this, ga);
                                }
                                newvalue = ga.Value;
                            }
                            // Only button and listbox cells are refreshed; for other types the
                            // control is left as is.
                            if (format.Type == "button")
                            {
                                FillButtonText(newvalue, b as Button);
                            }
                            else if (format.Type == "listbox")
                            {
                                FillListBox(newvalue, b as ListBox);
                            }
                        }
                    }
                }
    
            }
        }
    }
    /// <summary>
    /// Cycles the button text through the characters of the cell's Items. With Items "ABC": empty
    /// text or a single space becomes "A", "A" becomes "B", "B" becomes "C", and "C", the last
    /// character, becomes " ". Text not found in Items stays as it is, and with empty Items the
    /// current text is kept.
    /// </summary>
    void CharButton_Click(object sender, EventArgs e)
    {
        if (ReadOnly) return;
        Button b = sender as Button;
        if (b != null)
        {
            CellLayoutFormat format = b.Tag as CellLayoutFormat;
            if (format != null)
            {
                string value = b.Text;
                if (format.Items.Length > 0)
                {
                    if (b.Text.Length == 0 || b.Text == " ")
                    {
                        value = format.Items.Substring(0, 1);
                    }
                    else if (b.Text == format.Items.Substring(format.Items.Length-1,1))
                    {
                        value = " ";
                    }
                    else
                    {
                        int idx = format.Items.IndexOf(b.Text);
                        if (idx >= 0)
                        {
                            value = format.Items.Substring(idx+1, 1);
                        }
                    }
                }
                // With a member the new text is shown only after a SetValueMember handler clears
                // Cancel; without a member the button shows it at once and no event is raised.
                if (format.Member.Length > 0)
                {
                    SetValueArgs sa = new SetValueArgs();
                    sa.Member = format.Member;
                    sa.NewValue = value;
                    if (SetValueMember != null)
                    {
                        SetValueMember(this, sa);
                        if (Updated != null) Updated();
                        if (sa.Cancel == false)
                        {
                            b.Text = value;
                        }
                    }
                }
                else
                {
                    b.Text = value;
                }
            }
        }

    }

    /// <summary>
    /// Sends 1 or 0 as a UInt32 on every change outside filling; Cancel is not read, so the box
    /// keeps the state the user gave it.
    /// </summary>
    void Checkbox_Changed(object sender, EventArgs e)
    {
        if (filling_) return;
        CheckBox check = sender as CheckBox;
        if (check != null)
        {
            CellLayoutFormat format = check.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member != null)
                {
                    SetValueArgs sa = new SetValueArgs();
                    sa.Member = format.Member;
                    sa.NewValue = (UInt32)(check.Checked ? 1 : 0);
                    if (SetValueMember != null)
                    {
                        SetValueMember(this, sa);
                        if (Updated != null) Updated();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sends only for the button that became checked: a member like "size:3" sends 3 for "size",
    /// and one without a colon sends 1.
    /// </summary>
    void RadioButton_Changed(object sender, EventArgs e)
    {
        RadioButton radio = sender as RadioButton;
        if (radio != null)
        {
            CellLayoutFormat format = radio.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member != null && radio.Checked == true)
                {
                    String mem = format.Member;
                    UInt32 val = 1;
                    if (mem.Contains(":"))
                    {
                        val = Convert.ToUInt32(mem.Substring(mem.IndexOf(":") + 1));
                        mem = mem.Substring(0, mem.IndexOf(":"));
                    }
                    SetValueArgs sa = new SetValueArgs();
                    sa.Member = mem;
                    sa.NewValue = (UInt32)(radio.Checked ? val : 0);
                    if (SetValueMember != null)
                    {

                        SetValueMember(this, sa);
                        if (Updated != null) Updated();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sends the id DictItem.IdOf gives for the selected index, then, if the handler clears Cancel,
    /// refills the members under this one's prefix with a trailing dot.
    /// </summary>
    void Combo_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (filling_) return;
        ComboBox combo = sender as ComboBox;
        if (combo != null)
        {
            CellLayoutFormat format = combo.Tag as CellLayoutFormat;
            if (format != null)
            {
                if (format.Member != null)
                {
                    SetValueArgs sa = new SetValueArgs();
                    sa.Member = format.Member;
                    sa.NewValue = DataModel.DictItem.IdOf(combo.SelectedIndex,combo);
                    if (SetValueMember != null)
                    {
                        SetValueMember(this, sa);
                        if (Updated != null) Updated();
                        if (sa.Cancel == false)
                        {
                            FillMembers(sa.Member + ".");
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sends a text box's current text through SetValueMember at once without updating
    /// textboxValues_, so a later Leave still reports the text if it differs from the last recorded
    /// one.
    /// </summary>
    public void CaptureText(TextBox te)
    {
        if (te != null)
        {
            ValueChanged(te.Text, te.Tag);
        }
    }
    /// <summary>
    /// Common path for text-type edits: passes the value through SetValueMember and ignores Cancel,
    /// so the control keeps what the user typed. A tag that is not a cell format is ignored.
    /// </summary>
    void ValueChanged(object value, object tag)
    {
        CellLayoutFormat format = tag as CellLayoutFormat;
        if (format != null)
        {
            if (format.Member != null)
            {
                SetValueArgs sa = new SetValueArgs();
                sa.Member = format.Member;
                sa.NewValue = value;
                if (SetValueMember != null)
                {
                    SetValueMember(this, sa);
                    if (Updated != null) Updated();
                }
            }
        }
    }
    /// <summary>
    /// Return reports the text immediately; for a TextBox it is also recorded, so the Leave that
    /// follows is not reported again unless the text changed. A hint-text combo is reported but not
    /// recorded.
    /// </summary>
    void TextField_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            TextBox box = sender as TextBox;
            if (box != null)
            {
                ValueChanged(box.Text, box.Tag);
                textboxValues_[box] = box.Text;
            }
            else
            {
                ComboBox combo = sender as ComboBox;
                if (combo != null)
                {
                    ValueChanged(combo.Text,combo.Tag);
                }
            }
        }
    }
    void MaskedTextField_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            MaskedTextBox box = sender as MaskedTextBox;
            ValueChanged(box.Text, box.Tag);
        }
    }
    /// <summary>
    /// Runs on Leave: a TextBox is reported only when its text differs from the recorded one or
    /// none is recorded, while a hint-text combo is reported on every Leave.
    /// </summary>
    void TextField_Changed(object sender, EventArgs e)
    {
        TextBox box = sender as TextBox;
        if (box != null)
        {
            if (textboxValues_.ContainsKey(box) == false || textboxValues_[box] != box.Text)
            {
                ValueChanged(box.Text, box.Tag);
                textboxValues_[box] = box.Text;
            }
        }
        else
        {
            ComboBox combo = sender as ComboBox;
            if (combo != null)
            {
                ValueChanged(combo.Text, combo.Tag);
            }
        }
    }
    /// <summary>
    /// Masked fields keep no recorded text, so every Leave and every Return reports the current
    /// text even when it has not changed.
    /// </summary>
    void MaskedTextField_Changed(object sender, EventArgs e)
    {
        MaskedTextBox box = sender as MaskedTextBox;
        ValueChanged(box.Text, box.Tag);
    }

    /// <summary>
    /// Adds default column styles until there is one per column, then makes each of the first
    /// ColumnCount styles AutoSize; styles beyond ColumnCount are left alone.
    /// </summary>
    public static void AutoSizeColumns(TableLayoutPanel table)
    {
        while (table.ColumnStyles.Count < table.ColumnCount)
            table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());

        for (int i = 0; i < table.ColumnCount; i++)
        {
            table.ColumnStyles[i].SizeType = SizeType.AutoSize;
        }
    }
    /// <summary>
    /// Works like AutoSizeColumns, for rows: styles are added up to RowCount and each of those is
    /// made AutoSize.
    /// </summary>
    public static void AutoSizeRows(TableLayoutPanel table)
    {
        while (table.RowStyles.Count < table.RowCount)
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());

        for (int i = 0; i < table.RowCount; i++)
        {
            table.RowStyles[i].SizeType = SizeType.AutoSize;
        }
    }
    /// <summary>
    /// Adds a filling label at the given cell and returns it; it is neither tagged nor registered,
    /// so FillMembers never touches it.
    /// </summary>
    public static Label CreateLabel(TableLayoutPanel p, string text, int col,int row)
    {
        Label la = new Label();
        la.Text = text;
        la.Dock = DockStyle.Fill;
        p.Controls.Add(la, col, row);
        return la;
    }
    
}
