/*
 * Tests for the Common library: per-type storage of dated state items and its date lookups, the
 * directions form built from a route or from address pairs, and the referral form's captions. The
 * Item helper builds each state item from a day, a state and an optional hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common;
using Xunit;

public class CommonTests
{
    class Status : StateDataItem { }
    class Level : StateDataItem { }

    /// <summary>
    /// The hour defaults to 0, so two items can share a day and still sort apart by hour.
    /// </summary>
    static T Item<T>(int day, uint state, int hour = 0) where T : StateDataItem, new()
    {
        T item = new T();
        item.Date = new DTime(new DateTime(2026, 1, day, hour, 0, 0));
        item.State = state;
        return item;
    }

    static DateTime Jan(int day) { return new DateTime(2026, 1, day); }

    [Fact]
    public void StatesAreFoundOnDates()
    {
        DataItemMultiStorage storage = new DataItemMultiStorage();
        // b9late has the same day and state as b9 but hour 18, so it sorts after b9.
        Status a1 = Item<Status>(1, 1), a5 = Item<Status>(5, 1), b9 = Item<Status>(9, 2), b9late = Item<Status>(9, 2, 18);
        Level l3 = Item<Level>(3, 5);
        storage.AddItem(b9late);
        storage.AddItem(b9);
        storage.AddItem(a5);
        storage.AddItem(a1);
        storage.AddItem(l3);
        // Only Status gets a description, so Type(Level) is expected to be null even though a
        // Level item is stored.
        storage.AddType(new DataItemDescription(typeof(Status)));

        Assert.Equal(typeof(Status), storage.Type(typeof(Status)).Type);
        Assert.Null(storage.Type(typeof(Level)));
        Assert.Equal(new DataItem[] { a1, a5, b9, b9late }, storage.GetItems(typeof(Status)));
        Assert.Equal(new DataItem[] { b9late, b9, a5, a1 }, storage.ReversedItems(typeof(Status)));
        // l3 (day 3) comes last, so a multi-type query returns items grouped in the order of the
        // type array rather than merged by date.
        Assert.Equal(new DataItem[] { a1, a5, b9, b9late, l3 }, storage.GetItems(new[] { typeof(Status), typeof(Level) }));
        // With true, Sort is expected to return items newest first and to leave out b9, which
        // shares day and state with b9late.
        Assert.Equal(new DataItem[] { b9late, a5 }, DataItemMultiStorage.Sort(new List<DataItem> { a5, b9, b9late }, true));
        // On day 10 the latest stored day is 9, and both day-9 items are returned in ascending
        // order.
        Assert.Equal(new DataItem[] { b9, b9late }, storage.ActiveOnDate(Jan(10), typeof(Status)));
        Assert.Same(a5, storage.FirstActiveOnDate(Jan(8), typeof(Status)));
        // l3 lies on day 3, after day 2, so nothing is active yet.
        Assert.Empty(storage.ActiveOnDate(Jan(2), typeof(Level)));
        Assert.Null(storage.FirstActiveOnDate(Jan(2), typeof(Level)));

        // On day 6, a1 is returned rather than a5 because both carry state 1 and the run's first
        // item wins. On day 10, b9 leads the state-2 run in the same way.
        Assert.Same(a1, StateDataItem.DistinctItemOnDate(Jan(6), storage, typeof(Status), false));
        Assert.Same(b9, StateDataItem.DistinctItemOnDate(Jan(10), storage, typeof(Status), false));
        Assert.Null(StateDataItem.DistinctItemOnDate(Jan(2), storage, typeof(Level), false));
        // With the last argument true, l3 is expected even though it lies after day 2.
        Assert.Same(l3, StateDataItem.DistinctItemOnDate(Jan(2), storage, typeof(Level), true));
        // The query date is midnight of day 9, yet b9late (hour 18) is returned, so all items on
        // the query's day count and the latest one wins.
        Assert.Same(b9late, StateDataItem.ItemOnDate(Jan(9), storage, typeof(Status)));
        Assert.Null(StateDataItem.ItemOnDate(Jan(2), storage, typeof(Level)));
        Assert.Same(l3, StateDataItem.ItemOnDate(Jan(2), storage, typeof(Level), true));
        // These overloads take a state first: state 1 on day 8 gives a5, and state 2 searched from
        // day 2 with true gives the later b9.
        Assert.Same(a5, StateDataItem.ItemOnDate(1, Jan(8), storage, typeof(Status), false));
        Assert.Same(b9, StateDataItem.ItemOnDate(2, Jan(2), storage, typeof(Status), true));

        storage.RemoveItem(b9late);
        storage.AddItem(Item<Status>(20, 3));
        // a5 is included because it is still active at the interval start. In the next check, b9
        // at exactly midnight of day 9 is left out, so the end bound is exclusive.
        Assert.Equal(new[] { a5, b9 }, StateDataItem.ItemsInInterval(Jan(7), Jan(15), storage, typeof(Status)));
        Assert.Equal(new[] { a1, a5 }, StateDataItem.ItemsInInterval(Jan(1), Jan(9), storage, typeof(Status)));
        // After clearing, both the ascending and the reversed views are expected to be empty.
        storage.ClearItems(typeof(Status));
        Assert.Empty(storage.GetItems(typeof(Status)));
        Assert.Empty(storage.ReversedItems(typeof(Status)));
    }

    static MapAddress Address(string title, string address)
    {
        return new MapAddress { Title = title, Address = address };
    }

    [Fact]
    public void DirectionsFormShowsOneRowPerLeg()
    {
        // Three stops make two legs, so two leg rows come before the All row.
        List<MapAddress> route = new List<MapAddress> { Address("Home", "1 Main St, Springfield"), Address("Shop", "2 Oak Ave"), Address("Work", "3 Elm Rd") };
        using (DirectionsForm form = new DirectionsForm(route))
        {
            form.Show();
            TableLayoutPanel tbl = form.Controls.OfType<TableLayoutPanel>().Single();
            // In each leg row, columns 0–1 hold the start stop's title and address, columns 2–3
            // hold the forward and back buttons, and columns 4–5 hold the end stop.
            Assert.Equal(new[] { "Home", "1 Main St, Springfield", "->", "<-", "Shop", "2 Oak Ave" },
                Enumerable.Range(0, 6).Select(c => tbl.GetControlFromPosition(c, 0).Text));
            Assert.Equal("Work", tbl.GetControlFromPosition(4, 1).Text);
            Assert.Equal("All", tbl.GetControlFromPosition(0, 2).Text);
            // The All button spans all six columns.
            Assert.Equal(6, tbl.GetColumnSpan(tbl.GetControlFromPosition(0, 2)));

            // Each arrow button's Tag holds its leg's addresses, forward for one arrow and
            // reversed for the other.
            MapAddress[] there = (MapAddress[])tbl.GetControlFromPosition(2, 1).Tag;
            MapAddress[] back = (MapAddress[])tbl.GetControlFromPosition(3, 1).Tag;
            // GoogleUrl joins the addresses as percent-encoded path segments, with a space
            // becoming %20 and a comma %2C.
            Assert.Equal("https://www.google.com/maps/dir/2%20Oak%20Ave/3%20Elm%20Rd", MapAddress.GoogleUrl(there.ToList()));
            Assert.Equal("https://www.google.com/maps/dir/3%20Elm%20Rd/2%20Oak%20Ave", MapAddress.GoogleUrl(back.ToList()));
            Assert.Equal("https://www.google.com/maps/dir/1%20Main%20St%2C%20Springfield/2%20Oak%20Ave/3%20Elm%20Rd", MapAddress.GoogleUrl(route));
        }
        MapAddress.Pair pair = new MapAddress.Pair { Address1 = route[0], Address2 = route[2] };
        // A list of pairs gives one row per pair, so the All button moves up to row 1.
        using (DirectionsForm form = new DirectionsForm(new List<MapAddress.Pair> { pair }))
        {
            form.Show();
            TableLayoutPanel tbl = form.Controls.OfType<TableLayoutPanel>().Single();
            Assert.Equal("Work", tbl.GetControlFromPosition(4, 0).Text);
            ((Button)tbl.GetControlFromPosition(0, 1)).PerformClick();
        }
    }

    [Fact]
    public void ReferralFormShowsItsCaptions()
    {
        using (InputRefferalForm form = new InputRefferalForm())
        {
            form.Show();
            // Captions are sorted so the check does not depend on the order of the controls.
            Assert.Equal(new[] { "FirstName:", "Lastname:", "SSN:" }, form.Controls.OfType<Label>().Select(l => l.Text).OrderBy(t => t));
        }
    }
}
