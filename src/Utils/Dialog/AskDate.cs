/*
 * A modal date dialog: a short-format picker, an optional Empty box that disables the picker while
 * checked, and OK and Cancel buttons whose DialogResult closes the form. UseEmpty must be set
 * before the dialog is shown, because OnLoad is where it decides whether Empty is visible.
 */
using System;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for a date. With UseEmpty the user may also choose no date, which gives a null Date.
    /// </summary>
    public class AskDate : Form
    {
        private DateTimePicker picker;
        private CheckBox empty;
        private Button ok;
        private Button cancel;

        public AskDate()
        {
            picker = new DateTimePicker();
            picker.Format = DateTimePickerFormat.Short;
            picker.SetBounds(12, 12, 200, 20);
            empty = new CheckBox();
            empty.Text = "Empty";
            empty.SetBounds(12, 40, 200, 20);
            empty.CheckedChanged += delegate { picker.Enabled = !empty.Checked; };
            ok = new Button();
            ok.Text = "OK";
            // Setting DialogResult on the button closes a form opened with ShowDialog and returns
            // that result, so no click handler is needed.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(56, 70, 75, 23);
            cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(137, 70, 75, 23);
            Controls.AddRange(new Control[] { picker, empty, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(224, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            Text = "Date";
        }

        public bool UseEmpty = false;

        protected override void OnLoad(EventArgs e)
        {
            empty.Visible = UseEmpty;
            base.OnLoad(e);
        }

        /// <summary>
        /// Shown when the dialog opens; after OK, the chosen date, or null for an empty date.
        /// </summary>
        public DTime Date
        {
            // Without UseEmpty a checked Empty box is ignored: setting Date to null checks the
            // hidden box, yet reading Date still gives the picker's value.
            get { return UseEmpty && empty.Checked ? null : new DTime(picker.Value); }
            set
            {
                // For null the picker keeps whatever value it had; only the checkbox records the
                // empty choice.
                empty.Checked = value == null;
                if (value != null)
                    picker.Value = value.Value;
            }
        }
    }
}
