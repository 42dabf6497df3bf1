// Stand-in for the Unity engine (not Unity itself): time, application, log, player prefs, screen,
// yield instructions and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error = 0, Warning = 2, Log = 3 }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// This returns the stepped game time set by Advance, so it stands still within a frame,
        /// whereas Unity's realtimeSinceStartup is wall-clock time that moves on inside a frame and
        /// while the game is paused.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string dataPath = Path.GetFullPath("Data");
        public static string persistentDataPath = Path.GetFullPath("PersistentData");
        public static string streamingAssetsPath = Path.GetFullPath("Data/StreamingAssets");

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
        }

        /// <summary>
        /// This only logs the URL, whereas Unity hands it to the system browser or to the app
        /// registered for it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { EngineHost.Log(LogType.Log, message + ""); }
        public static void LogWarning(object message) { EngineHost.Log(LogType.Warning, message + ""); }
        public static void LogError(object message) { EngineHost.Log(LogType.Error, message + ""); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    // Kept in a JSON file beside persistentDataPath, so a second launch sees them.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static string FilePath { get { return Application.persistentDataPath.TrimEnd('/') + ".prefs.json"; } }

        static Dictionary<string, string> Values()
        {
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }
            return values;
        }

        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values())); }

        public static string GetString(string key, string defaultValue = "") { return Values().TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// The whole file is rewritten on every call, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values()[key] = value; Save(); }
        public static void DeleteAll() { Values().Clear(); Save(); }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static ScreenOrientation orientation;
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal bool done;
        public virtual bool isDone { get { return done; } }
        public virtual float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public static class GUILayout
    {
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void Box(string text) { EngineHost.Box = text; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            if (EngineHost.scenes.ContainsKey(sceneName)) EngineHost.sceneLoads.Add(op);
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded");
            return op;
        }
    }
}
