/*
 * Returns the milliseconds since the Unix epoch in UTC, as a string.
 */
using System;
using UnityEngine;

public class Utils
{
    public static string GetTimeStamp()
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64(ts.TotalMilliseconds).ToString();
    }
}
