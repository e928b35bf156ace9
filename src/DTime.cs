using System;

/// <summary>
/// One point in time. Records keep their dates as DTime, so getDate finds them.
/// </summary>
public class DTime
{
    public DTime(DateTime value)
    {
        value_ = value;
    }

    public DateTime Value
    {
        get { return value_; }
    }

    /// <summary>
    /// The calendar day, without the time.
    /// </summary>
    public DateTime Date
    {
        get { return value_.Date; }
    }

    public static DTime Now
    {
        get { return new DTime(DateTime.Now); }
    }

    public static string ToMMddyyyy(DTime date, string sep)
    {
        return ToMMddyyyy(date.Value, sep);
    }

    /// <summary>
    /// Month, day and year, joined by sep: 12/31/2026 with "/".
    /// </summary>
    public static string ToMMddyyyy(DateTime date, string sep)
    {
        return string.Format("{0:00}{3}{1:00}{3}{2:0000}", date.Month, date.Day, date.Year, sep);
    }

    /// <summary>
    /// The 12-hour time with AM or PM, e.g. "09:05:07 PM".
    /// </summary>
    public static string ToPM_AM_Time(TimeSpan time)
    {
        return new DateTime(time.Ticks).ToString("hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
    }

    DateTime value_;
}
