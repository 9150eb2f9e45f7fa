/*
 * Converts DateTime values to and from 100-nanosecond tick counts measured from the Unix epoch as
 * converted into the local zone, and formats second counts as compact hour-minute-second text.
 */
using System;
using UnityEngine;

public static class TimeParser
{
    public static long DateTimeToTicks(DateTime dt, float seconds_offset)
    {
        // Shifts dt by seconds_offset before measuring, so an offset of 60 adds 600000000 ticks.
        return DateTimeToTicks(dt.AddSeconds(seconds_offset));
    }


    public static long DateTimeToTicks(DateTime dt)
    {
        TimeSpan ts = dt - TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
        return ts.Ticks;
    }

    public static DateTime TicksToDateTime(long ticks)
    {
        DateTime utimeBase = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
        TimeSpan span = new TimeSpan(ticks);
        return utimeBase.Add(span);
    }

    public static string SecondsToTimeSpanStr(float sceconds)
    {
        // Fractions are truncated and zero leading units omitted: 3725 gives "1h2m5s" and 65 gives
        // "1m5s".
        TimeSpan ts = new TimeSpan(0, 0, (int)sceconds);
        if (ts.Hours == 0)
        {
            if (ts.Minutes == 0)
            {
                return String.Format("{0}s", ts.Seconds);
            }
            return String.Format("{0}m{1}s", ts.Minutes, ts.Seconds);
        }
        return String.Format("{0}h{1}m{2}s", ts.Hours, ts.Minutes, ts.Seconds);
    }

}
