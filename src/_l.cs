/*
 * Logs to Unity's console and forwards each message to LogSender with a [L], [W] or [E] prefix. l
 * is dropped entirely while isDebug is false; warnings and errors always go out. string.Format
 * runs only when arguments are given, so a message with braces and no arguments is printed as it
 * is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

// Log helpers: Unity's console, plus the log monitor while LogSender is connected.
public static class _l
{
    public static bool isDebug = true;
    public static bool isPrint = false;

    private static readonly Dictionary<string, Stopwatch> s_times = new Dictionary<string, Stopwatch>();
    /// <summary>
    /// Per-thread guard: a log call made while the same thread is already forwarding a line is
    /// printed but not forwarded, which stops a loop if sending itself logs.
    /// </summary>
    [ThreadStatic] private static bool s_sending;

    private static string F(string fmt, object[] args)
    {
        return args != null && args.Length > 0 ? string.Format(fmt, args) : fmt;
    }

    private static void Send(string level, string msg)
    {
        if (s_sending)
        {
            return;
        }
        s_sending = true;
        try
        {
            LogSender.Instance.Send(level + " " + msg);
        }
        finally
        {
            s_sending = false;
        }
    }

    public static void l(string fmt, params object[] args)
    {
        if (!isDebug)
        {
            return;
        }
        string msg = F(fmt, args);
        Debug.Log(msg);
        Send("[L]", msg);
    }

    public static void w(string msg)
    {
        Debug.LogWarning(msg);
        Send("[W]", msg);
    }

    public static void w(string tag, string fmt, params object[] args)
    {
        w("[" + tag + "] " + F(fmt, args));
    }

    public static void e(string fmt, params object[] args)
    {
        string msg = F(fmt, args);
        Debug.LogError(msg);
        Send("[E]", msg);
    }

    public static void e(Exception e)
    {
        _l.e(e.ToString());
    }

    /// <summary>
    /// The first call for a tag starts its stopwatch and reports 0ms; later calls report
    /// milliseconds since then, and the stopwatch is never reset.
    /// </summary>
    public static void time(string tag, string msg)
    {
        long ms;
        lock (s_times)
        {
            if (!s_times.TryGetValue(tag, out Stopwatch sw))
            {
                sw = Stopwatch.StartNew();
                s_times[tag] = sw;
            }
            ms = sw.ElapsedMilliseconds;
        }
        l("[time:{0}] {1}ms {2}", tag, ms, msg);
    }
}
