/*
 * Null and emptiness tests: a string is empty when null or of length zero, a collection when null
 * or holding no items, and isNull compares the reference with null.
 */
using System.Collections;

// Emptiness and null checks.
public static class _v
{
    public static bool isEmpty(string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool isNotEmpty(string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    public static bool isNotEmpty(ICollection c)
    {
        return c != null && c.Count > 0;
    }

    public static bool isNull(object o)
    {
        return o == null;
    }

    public static bool isNotNull(object o)
    {
        return o != null;
    }
}
