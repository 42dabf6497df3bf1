/*
 * Shared harness for the game tests. Reset gives each test a new temporary root with data and
 * persistent paths. It copies in the sample StreamingAssets and server data, starts the local
 * upgrade server, and routes HttpClient's default proxy to it. Restart rebuilds only the engine
 * and singleton state and keeps the folders. It must run before the folders change, because it
 * disposes Lua and the log sender that use them. The remaining helpers write zips and server
 * settings, search the engine log, and step frames.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a new engine, new game singletons and new folders, with the host's scenes
// registered and every HTTP request taken to a new upgrade server stand-in through the proxy setting.
public static class TestEnv
{
    public static string Root, ServerDir;
    public static UpgradeServer.StandInServer Server;
    public static string RepoData = FindRepoData();
    public static string Writable { get { return Application.persistentDataPath + "/"; } }
    public static string Streaming { get { return Application.streamingAssetsPath + "/"; } }

    static string FindRepoData()
    {
        // Walks up from the test binaries until a folder containing example/data is found. At the
        // drive root GetDirectoryName gives null, and Path.Combine then throws instead of looping.
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "example", "data"))) dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "example", "data");
    }

    // runMode: the contents of Library/runMode.dat, or null for none (PACK mode by default).
    public static void Reset(string runMode = null, bool sampleData = true)
    {
        Restart();
        Root = Directory.CreateTempSubdirectory("game").FullName;
        // The current directory is the root so that the relative Library/runMode.dat lands inside
        // it.
        Directory.SetCurrentDirectory(Root);
        GameHost.SetPaths(Root + "/Data", Root + "/Persistent");
        Directory.CreateDirectory(Application.streamingAssetsPath);
        // With sampleData false, StreamingAssets exists but is left empty.
        if (sampleData) Copy(Path.Combine(RepoData, "StreamingAssets"), Application.streamingAssetsPath);
        if (runMode != null)
        {
            Directory.CreateDirectory("Library");
            File.WriteAllText("Library/runMode.dat", runMode);
        }
        // The previous test's server is stopped before the new one starts on the port that Start
        // returns.
        Server?.Stop();
        ServerDir = Root + "/server";
        Copy(Path.Combine(RepoData, "server"), ServerDir);
        Server = new UpgradeServer.StandInServer(ServerDir);
        // Every HttpClient request goes through this proxy, so any host named in the settings
        // reaches the local server.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.Start());
    }

    // A new start of the app: new engine state and game singletons, the host's scenes, same folders.
    public static void Restart()
    {
        if (!LuaMgr.IS_LUA_DISPOSE) LuaMgr.Instance.DisposeLua();
        LogSender.Instance.Dispose();
        EngineHost.Reset();
        // Clears each static field whose type is its own declaring class, such as an Instance
        // field, so the next access builds a new singleton. Read-only fields, constants and open
        // generic types are skipped, and other statics keep their values.
        foreach (var t in typeof(GameMgr).Assembly.GetTypes())
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (f.FieldType == t && !f.IsInitOnly && !f.IsLiteral && !t.IsGenericTypeDefinition) f.SetValue(null, null);
        GameHost.Register();
    }

    static void Copy(string from, string to)
    {
        // Copies recursively, creating folders and overwriting existing files.
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var dest = Path.Combine(to, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(f, dest, true);
        }
    }

    // Writes a zip; a value is either a string or a byte[].
    public static string Zip(string path, params (string name, object data)[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var s = zip.CreateEntry(name).Open())
                {
                    // A byte array is written unchanged; anything else is cast to string and
                    // encoded as UTF-8, so other types throw InvalidCastException.
                    var bytes = data as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)data);
                    s.Write(bytes, 0, bytes.Length);
                }
        return path;
    }

    /// <summary>
    /// Writes settings.json into the server folder, the file the upgrade tests change between
    /// starts to set the server's answers.
    /// </summary>
    public static void Settings(string json) { File.WriteAllText(ServerDir + "/settings.json", json); }

    public static bool Logged(string part)
    {
        lock (EngineHost.Logs) return EngineHost.Logs.Any(l => l.Contains(part));
    }

    /// <summary>
    /// Steps the engine until done returns true or the time limit passes, and returns whether done
    /// was reached.
    /// </summary>
    public static bool Run(Func<bool> done, float seconds = 20) { return EngineHost.RunUntil(done, seconds); }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step();
    }

    public static T Find<T>(string path) { return GameObject.Find(path).GetComponent<T>(); }

    public static string Text(string path) { return Find<UnityEngine.UI.Text>(path).text; }
}
