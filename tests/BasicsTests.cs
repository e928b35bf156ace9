/*
 * Checks Record field access and copying, DBRecord reading one database row, the sorted date
 * storages, the Logger's level, flag and file behavior, and HTTPUtils.GetRequest against a local
 * HttpListener. The database test needs the connection from Helpers.Open. Logger settings are
 * static, so the logging test resets them in finally for the other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CMN;
using Common;
using Xunit;
using Record = CMN.Record;

public class BasicsTests
{
    /// <summary>
    /// getIRecord lets dotted paths resolve: "child.name" reads name from Child, while any other
    /// prefix gets null and so does the whole lookup.
    /// </summary>
    class Parent : Record
    {
        public Record Child = Record.Create("name", "kid");
        public override Utils.IRecord getIRecord(string member) { return member == "child" ? Child : null; }
    }

    [Fact]
    public void RecordsReadAndWriteTheirFields()
    {
        Parent r = new Parent();
        r.set("n", 5);
        r.set("flags", "01");
        Assert.Equal(5u, r.getUInt("n"));
        Assert.Equal(7, r.getInt("missing", 7));
        Assert.Equal("kid", r.get("child.name"));
        Assert.Null(r.get("other.name"));
        // A checklist is a string of '0' and '1' by position: "01" has position 1 set.
        Assert.True(r.getCheckListValue("flags", 1));
        r.setCheckListValue("flags", 4, true);
        // Setting position 4 pads the shorter string with zeros, giving "01001"; reading a
        // position past the end, such as 9, gives false.
        Assert.Equal("01001", r.getString("flags"));
        Assert.False(r.getCheckListValue("flags", 9));

        Record copy = new Record();
        // With false only the listed keys a and c are copied.
        Record.copy(Record.Create("a", 1, "b", 2, "c", 3), copy, "a, c", false);
        Assert.Equal(new[] { "a", "c" }, copy.keys());
        // With the default last argument the listed key is skipped instead, and the target ends
        // with only b, so the earlier a and c are gone.
        Record.copy(Record.Create("a", 1, "b", 2), copy, "a");
        Assert.Equal(new[] { "b" }, copy.keys());
        // Create takes name and value pairs; an odd count throws.
        Assert.Throws<IndexOutOfRangeException>(() => Record.Create("a"));
    }

    [Fact]
    public void DBRecordReadsARow()
    {
        using (var conn = Helpers.Open())
        using (var r = SqlMacros.QueryCommand("select 5 as n, 'x' as s, timestamp '2026-12-31 21:05:07' as d, null as z", conn).ExecuteReader())
        {
            Assert.True(r.Read());
            Assert.IsType<DTime>(DBRecord.get(r, "d"));
            DBRecord rec = new DBRecord();
            Assert.True(rec.ReadFields(r));
            Assert.Equal(5, rec.getInt("n"));
            Assert.Equal("x", rec.getString("s"));
            Assert.Equal(new DateTime(2026, 12, 31, 21, 5, 7), rec.getDate("d").Value);
            Assert.True(rec.ContainsKey("z"));
            Assert.Null(rec.get("z"));
            // One missing column among those asked for makes ReadFields return false.
            Assert.False(rec.ReadFields(r, new[] { "s", "nope", "n" }));
        }
    }

    class Dated : IDateItem
    {
        public Dated(int day) { Date = new DateTime(2026, 1, day); }
        public DateTime Date { get; set; }
    }

    class OtherDated : Dated
    {
        public OtherDated(int day) : base(day) { }
    }

    [Fact]
    public void DateItemStoragesFindItemsByDate()
    {
        DateItemStorage s = new DateItemStorage();
        Dated d1 = new Dated(1), d10 = new Dated(10), d20 = new Dated(20);
        s.Add(d20);
        s.Add(d1);
        s.Add(d10);
        // Two items on the same date are refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => s.Add(new Dated(10)));
        Assert.Equal(new IDateItem[] { d1, d10, d20 }, s.Items);
        // ActiveOnDate gives the latest item on or before the date: the 15th falls after d10 and
        // before d20; a date before every item gives null.
        Assert.Same(d10, s.ActiveOnDate(new DateTime(2026, 1, 15)));
        Assert.Null(s.ActiveOnDate(new DateTime(2025, 12, 31)));
        // The interval also yields the item already active at its start (d10), not only those
        // dated inside it.
        Assert.Equal(new IDateItem[] { d10, d20 }, s.ActiveOnInterval(new DateTime(2026, 1, 15), new DateTime(2026, 1, 25)));
        Assert.Same(d20, s.Last());
        // A different object with the same date removes d20, so removal matches by date.
        s.Remove(new Dated(20));
        Assert.Same(d10, s.Last());

        DateItemTypedStorage typed = new DateItemTypedStorage();
        OtherDated o5 = new OtherDated(5);
        typed.Add(d1);
        typed.Add(o5);
        // The typed storage groups by exact runtime type: OtherDated o5 is not listed under Dated,
        // and an unknown type gives null.
        Assert.Equal(new IDateItem[] { d1 }, typed.Items(typeof(Dated)));
        Assert.Same(o5, typed.ActiveOnDate(new DateTime(2026, 2, 1), typeof(OtherDated)));
        Assert.Same(o5, typed.Last(typeof(OtherDated)));
        Assert.Null(typed.ActiveOnInterval(DateTime.MinValue, DateTime.MaxValue, typeof(string)));
        typed.Remove(o5);
        Assert.Empty(typed.Items(typeof(OtherDated)));
    }

    [Fact]
    public void LoggerWritesWhatItsLevelAndFlagsLetThrough()
    {
        // The folder is new, so the file and its directory must be created by the logger.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log.txt");
        List<string> seen = new List<string>();
        Logger.Path = path;
        Logger.func = seen.Add;
        Logger.MultiThread = true;
        try
        {
            Logger.Log("shown");
            Logger.Log("hidden", 1);
            Logger.Trace("trace hidden");
            // At level 0 only level-0 Log calls are kept; at level 100 a Trace passes only when
            // its flag is set, so 3 passes and 4 does not.
            Logger.Level = 100;
            Logger.Flags[3] = true;
            Logger.Trace("flag on", 3);
            Logger.Trace("flag off", 4);
            // A failed append must not keep other threads from logging.
            Assert.Throws<UnauthorizedAccessException>(() => Logger.FileLog("to a folder", Path.GetTempPath()));
            Thread other = new Thread(() => Logger.FileLog("other thread", path)) { IsBackground = true };
            other.Start();
            Assert.True(other.Join(5000));
        }
        finally
        {
            Logger.Level = 0;
            Logger.Flags.Clear();
            Logger.func = null;
            Logger.MultiThread = false;
        }
        Assert.Equal(new[] { "shown", "flag on" }, seen);
        string[] lines = File.ReadAllLines(path);
        Assert.Equal(3, lines.Length);
        // Each file line is the MM/dd/yyyy date, a 12-hour time, a tab and the message: "shown",
        // "flag on" and "other thread" make three.
        Assert.Matches(@"^\d\d/\d\d/\d{4} (0\d|1[0-2]):\d\d:\d\d [AP]M\tshown$", lines[0]);
        // 21:05:07 becomes 09:05:07 PM, and midnight becomes 12:00:00 AM.
        Assert.Equal("09:05:07 PM", DTime.ToPM_AM_Time(new TimeSpan(21, 5, 7)));
        Assert.Equal("12:00:00 AM", DTime.ToPM_AM_Time(TimeSpan.Zero));
    }

    [Fact]
    public void GetRequestReadsTheBody()
    {
        HttpListener listener = new HttpListener();
        int port = new Random().Next(20000, 30000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Thread server = new Thread(() =>
        {
            // The server answers exactly the two requests below, echoing each path after "hello ".
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext ctx = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("hello " + ctx.Request.Url.AbsolutePath);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        });
        server.Start();
        try
        {
            string response = null;
            Assert.Equal("OK", HTTPUtils.GetRequest("http://127.0.0.1:" + port + "/a", ref response));
            Assert.Equal("hello /a", response);
            Assert.Equal("OK", HTTPUtils.GetRequest("http://127.0.0.1:" + port + "/chunked", false, 3, ref response));
            Assert.Equal("hello /chunked", response);
        }
        finally
        {
            // Once the listener is closed, a request fails and leaves the response as an empty
            // string; an unparsable address also fails.
            server.Join(5000);
            listener.Close();
        }
        string failed = null;
        Assert.NotEqual("OK", HTTPUtils.GetRequest("http://127.0.0.1:" + port + "/", ref failed));
        Assert.Equal("", failed);
        Assert.NotEqual("OK", HTTPUtils.GetRequest("not a url", ref failed));
    }
}
