/*
 * Converts values that may be LitJson JsonData: Val unwraps strings, ints, longs, doubles and
 * booleans, turns other JSON such as arrays and objects into JSON text, and passes non-JSON values
 * through. ToInt, ToLong and ToStr then use Convert with the invariant culture, so a double 2.5
 * becomes 2 and 3.5 becomes 4.
 */
using System;
using System.Globalization;
using LitJson;

// Conversions of JSON values and strings, and byte sizes as text.
public static class _c
{
    private static object Val(object o)
    {
        JsonData j = o as JsonData;
        if (j == null)
        {
            return o;
        }
        if (j.IsString)
        {
            return (string)j;
        }
        if (j.IsInt)
        {
            return (int)j;
        }
        if (j.IsLong)
        {
            return (long)j;
        }
        if (j.IsDouble)
        {
            return (double)j;
        }
        if (j.IsBoolean)
        {
            return (bool)j;
        }
        return j.ToJson();
    }

    public static int ToInt(object o)
    {
        return Convert.ToInt32(Val(o), CultureInfo.InvariantCulture);
    }

    public static long ToLong(object o)
    {
        return Convert.ToInt64(Val(o), CultureInfo.InvariantCulture);
    }

    public static string ToStr(object o)
    {
        return Convert.ToString(Val(o), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Below 1024 truncated bytes, below 1 MiB kilobytes, else megabytes with two decimals: 1536
    /// gives 1.50KB and 5242880 gives 5.00MB.
    /// </summary>
    public static string ToNetSize(double bytes)
    {
        if (bytes < 1024)
        {
            return (long)bytes + "B";
        }
        if (bytes < 1024 * 1024)
        {
            return (bytes / 1024).ToString("0.00", CultureInfo.InvariantCulture) + "KB";
        }
        return (bytes / 1024 / 1024).ToString("0.00", CultureInfo.InvariantCulture) + "MB";
    }
}
