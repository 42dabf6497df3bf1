// The host program: the engine's part and no more. It sets the Application paths, registers the
// game's scenes and prefabs (what the Unity editor's scene files hold), loads UpgradeScene and runs
// frames until the app quits. It prints screen texts and the log, and takes typed lines: a GameObject
// path clicks it; `pause`, `resume` and `quit`.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class GameHost
{
    /// <summary>
    /// Key passed to RegisterPrefab for the LoadingLayer factory; code that loads this prefab has
    /// to use the identical string.
    /// </summary>
    public const string LoadingLayerPrefab = "Assets/Modular/Common/LoadingLayer.prefab";

    /// <summary>
    /// Resolves both folders to absolute paths; with the defaults and a working directory of /w,
    /// dataPath is /w/example/data, streamingAssetsPath /w/example/data/StreamingAssets and
    /// persistentDataPath /w/PersistentData.
    /// </summary>
    public static void SetPaths(string dataDir, string writableDir)
    {
        Application.dataPath = Path.GetFullPath(dataDir);
        Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
        Application.persistentDataPath = Path.GetFullPath(writableDir);
    }

    /// <summary>
    /// Every node gets a RectTransform, as UI objects do; SetParent with false keeps the local
    /// position instead of recomputing it from world space, and the active flag is applied after
    /// parenting.
    /// </summary>
    static GameObject Node(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    /// <summary>
    /// Progress bar image named proBar; the upgrade layer starts it at 0 and the loading layer at
    /// 0.03.
    /// </summary>
    static Image Bar(Transform parent, float fill)
    {
        var bar = Add<Image>("proBar", parent);
        bar.fillAmount = fill;
        return bar;
    }

    /// <summary>
    /// Each factory builds by hand the hierarchy a scene file would hold and sets the component
    /// fields directly; names matter because PathOf prints them and typed click paths must match
    /// them, for example Canvas/UpgradeScene/UpgradeDialogLayer/nodeNotice/BtnNoticeSure.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("UpgradeScene", () =>
        {
            var canvas = Node("Canvas", null).transform;
            var scene = Add<UpgradeScene>("UpgradeScene", canvas);
            var layer = scene.upgradeLayer = Add<UpgradeLayer>("UpgradeLayer", scene.transform);
            layer.txtVersion = Add<Text>("txtVersion", layer.transform);
            layer.txtMsg = Add<Text>("txtMsg", layer.transform);
            layer.txtHealthAdvice = Add<Text>("txtHealthAdvice", layer.transform);
            layer.proBar = Bar(layer.transform, 0);
            layer.layerpos = Node("layerpos", layer.transform).transform;
            // The dialog layer and both of its panels start inactive, so their buttons become
            // clickable only after game code activates them.
            var dialog = scene.DialogLayer = Add<UpgradeDialogLayer>("UpgradeDialogLayer", scene.transform, false);
            dialog.nodeNotice = Node("nodeNotice", dialog.transform, false);
            dialog.TxtNotice = Add<Text>("TxtNotice", dialog.nodeNotice.transform);
            dialog.BtnNoticeSure = Add<Button>("BtnNoticeSure", dialog.nodeNotice.transform);
            // The notice button's label is kept in a field; the pop-up sure button's label below
            // is created but not kept.
            dialog.TxtBtnNoticeSure = Add<Text>("Text", dialog.BtnNoticeSure.transform);
            dialog.BtnNoticeOpen = Add<Button>("BtnNoticeOpen", dialog.nodeNotice.transform, false);
            dialog.nodePop = Node("nodePop", dialog.transform, false);
            dialog.TxtPop = Add<Text>("TxtPop", dialog.nodePop.transform);
            dialog.BtnPopSure = Add<Button>("BtnPopSure", dialog.nodePop.transform);
            Add<Text>("Text", dialog.BtnPopSure.transform);
            dialog.BtnPopCancel = Add<Button>("BtnPopCancel", dialog.nodePop.transform);
            // Reporter is a separate root object, outside the Canvas.
            scene.Reporter = Add<Reporter>("Reporter", null);
        });
        // Login and main scenes differ only in the sceneType set on the same StartScene component.
        EngineHost.RegisterScene("LoginScene", () => Add<StartScene>("StartScene", null).sceneType = SceneType.LOGIN);
        EngineHost.RegisterScene("MainScene", () => Add<StartScene>("StartScene", null).sceneType = SceneType.HALL);
        EngineHost.RegisterScene("LoadingScene", () =>
        {
            Add<StartScene>("StartScene", null).sceneType = SceneType.LOADING;
            Add<LoadingScene>("LoadingScene", null);
        });
        // imgAppbg is its own root object, not a child of ReloadingScene.
        EngineHost.RegisterScene("ReloadingScene", () => Add<ReloadingScene>("ReloadingScene", null).imgAppbgObj = Node("imgAppbg", null));
        EngineHost.RegisterPrefab(LoadingLayerPrefab, () =>
        {
            var layer = Add<LoadingLayer>("LoadingLayer", null);
            layer.txtPro = Add<Text>("txtPro", layer.transform);
            layer.txtTip = Add<Text>("txtTip", layer.transform);
            layer.proBar = Bar(layer.transform, 0.03f);
            layer.node = Node("node", layer.transform);
            return layer.gameObject;
        });
    }

    /// <summary>
    /// Builds the path from the root down by recursing to the parent first; txtMsg in the upgrade
    /// scene prints as Canvas/UpgradeScene/UpgradeLayer/txtMsg.
    /// </summary>
    static string PathOf(Transform t)
    {
        return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
    }

    public static void Main(string[] args)
    {
        // The first argument is the data folder and the second the writable folder; missing ones
        // fall back to example/data and PersistentData, relative to the working directory.
        SetPaths(args.Length > 0 ? args[0] : "example/data", args.Length > 1 ? args[1] : "PersistentData");
        Register();
        // Log output is added as a subscriber, while the text hook is assigned and so replaces any
        // earlier one.
        EngineHost.LogReceived += (type, msg) => Console.WriteLine("[" + type + "] " + msg);
        EngineHost.TextChanged = text => Console.WriteLine("[screen] " + PathOf(text.transform) + ": " + text.text);
        var lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so a background thread feeds a concurrent queue that the frame
        // loop drains; it stops when input ends and does not keep the process alive after Main
        // returns.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l.Trim()); }) { IsBackground = true }.Start();
        // The host stands in for the phone's player, so pause and resume reach Lua's appFocus.
        Application.platform = RuntimePlatform.Android;
        // The first scene loads only after paths, factories, output hooks and platform are in
        // place.
        EngineHost.LoadScene("UpgradeScene");
        while (!EngineHost.QuitRequested)
        {
            while (lines.TryDequeue(out var line))
            {
                // quit leaves Main at once, without running another frame.
                if (line == "quit") return;
                // pause and resume map to Pause(true) and Pause(false); blank lines are ignored
                // and any other line is taken as a path to click.
                if (line == "pause" || line == "resume") EngineHost.Pause(line == "pause");
                else if (line != "" && !EngineHost.Click(line)) Console.WriteLine("[host] no active object at " + line);
            }
            // One frame, then 33 ms of sleep, so at most about 30 frames per second.
            EngineHost.Step();
            Thread.Sleep(33);
        }
    }
}
