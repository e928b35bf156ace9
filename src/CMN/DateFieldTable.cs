/*
 * Builds a Windows Forms editing grid from a TableLayoutFormat and moves values between its
 * controls and the caller through events. Make walks the rows and cells, creates one control for
 * each cell type, tags it with its CellLayoutFormat and registers it, so Make must run before
 * FillMembers or GetControls can find anything. FillMembers then asks the caller for each tagged
 * control's member value through the Get events and writes it into the control, with filling_
 * raised so that the change handlers stay quiet. User edits go back out through the Set and click
 * events. A Set handler accepts an edit by clearing Cancel, and Updated is raised after each Set
 * or click event that has a handler.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient; using System.Data;
using DBData; using Utils;

namespace CMN
{
public class DateFieldTable {
	public delegate void			UpdatedEventType();
	public event UpdatedEventType	Updated;

	/// <summary>
	/// Carries a date the user picked; Cancel starts true, so the date button is redrawn only when
	/// a SetDateMember handler sets it to false.
	/// </summary>
	public class SetDateArgs: System.EventArgs {
		public string		Member;
		public DTime		NewValue;
		public bool			Cancel = true;
	}
	public delegate void SetDateEvent(object sender, SetDateArgs e);

	/// <summary>
	/// Filled in by a GetDateMember handler: a null date shows a blank button and opens the picker
	/// at today, and a type of DTime or null lets the picker offer an empty date.
	/// </summary>
	public class GetDateArgs: System.EventArgs {
		public System.Type	type;
		public string		Member = "";
		public DTime		date = null;
	}
	public delegate void GetDateEvent(object sender, GetDateArgs e);

	public class GetTextArgs: System.EventArgs {
		public string		Member = "";
		public string		Text = "";
	}
	public delegate void GetTextEvent(object sender, GetTextArgs e);

	/// <summary>
	/// Cancel starts true, so an edit is treated as accepted only when a handler sets it to false.
	/// </summary>
	public class SetValueArgs: System.EventArgs {
		public string		Member;
		public object		NewValue;
		public bool			Cancel = true;
	}
	public delegate void SetValueEvent(object sender, SetValueArgs e);

	public class SetIdListArgs: System.EventArgs {
		public string		Member;
		public List<uint>	NewValue = new List<uint>();
		public bool			Cancel = true;
	}
	public delegate void SetIdListEvent(object sender, SetIdListArgs e);

	/// <summary>
	/// Items becomes a checklist's DataSource or a hint combo's dropdown list; a hint combo also
	/// gets a blank entry at the front.
	/// </summary>
	public class GetItemsArgs: System.EventArgs {
		public string		Member = "";
		public List<object>	Items = new List<object>();
	}
	public delegate void GetItemsEvent(object sender, GetItemsArgs e);

	/// <summary>
	/// Value may be null; each control type in FillMembers turns it into display state in its own
	/// way.
	/// </summary>
	public class GetValueArgs: System.EventArgs {
		public string		Member = "";
		public object		Value = null;
	}
	public delegate void GetValueEvent(object sender, GetValueArgs e);

	/// <summary>
	/// Value lists the ids to tick in a checklist; ids that match no item are ignored.
	/// </summary>
	public class GetIdListArgs: System.EventArgs {
		public string		Member = "";
		public List<uint>	Value = new List<uint>();
	}
	public delegate void GetIdListEvent(object sender, GetIdListArgs e);

	/// <summary>
	/// Make reads this while building to decide whether to attach edit handlers and disable
	/// controls, so set it before Make; the date, button and char-button click handlers also check
	/// it again when clicked.
	/// </summary>
	public bool			ReadOnly {
		get{ return ro; }
		set{ ro = value; }
	}
	/// <summary>
	/// Last text known for each TextBox, recorded when it is filled and when an edit is reported,
	/// so that leaving a box whose text is unchanged raises no SetValueMember.
	/// </summary>
	private Dictionary<
		System.Windows.Forms.TextBox,
		string>			textboxValues_ = new Dictionary<System.Windows.Forms.TextBox, string>();
	private Dictionary<
		System.Windows.Forms.ComboBox,
		object>			comboValues_ = new Dictionary<System.Windows.Forms.ComboBox, object>();
	private bool			ro = false;
	// Set while FillMembers loads values, so the change handlers do not report them as edits.
	private bool			filling_ = false;
	public event SetDateEvent SetDateMember;
	public event GetDateEvent GetDateMember;
	public event GetTextEvent GetTextMember;
	public event GetValueEvent GetValueMember;
	public event GetIdListEvent GetIdListMember;
	public event GetItemsEvent GetItemsMember;
	public event SetValueEvent SetValueMember;
	public event SetIdListEvent SetIdListMember;
	public event GetValueEvent GetComboIndex;

	// 配置した日付ボタンに日付を埋める
	private void FillDateButton(DTime date, System.Windows.Forms.Button b)
	{
		b.Text = date == null ? "" : date.Date.ToString("MM/dd/yyyy");
	}

	// リストボックスにValueを埋める
	private void FillListBox(object value, System.Windows.Forms.ListBox b)
	{
		b.Items.Clear();
		// Values other than a List<string> or a string[] leave the list empty.
		b.Items.AddRange(ObjectToList(value).ToArray());
	}

	private void FillCheckedListBox(List<uint> value,
		System.Windows.Forms.CheckedListBox b)
	{
		// Ticks each IIdItem whose Id is in value and unticks the others; a null value unticks all
		// of them, and items that are not IIdItem keep their state. SetItemChecked raises
		// ItemCheck, so this runs under filling_.
		for (int i = 0; i < b.Items.Count; i++) {
			IIdItem x = b.Items[i] as IIdItem;
			if (x != null) {
				b.SetItemChecked(i, value != null && value.Contains(x.Id));
			}
		}
	}

	// ボタンのテキストにValueを埋める
	private void FillButtonText(object value, System.Windows.Forms.Button b)
	{
		b.Text = ObjectToText(value);
	}

	// テキストボックスやコンボボックスのテキストにValueを埋める
	private void FillText(object value, System.Windows.Forms.TextBox te)
	{
		te.Text = ObjectToText(value);
		// Records the loaded text so that the next Leave does not report it as an edit.
		textboxValues_[te] = te.Text;
	}
	/// <summary>
	/// Combo text is not recorded, so every Leave of a hint combo reports its text.
	/// </summary>
	private void FillText(object value, System.Windows.Forms.ComboBox te)
	{
		te.Text = ObjectToText(value);
	}

	/// <summary>
	/// Matches on the exact runtime type: a List&lt;string&gt; is returned as the same instance, a
	/// string[] is copied into a new list, and anything else, including null, gives an empty list.
	/// </summary>
	private List<string> ObjectToList(object value)
	{
		List<string>			list = new List<string>();
		if (value != null) {
			if (value.GetType() == typeof(List<string>)) {
				list = value as List<string>;
			}
			else if (value.GetType() == typeof(string[])) {
				list = new List<string>(value as string[]);
			}
		}
		return list;
	}

	/// <summary>
	/// Null gives an empty string, and a DTime is written as month/day/year with slashes. An int
	/// always shows its digits, while a uint of 0 shows as blank: (uint)0 gives "", (uint)42 gives
	/// "42" and int 0 gives "0". Anything else goes through Convert.ToString.
	/// </summary>
	private string ObjectToText(object value)
	{
		string		s = "";
		if (value == null) {
			s = "";
		}
		else if (value.GetType() == typeof(DTime)) {
			s = DTime.ToMMddyyyy(value as DTime, "/");
		}
		else if (value.GetType() == typeof(int)) {
			s = System.Convert.ToInt32(value).ToString();
		}
		else if (value.GetType() == typeof(uint)) {
			uint	d = System.Convert.ToUInt32(value);
			s = d > 0 ? d.ToString() : "";
		}
		else {
			s = System.Convert.ToString(value);
		}
		return s;
	}

	//==========================================================

	// 配置した日付ボタンがClickした
	private void DateButton_Click(object sender, System.EventArgs e)
	{
		if (ReadOnly) return;
		System.Windows.Forms.Button		b =
			sender as System.Windows.Forms.Button;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null
			&& cell.Member.Length > 0
			&& cell.Type == "date") {
				// Asks the caller for the current value and its type before the picker opens.
				GetDateArgs		e1 = new GetDateArgs();
				e1.Member = cell.Member;
				if (GetDateMember != null) {
					GetDateMember(this, e1);
				}
				Utils.Dialog.AskDate	d = new Utils.Dialog.AskDate();
				// UseEmpty, which lets the user clear the date, is turned on only when the member
				// is a DTime or its type was left unknown.
				if (e1.type == typeof(DTime) || e1.type == null) {
					d.UseEmpty = true;
				}
				d.Date = e1.date == null ? DTime.Now : e1.date;
				if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					SetDateArgs	e2 = new SetDateArgs();
					e2.Member = cell.Member;
					e2.NewValue = d.Date;
					// Updated follows the Set event whether or not the handler accepted the date;
					// with no SetDateMember handler Cancel stays true and the button keeps its old
					// text.
					if (SetDateMember != null) {
						SetDateMember(this, e2);
						if (Updated != null) Updated();
					}
					if (!e2.Cancel) {
						FillDateButton(e2.NewValue, b);
					}
				}
			}
		}
	}
	//==========================================================

	#region LayoutForm
	//==========================================================
	// レイアウト用フォームの取得／設定
	// こいつらは[database layout dialog]用の専用処理

	// すべてのTag=CellLayoutFormat コントロールを登録
	private List<System.Windows.Forms.Control>	controls_
		= new List<System.Windows.Forms.Control>();

	// Tagに関係なくすべてのコントロールを登録
	public void set(System.Windows.Forms.Control c)
	{
		// Null is ignored. A control added twice is listed twice, and FillMembers would then fill
		// it twice.
		if (c != null) {
			controls_.Add(c);
		}
	}

	// 名前を指定してコントロールを登録
	private Dictionary<string, System.Windows.Forms.Control>	namedControls_ =
		new Dictionary<string, System.Windows.Forms.Control>();
	public void set(string name, System.Windows.Forms.Control c)
	{
		// The first control registered under a name keeps that name. Later ones with the same
		// name, or with an empty name, still go into controls_ but are not returned by get, which
		// returns null for any unknown name.
		if (name.Length > 0 && c != null && !namedControls_.ContainsKey(name)) {
			namedControls_.Add(name, c);
		}
		set(c);
	}

	// 名前を指定してコントロールを検索
	public System.Windows.Forms.Control get(string key)
	{
		if (namedControls_.ContainsKey(key))
			return namedControls_[key];
		return null;
	}
	#endregion

	//=====================================================

	// startWithで始まるメンバを持つコントロールを抜き出す
	public List<System.Windows.Forms.Control> GetControls(string startWith)
	{
		// Only controls whose Tag is a CellLayoutFormat qualify, so the inner panels of nested
		// tables are skipped. An empty startWith returns all of them, and the match is a plain
		// prefix test, so "a" also picks "ab.x".
		List<System.Windows.Forms.Control>		cs
			= new List<System.Windows.Forms.Control>();
		CellLayoutFormat	cf;
		foreach (System.Windows.Forms.Control c in controls_) {
			cf = c.Tag as CellLayoutFormat;
			if (cf != null) {
				if (startWith == "" || cf.Member.StartsWith(startWith)) {
					cs.Add(c);
				}
			}
		}
		return cs;
	}
	//==========================================================

	// startWithで始まるメンバを持つコントロールにメンバの値を埋める
	public bool FillMembers()
	{
		return FillMembers("");
	}

	public bool FillMembers(string startWith)
	{
		try {
			CellLayoutFormat	cf;
			// Values written below raise CheckedChanged, ItemCheck and SelectedIndexChanged; the
			// flag keeps those handlers from sending the loaded values back as edits.
			filling_ = true;

			foreach (System.Windows.Forms.Control c in controls_) {
				cf = c.Tag as CellLayoutFormat;
				if (cf != null) {
					if (cf.Member.Length > 0) {
						// Change handlers pass member + "." to refresh the members under one that
						// just changed: after "customer" changes, FillMembers("customer.") refills
						// "customer.name" but not "customer" itself.
						if (startWith.Length > 0 && !cf.Member.StartsWith(startWith)) {
							continue;
						}
						if (cf.Type == "checklist") {
							System.Windows.Forms.CheckedListBox	cc =
								c as System.Windows.Forms.CheckedListBox;
							// Checklists with a query were loaded in Make. Only those whose cell
							// lists no items ask for them here, and each fill replaces the
							// DataSource.
							if (cf.Items == "") {
								GetItemsArgs		ia = new GetItemsArgs();
								ia.Member = cf.Member;
								if (GetItemsMember != null) GetItemsMember(this, ia);
								cc.DataSource = ia.Items;
								if (cf.Mask.Length > 0) cc.DisplayMember = cf.Mask;
							}
							GetIdListArgs		eva = new GetIdListArgs();
							eva.Member = cf.Member;
							if (GetIdListMember != null) GetIdListMember(this, eva);
							FillCheckedListBox(eva.Value, cc);
						}
						else if (cf.Type == "listbox") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							System.Windows.Forms.ListBox	b = c as System.Windows.Forms.ListBox;
							FillListBox(eva.Value, b);
						}
						else if (cf.Type == "date") {
							GetDateArgs		ed = new GetDateArgs();
							ed.Member = cf.Member;
							if (GetDateMember != null) GetDateMember(this, ed);
							FillDateButton(ed.date, c as System.Windows.Forms.Button);
						}
						else if (cf.Type == "charbutton") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							(c as System.Windows.Forms.Button).Text =
								eva.Value == null ? " " : (string)eva.Value;
						}
						else if (cf.Type == "button") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							System.Windows.Forms.Button		b = c as System.Windows.Forms.Button;
							FillButtonText(eva.Value, b);
						}
						else if (cf.Type == "hinttext") {
							System.Windows.Forms.ComboBox	cb = c as System.Windows.Forms.ComboBox;
							GetItemsArgs	ia = new GetItemsArgs();
							ia.Member = cf.Member;
							if (GetItemsMember != null) GetItemsMember(this, ia);
							// Inserts a blank entry unless the first item already is the literal
							// empty string; the test compares object references, not text.
							if (ia.Items.Count == 0
							|| ia.Items[0] != (object)"") ia.Items.Insert(0, "");
							cb.DataSource = ia.Items;
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							FillText(eva.Value, cb);
						}
						else if (cf.Type == "text") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							System.Windows.Forms.TextBox	b =
								c as System.Windows.Forms.TextBox;
							FillText(eva.Value, b);
						}
						else if (cf.Type == "mask") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							(c as System.Windows.Forms.MaskedTextBox).Text =
								eva.Value == null ? "" : (string)eva.Value;
						}
						else if (cf.Type == "combo") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(this, eva);
							System.Windows.Forms.ComboBox	b =
								c as System.Windows.Forms.ComboBox;
							// Null maps to id 0, the id of the blank entry Make puts first in
							// query-filled combos, and the index DictItem.IndexOf returns for the
							// id becomes the selection.
							uint		id = eva.Value == null ? 0
								: System.Convert.ToUInt32(eva.Value);
							int			i = DictItem.IndexOf(id, b);
							b.SelectedIndex = i;
						}
						else if (cf.Type == "radio") {
							GetValueArgs	eva = new GetValueArgs();
							string	mbr = cf.Member;
							uint	n = 1;
							// A member written as "name:n" binds this button to value n of member
							// name: "kind:2" asks for "kind" and uses n = 2, while a member
							// without a colon uses n = 1.
							if (mbr.Contains(":")) {
								n = System.Convert.ToUInt32(mbr.Substring(
									mbr.IndexOf(":") + 1));
								mbr = mbr.Substring(0, mbr.IndexOf(":"));
							}
							eva.Member = mbr;
							// The control itself is passed as sender here and for checkboxes,
							// while the other branches pass this table.
							if (GetValueMember != null) GetValueMember(c, eva);
							System.Windows.Forms.RadioButton	b =
								c as System.Windows.Forms.RadioButton;
							if (eva.Value == null) {
								b.Checked = false;
							}
							else if (eva.Value.GetType() == typeof(bool)) {
								b.Checked = (bool)eva.Value;
							}
							else {
								// The value is converted to uint and compared with n, so for
								// "kind:2" a value of 2 checks this button and a value of 1 does
								// not.
								b.Checked = System.Convert.ToUInt32(eva.Value) == n;
							}
						}
						else if (cf.Type == "checkbox") {
							GetValueArgs	eva = new GetValueArgs();
							eva.Member = cf.Member;
							if (GetValueMember != null) GetValueMember(c, eva);
							System.Windows.Forms.CheckBox	b =
								c as System.Windows.Forms.CheckBox;
							// A bool is used as it is, and a uint or int counts as checked only
							// when it equals 1, so a value of 2 leaves the box unchecked.
							if (eva.Value == null) {
								b.Checked = false;
							}
							else if (eva.Value.GetType() == typeof(bool)) {
								b.Checked = (bool)eva.Value;
							}
							else if (eva.Value.GetType() == typeof(uint)) {
								b.Checked = (uint)eva.Value == 1;
							}
							else if (eva.Value.GetType() == typeof(int)) {
								b.Checked = (int)eva.Value == 1;
							}
							else {
								// Other types, such as a long or a byte, are checked when they
								// read as 1.
								b.Checked = eva.Value.ToString() == "1";
							}
						}
					}
				}
			}
			return true;
		} catch(System.Exception) {
		} finally {
			// Cleared even on failure, so that later user edits are reported again.
			filling_ = false;
		}
		// Reached only after an exception, for example a non-string value for a charbutton or mask
		// cell, or a value Convert cannot turn into a uint. The fill stops at that control, so
		// later controls keep their old contents.
		return false;
	}
	//=====================================================

	//==========================================================
	// 編集用レイアウトを作成する
	public bool Make(TableLayoutFormat format,
		System.Windows.Forms.TableLayoutPanel layout, IDbConnection conn)
	{
		// Cells are placed left to right, each starting after the previous cell's span: cells with
		// ColSpan 1 and 2 land at columns 0 and 1 and grow ColumnCount to 3. RowSpan only grows
		// RowCount; the next row still starts at rowIndex + 1.
		int		rowIndex = 0;
		layout.Padding = new System.Windows.Forms.Padding(0);
		foreach (RowLayoutFormat row in format.Rows) {
			int	colIndex = 0;
			foreach (CellLayoutFormat cell in row.Cells) {
				if (layout.ColumnCount < colIndex + cell.ColSpan) {
					layout.ColumnCount = colIndex + cell.ColSpan;
				}
				if (layout.RowCount < rowIndex + cell.RowSpan) {
					layout.RowCount = rowIndex + cell.RowSpan;
				}
				while (layout.RowStyles.Count < layout.RowCount) layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
				layout.RowStyles[rowIndex].SizeType
					= System.Windows.Forms.SizeType.AutoSize;
				System.Windows.Forms.Control	c = null;
				// The type is lowercased for this switch only; FillMembers and the handlers
				// compare cell.Type exactly. An unmatched type creates no control.
				switch (cell.Type.ToLower()) {
					case "label" : {
						System.Windows.Forms.Label	la =
							new System.Windows.Forms.Label();
						la.Text = cell.Text;
						la.Dock = System.Windows.Forms.DockStyle.Fill;
						la.AutoSize = true;
						la.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
						c = la;
						if (cell.Align == "center") {
							la.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
						}
						else if(cell.Align == "right") {
							la.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
						}
						break;
					}
					case "list" : {
						System.Windows.Forms.ListBox	b =
							new System.Windows.Forms.ListBox();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						break;
					}
					case "hinttext" : {
						System.Windows.Forms.ComboBox	b =
							new System.Windows.Forms.ComboBox();
						b.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						// A Length of 0 or less leaves the control's own MaxLength.
						if (cell.Length > 0) {
							b.MaxLength = cell.Length;
						}
						// A read-only hint combo is disabled outright; an editable one reports its
						// text when focus leaves it and when Enter is released.
						if(cell.Style.Contains("readonly") || ReadOnly) {
							b.Enabled = false;
						}
						else if (cell.Member.Length > 0) {
							if (!ReadOnly) {
								b.Leave += new System.EventHandler(TextField_Changed);
								b.KeyUp += new System.Windows.Forms.KeyEventHandler(TextField_KeyUp);
							}
						}
						break;
					}
					case "text" : {
						System.Windows.Forms.TextBox	b =
							new System.Windows.Forms.TextBox();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						if (cell.Length > 0) {
							b.MaxLength = cell.Length;
						}
						// The style string is searched for substrings, so one style can hold
						// several flags, such as multi and readonly together.
						if (cell.Style.Contains("multi")) {
							b.Multiline = true;
						}
						if(cell.Style.Contains("readonly") || ReadOnly) {
							b.ReadOnly = true;
						}
						else if (cell.Member.Length > 0) {
							if (!ReadOnly) {
								b.Leave += new System.EventHandler(TextField_Changed);
								b.KeyUp += new System.Windows.Forms.KeyEventHandler(TextField_KeyUp);
							}
						}
						break;
					}
					case "mask" : {
						System.Windows.Forms.MaskedTextBox	b =
							new System.Windows.Forms.MaskedTextBox();
						b.Mask = cell.Mask;
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						if (cell.Length > 0) {
							b.MaxLength = cell.Length;
						}
						if(cell.Style.Contains("readonly") || ReadOnly) {
							b.ReadOnly = true;
						}
						else if (cell.Member.Length > 0) {
							if (!ReadOnly) {
								b.Leave += new System.EventHandler(MaskedTextField_Changed);
								b.KeyUp += new System.Windows.Forms.KeyEventHandler(MaskedTextField_KeyUp);
							}
						}
						break;
					}
					case "checkbox" : {
						System.Windows.Forms.CheckBox	b =
							new System.Windows.Forms.CheckBox();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						b.Text = cell.Text;
						b.AutoSize = true;
						c = b;
						if (!ReadOnly
						&& (!cell.Style.Contains("readonly"))) {
							b.CheckedChanged += new System.EventHandler(Checkbox_Changed);
						}
						// Disabled with the same test that decides whether the handler is
						// attached, so a read-only box shows its value but cannot be toggled.
						b.Enabled = !ReadOnly && !cell.Style.Contains("readonly");
						break;
					}
					case "radio" : {
						System.Windows.Forms.RadioButton	b =
							new System.Windows.Forms.RadioButton();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						b.Text = cell.Text;
						b.AutoSize = true;
						c = b;
						// Radio buttons ignore the readonly style; only the table-wide ReadOnly
						// keeps their handler off.
						if (!ReadOnly) {
							b.CheckedChanged += new System.EventHandler(RadioButton_Changed);
						}
						break;
					}
					case "checklist" : {
						System.Windows.Forms.CheckedListBox	b =
							new System.Windows.Forms.CheckedListBox();
						b.MultiColumn = true;
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						// Multiple columns are the default; "onecol" keeps the items in a single
						// column.
						if (cell.Style.Contains("onecol")) b.MultiColumn = false;
						if (cell.Key.Length > 0) b.ValueMember = cell.Key;
						if (cell.Mask.Length > 0) b.DisplayMember = cell.Mask;
						if (cell.Member.Length > 0) {
							if (!ReadOnly) {
								b.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(CheckList_ItemCheck);
							}
						}
						if (cell.Items.Length > 0) {
							// Substring(6) strips the six characters of "query:", and the rest
							// runs as SQL on conn. Each row loads as a DictItem placed straight
							// into Items, which is why FillMembers skips asking for items when the
							// cell lists some.
							if (cell.Items.StartsWith("query:")) {
								string query = cell.Items.Substring(6);
								DBItem<DictItem>.List_t		items
									= new DBItem<DictItem>.List_t();
								DBItem<DictItem>.LoadList(DB.QueryCommand(query, conn, null), items);
								b.Items.AddRange(items.ToArray());
							}
						}
						break;
					}
					case "combo" : {
						System.Windows.Forms.ComboBox	b =
							new System.Windows.Forms.ComboBox();
						b.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						if (cell.Key.Length > 0) b.ValueMember = cell.Key;
						if (cell.Mask.Length > 0) b.DisplayMember = cell.Mask;
						if (cell.Member.Length > 0) {
							if (!ReadOnly) {
								b.SelectedIndexChanged += new System.EventHandler(Combo_SelectedIndexChanged);
							}
						}
						if (cell.Items.Length > 0) {
							if (cell.Items.StartsWith("query:")) {
								string query = cell.Items.Substring(6);
								DBItem<DictItem>.List_t		items
									= new DBItem<DictItem>.List_t();
								// Puts a blank entry with id 0 ahead of the query rows, so the
								// list offers an empty choice, which FillMembers uses for a null
								// value.
								items.Add(DictItem.Special(0, ""));
								DBItem<DictItem>.LoadList(DB.QueryCommand(query, conn, null),
									items);
								b.Items.AddRange(items.ToArray());
							}
						}
						break;
					}
					case "listbox" : {
						System.Windows.Forms.ListBox	b =
							new System.Windows.Forms.ListBox();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						if (cell.Key.Length > 0) b.ValueMember = cell.Key;
						if (cell.Mask.Length > 0) b.DisplayMember = cell.Mask;
						if (cell.Member.Length > 0) {
							// 項目選択ボタン
							if (!cell.Style.Contains("readonly") && !ReadOnly) {
								// A double-click goes through Button_Click, which asks the caller
								// for a new value and redraws the list from the value it accepts.
								b.DoubleClick += new System.EventHandler(Button_Click);
							}
						}
						break;
					}
					case "table": {
						System.Windows.Forms.GroupBox	gb =
							new System.Windows.Forms.GroupBox();
						gb.Dock = System.Windows.Forms.DockStyle.Fill;
						gb.AutoSize = true;
						gb.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
						System.Windows.Forms.TableLayoutPanel	pb =
							new System.Windows.Forms.TableLayoutPanel();
						gb.Controls.Add(pb);
						pb.Dock = System.Windows.Forms.DockStyle.Fill;
						pb.AutoSize = true;
						if (cell.Mask.Length > 0) {
							gb.Text = cell.Mask;
						}
						set(cell.Name, pb);
						// The GroupBox is what this grid holds and what gets tagged below. Its
						// name was already taken by the inner panel, so get(cell.Name) returns the
						// TableLayoutPanel.
						c = gb;
						if (cell.Autosize.Length > 0) {
							gb.AutoSize = true;
							if (cell.Autosize == "shrink")
								gb.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
						}
						// Builds the nested format into the inner panel with the same connection;
						// a failure there ends this Make too.
						if (!Make(cell.Table, pb, conn)) {
							return false;
						}
						break;
					}
					case "date": {
						// 日付選択ボタン
						System.Windows.Forms.Button	da =
							new System.Windows.Forms.Button();
						da.Dock = System.Windows.Forms.DockStyle.Fill;
						da.Tag = cell.Member;
						c = da;
						if (cell.Autosize.Length > 0) {
							da.AutoSize = true;
							if (cell.Autosize == "shrink")
								da.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
						}
						if (cell.Member.Length > 0) {
							if (!cell.Style.Contains("readonly") && !ReadOnly) {
								da.Click += new System.EventHandler(DateButton_Click);
							}
						}
						break;
					}
					case "button" : {
						System.Windows.Forms.Button	b =
							new System.Windows.Forms.Button();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						if (cell.Mask.Length > 0) {
							b.Text = cell.Mask;
						}
						c = b;
						if (cell.Autosize.Length > 0) {
							b.AutoSize = true;
							if (cell.Autosize == "shrink")
								b.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
						}
						if (cell.Member.Length > 0) {
							if (!cell.Style.Contains("readonly") && !ReadOnly) {
								b.Click += new System.EventHandler(Button_Click);
							}
						}
						break;
					}
					case "charbutton" : {
						System.Windows.Forms.Button	b =
							new System.Windows.Forms.Button();
						b.Dock = System.Windows.Forms.DockStyle.Fill;
						c = b;
						if (cell.Autosize.Length > 0) {
							b.AutoSize = true;
							if (cell.Autosize == "shrink")
								b.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
						}
						// Attached whatever the member is: without a member the button only cycles
						// its own text.
						if (!ReadOnly) {
							b.Click += new System.EventHandler(CharButton_Click);
						}
						break;
					}
				}
				if (c != null) {
					// Tagging with the cell is what lets FillMembers, GetControls and every
					// handler find the member and type; set then records the control by name and
					// in controls_.
					c.Tag = cell;
					set(cell.Name, c);
					layout.Controls.Add(c, colIndex, rowIndex);
					layout.SetColumnSpan(c, cell.ColSpan);
					layout.SetRowSpan(c, cell.RowSpan);
					// Equal minimum and maximum widths hold the control at cell.Width. The column
					// is also set to Absolute here, but AutoSizeColumns below sets every column
					// back to AutoSize, so the control's size limits keep the width.
					if (cell.Width > 0) {
						c.MaximumSize = new System.Drawing.Size(cell.Width,
							c.MaximumSize.Height);
						c.MinimumSize = new System.Drawing.Size(cell.Width,
							c.MinimumSize.Height);
						while (layout.ColumnStyles.Count < layout.ColumnCount) {
							layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
						}
						layout.ColumnStyles[colIndex].SizeType
							= System.Windows.Forms.SizeType.Absolute;
						layout.ColumnStyles[colIndex].Width = cell.Width;
					}
					// Fixes only the height and leaves the width limits from above in place.
					if (cell.Height > 0) {
						c.MaximumSize = new System.Drawing.Size(c.MaximumSize.Width,
							cell.Height);
						c.MinimumSize = new System.Drawing.Size(c.MinimumSize.Width,
							cell.Height);
					}
					// Hidden controls are still registered and filled, so their member values stay
					// up to date.
					if (cell.Style.Contains("hidden")) {
						c.Visible = false;
					}
				}
				// Advances even when no control was made, so an unknown type leaves an empty slot
				// of its span.
				colIndex += cell.ColSpan;
			}
			rowIndex++;
		}
		// Runs after every row is placed, since earlier cells may have grown ColumnCount.
		AutoSizeColumns(layout);
		return true;
	}

	private void CheckList_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
	{
		// Fills tick items through SetItemChecked, which raises this event; the guard keeps those
		// changes from being sent back.
		if (filling_) return;
		System.Windows.Forms.CheckedListBox	b
			= sender as System.Windows.Forms.CheckedListBox;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null && cell.Member != null) {
				SetIdListArgs		e2 = new SetIdListArgs();
				e2.Member = cell.Member;
				List<uint>			ids = new List<uint>();
				// ItemCheck fires before the item's state changes, so the clicked index uses
				// e.NewValue and every other item its current state. With items 5, 7 and 9 where 5
				// is ticked, ticking 9 sends [5, 9].
				for (int i = 0; i < b.Items.Count; i++) {
					bool	check = e.Index == i
						? e.NewValue == System.Windows.Forms.CheckState.Checked
						: b.GetItemChecked(i);
					if (check) {
						IIdItem	x = b.Items[i] as IIdItem;
						if (x != null) {
							ids.Add(x.Id);
						}
					}
				}
				e2.NewValue = ids;
				if (SetIdListMember != null) {
					SetIdListMember(this, e2);
					if (Updated != null) Updated();
					// Only an accepted list refreshes the controls bound under this member, such
					// as a "tags.count" field after "tags" changes.
					if (!e2.Cancel) {
						FillMembers(e2.Member + ".");
					}
				}
			}
		}
	}

	//==========================================================
	// ボタンがクリックされた時の処理
	public delegate void ClickButton(object sender, ClickButtonArgs e);
	public event ClickButton ClickButtonMember;

	public class ClickButtonArgs: System.EventArgs {
		public string		Member;
		public object		NewValue;
		public bool			Cancel = true;
	}

	/// <summary>
	/// Works in two steps. A ClickButtonMember handler supplies NewValue and clears Cancel, and the
	/// value is then offered to SetValueMember. Only if that handler also clears Cancel is the
	/// control redrawn: a button shows the value as text, and a listbox shows it as items.
	/// </summary>
	private void Button_Click(object sender, System.EventArgs e)
	{
		System.Windows.Forms.Control	c
			= sender as System.Windows.Forms.Control;
		// Checked at click time, since ReadOnly may have changed after Make attached the handler.
		if (ReadOnly) return;
		if (c != null) {
			CellLayoutFormat	cell = c.Tag as CellLayoutFormat;
			if (cell != null && cell.Member.Length > 0) {
				ClickButtonArgs		ba = new ClickButtonArgs();
				ba.Member = cell.Member;
				if (ClickButtonMember != null) {
					ClickButtonMember(this, ba);
					if (Updated != null) Updated();
				}
				if (!ba.Cancel) {
					SetValueArgs		sa = new SetValueArgs();
					sa.Member = cell.Member;
					sa.NewValue = ba.NewValue;
					if (SetValueMember != null) {
						SetValueMember(this, sa);
						if (Updated != null) Updated();
					}
					if (!sa.Cancel) {
						if (cell.Type == "button") {
							FillButtonText(sa.NewValue,
								c as System.Windows.Forms.Button);
						}
						else if (cell.Type == "listbox") {
							FillListBox(sa.NewValue,
								c as System.Windows.Forms.ListBox);
						}
					}
				}
			}
		}
	}

	// 文字切り替えボタンがクリックされた時の処理
	private void CharButton_Click(object sender, System.EventArgs e)
	{
		if (ReadOnly) return;
		System.Windows.Forms.Button	b
			= sender as System.Windows.Forms.Button;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null) {
				string newText = b.Text;
				// Cycles through the characters of cell.Items. With "ABC", a blank or single-space
				// text becomes "A", "A" becomes "B", "B" becomes "C" and "C" becomes " ". Text not
				// found in Items, or an empty Items, leaves the text as it is.
				if (cell.Items.Length > 0) {
					if(b.Text.Length == 0 || b.Text == " ") {
						newText = cell.Items.Substring(0, 1);
					}
					else if(b.Text == cell.Items.Substring(cell.Items.Length - 1, 1)) {
						newText = " ";
					}
					else {
						int	n = cell.Items.IndexOf(b.Text);
						if (n >= 0) {
							newText = cell.Items.Substring(n + 1, 1);
						}
					}
				}
				// With a member, the new text is shown only when a SetValueMember handler accepts
				// it, so with no handler the button never changes; without a member the button
				// simply cycles.
				if (cell.Member.Length > 0) {
					SetValueArgs		sa = new SetValueArgs();
					sa.Member = cell.Member;
					sa.NewValue = newText;
					if (SetValueMember != null) {
						SetValueMember(this, sa);
						if (Updated != null) Updated();
						if (!sa.Cancel) {
							b.Text = newText;
						}
					}
				}
				else {
					b.Text = newText;
				}
			}
		}
	}

	

	// チェックボックスの値が変更された
	private void Checkbox_Changed(object sender, System.EventArgs e)
	{
		if (filling_) return;
		System.Windows.Forms.CheckBox	b =
			sender as System.Windows.Forms.CheckBox;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null && cell.Member != null) {
				SetValueArgs		sa = new SetValueArgs();
				sa.Member = cell.Member;
				// Sent as a uint 1 or 0. Cancel is not consulted, since the box already shows its
				// new state.
				sa.NewValue = (uint)(b.Checked ? 1 : 0);
				if (SetValueMember != null) {
					SetValueMember(this, sa);
					if (Updated != null) Updated();
				}
			}
		}
	}

	// ラジオボタンの値が変更された
	private void RadioButton_Changed(object sender, System.EventArgs e)
	{
		if (filling_) return;
		System.Windows.Forms.RadioButton	b =
			sender as System.Windows.Forms.RadioButton;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null && cell.Member != null) {
				// Only the button that becomes checked reports; the one in its group that loses
				// the check is ignored, so one change of choice sends one value.
				if (b.Checked) {
					string	mbr = cell.Member;
					uint	n = 1;
					if (mbr.Contains(":")) {
						n = System.Convert.ToUInt32(mbr.Substring(
							mbr.IndexOf(":") + 1));
						mbr = mbr.Substring(0, mbr.IndexOf(":"));
					}
					SetValueArgs		sa = new SetValueArgs();
					sa.Member = mbr;
					// b.Checked is always true at this point, so the value sent is the n taken
					// from "name:n", or 1 without a colon.
					sa.NewValue = (uint)(b.Checked ? n : 0);
					if (SetValueMember != null) {
						SetValueMember(this, sa);
						if (Updated != null) Updated();
					}
				}
			}
		}
	}

	// コンボボックスの値が変更された
	private void Combo_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		if (filling_) return;
		System.Windows.Forms.ComboBox	b =
			sender as System.Windows.Forms.ComboBox;
		if (b != null) {
			CellLayoutFormat	cell = b.Tag as CellLayoutFormat;
			if (cell != null && cell.Member != null) {
				SetValueArgs		sa = new SetValueArgs();
				sa.Member = cell.Member;
				// The id of the selected entry is sent, so the blank first entry of a query combo
				// sends its id 0.
				sa.NewValue = DictItem.IdOf(b.SelectedIndex, b);
				if (SetValueMember != null) {
					SetValueMember(this, sa);
					if (Updated != null) Updated();
					if (!sa.Cancel) {
						// Only an accepted choice refreshes the controls bound under this member.
						FillMembers(sa.Member + ".");
					}
				}
			}
		}
	}

	/// <summary>
	/// Common path for text-like fields: the raw text is sent as the new value, and Cancel is not
	/// consulted because the control already shows the text.
	/// </summary>
	private void ValueChanged(object value, object tag)
	{
		CellLayoutFormat	cell = tag as CellLayoutFormat;
		if (cell != null && cell.Member != null) {
			SetValueArgs		sa = new SetValueArgs();
			sa.Member = cell.Member;
			sa.NewValue = value;
			if (SetValueMember != null) {
				SetValueMember(this, sa);
				if (Updated != null) Updated();
			}
		}
	}

	// テキストボックスやコンボボックスでエンターが押された
	private void TextField_KeyUp(
		object	sender,
		System.Windows.Forms.KeyEventArgs e)
	{
		// Enter always reports, even when the text is unchanged, and records the text so that the
		// following Leave does not send it again.
		if (e.KeyCode == System.Windows.Forms.Keys.Return) {
			System.Windows.Forms.TextBox	tb
				= sender as System.Windows.Forms.TextBox;
			if (tb != null) {
				ValueChanged(tb.Text, tb.Tag);
				textboxValues_[tb] = tb.Text;
			}
			else {
				System.Windows.Forms.ComboBox	cb
					= sender as System.Windows.Forms.ComboBox;
				if (cb != null) {
					ValueChanged(cb.Text, cb.Tag);
				}
			}
		}
	}

	private void MaskedTextField_KeyUp(
		object	sender,
		System.Windows.Forms.KeyEventArgs e)
	{
		if (e.KeyCode == System.Windows.Forms.Keys.Return) {
			System.Windows.Forms.MaskedTextBox	mtb
				= sender as System.Windows.Forms.MaskedTextBox;
			// Enter in a masked box reports its text as shown, including any literal characters of
			// the mask.
			ValueChanged(mtb.Text, mtb.Tag);
		}
	}

	// テキストボックスやコンボボックスのテキストが変更された
	private void TextField_Changed(
		object						sender,
		System.EventArgs			e
	)
	{
		System.Windows.Forms.TextBox	b =
			sender as System.Windows.Forms.TextBox;
		if (b != null) {
			// A box that was never filled reports on its first Leave; after that only text that
			// differs from the last fill or report is sent.
			if (!textboxValues_.ContainsKey(b) || textboxValues_[b] != b.Text) {
				ValueChanged(b.Text, b.Tag);
				textboxValues_[b] = b.Text;
			}
		}
		else {
			System.Windows.Forms.ComboBox	cb =
				sender as System.Windows.Forms.ComboBox;
			if (cb != null) {
				ValueChanged(cb.Text, cb.Tag);
			}
		}
	}

	// パターンの決まった入力フィールドのフォーカスが外れた
	private void MaskedTextField_Changed(
		object						sender,
		System.EventArgs			e
	)
	{
		System.Windows.Forms.MaskedTextBox	mtb =
			sender as System.Windows.Forms.MaskedTextBox;
		// Masked boxes keep no last value, so every Leave reports the current text.
		ValueChanged(mtb.Text, mtb.Tag);
	}

	/// <summary>
	/// Pads ColumnStyles up to ColumnCount first, because the panel may have more columns than
	/// styles and indexing a missing style would throw.
	/// </summary>
	public static void AutoSizeColumns(System.Windows.Forms.TableLayoutPanel table)
	{
		while (table.ColumnStyles.Count < table.ColumnCount)
			table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		for (int i = 0; i < table.ColumnCount; i++) {
			table.ColumnStyles[i].SizeType
				= System.Windows.Forms.SizeType.AutoSize;
		}
	}
	/// <summary>
	/// The label is neither tagged nor registered, so FillMembers, GetControls and get never see
	/// it.
	/// </summary>
	public static System.Windows.Forms.Label CreateLabel(
		System.Windows.Forms.TableLayoutPanel p,
		string text, int col, int row)
	{
		System.Windows.Forms.Label		b = new System.Windows.Forms.Label();
		b.Text = text;
		b.Dock = System.Windows.Forms.DockStyle.Fill;
		p.Controls.Add(b, col, row);
		return b;
	}
}
}
