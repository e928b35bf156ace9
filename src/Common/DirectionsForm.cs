/*
 * Shows a table of address pairs as route legs, each row with two buttons that open directions
 * from the first address to the second or back, plus an "All" button for a route through every
 * address. Built from an address list, consecutive addresses become pairs; built from pairs, the
 * address list stays empty, so "All" does nothing. The rows are created in the Load handler, after
 * the designer layout exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Common
{
    public partial class DirectionsForm : Form
    {
        /// <summary>
        /// Example: addresses A, B, C give legs (A, B) and (B, C); fewer than two addresses give no
        /// legs.
        /// </summary>
        public DirectionsForm(List<MapAddress> list)
        {
            InitializeComponent();

            addresses = list;
            if (list.Count > 1)
            {
                for (int i = 1; i < list.Count; i++)
                {
                    // Pair is filled field by field, so it is a value type, and each Add stores
                    // its own copy.
                    MapAddress.Pair pair;
                    pair.Address1 = list[i - 1];
                    pair.Address2 = list[i];
                    list_.Add(pair);
                }
            }
        }

        public DirectionsForm(List<MapAddress.Pair> list)
        {
            InitializeComponent();
            // The address list stays empty here, so b_Click never opens a full route for this
            // form.
            list_ = list;
        }

        List<MapAddress> addresses = new List<MapAddress>();
        List<MapAddress.Pair> list_ = new List<MapAddress.Pair>();

        private void DirectionsForm_Load(object sender, EventArgs e)
        {
            // Designer rows are removed so that row indexes start at zero for the first leg.
            tbl.RowStyles.Clear();
            tbl.RowCount = 0;
            for (int index = 0; index < list_.Count; index++)
            {
                MapAddress.Pair pair = list_[index];
                // start
                Label lbl = new Label();
                lbl.Text = pair.Address1.Title;
                lbl.Dock = DockStyle.Fill;
                Label addr = new Label();
                addr.Text = pair.Address1.Address;
                addr.Dock = DockStyle.Fill;
                // finish
                Label fin = new Label();
                fin.Text = pair.Address2.Title;
                fin.Dock = DockStyle.Fill;
                Label addr2 = new Label();
                addr2.Text = pair.Address2.Address;
                addr2.Dock = DockStyle.Fill;

                // button start-finish
                tbl.Controls.Add(lbl, 0, index);
                tbl.Controls.Add(addr, 1, index);
                Button b = new Button();
                b.Text = "->";
                b.Dock = DockStyle.Fill;
                // The Tag carries the ordered pair that b1_Click reads; the back button below
                // stores the reverse order.
                b.Tag = new MapAddress[] { pair.Address1, pair.Address2 };
                // button finish-start
                Button b_ = new Button();
                b_.Text = "<-";
                b_.Dock = DockStyle.Fill;
                b_.Tag = new MapAddress[] { pair.Address2, pair.Address1 };

                tbl.Controls.Add(b, 2, index);
                tbl.Controls.Add(b_, 3, index);
                // Both buttons share one handler, and the direction comes only from each button's
                // Tag.
                b.Click += b1_Click;
                b_.Click += b1_Click;
                tbl.Controls.Add(fin, 4, index);
                tbl.Controls.Add(addr2, 5, index);
            }

            // last row
            // all
            Button bAll = new Button();
            bAll.Text = "All";
            bAll.Dock = DockStyle.Fill;
            // The "All" row sits right after the last leg and spans all six columns.
            tbl.Controls.Add(bAll, 0, list_.Count);
            tbl.SetColumnSpan(bAll, 6);
            bAll.Click += b_Click;

            // spacer
            tbl.Controls.Add(new Label(), 0, list_.Count + 1);
            
        }

        /// <summary>
        /// Needs at least two addresses, which only the address-list constructor supplies.
        /// </summary>
        void b_Click(object sender, EventArgs e)
        {
            if (addresses.Count > 1)
            {
                MapAddress.OpenGooglePoly(addresses);
            }

        }

        void b1_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                MapAddress[] maps = b.Tag as MapAddress[];
                // Senders whose Tag is not a two-element address array are ignored.
                if (maps != null && maps.Length == 2)
                {
                    MapAddress.OpenGoogle(maps[0], maps[1]);
                }
            }

        }
    }
}
