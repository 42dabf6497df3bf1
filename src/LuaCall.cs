/*
 * Static entry points that the XLua attribute exposes to Lua. The loading calls start coroutines
 * on GameMgr and return at once, reporting through their callbacks. LoadPrefab returns a new
 * instance, or null when BundleMgr finds none; GetVersionStr is empty until UpgradeMgr has a
 * config, else 1.2 and 5 give 1.2.5. RestartApp disposes GameMgr before reloading UpgradeScene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// C# services that Lua scripts (and the upgrade flow) call: bundles, scenes, prefabs, version, app life.
/// </summary>
[XLua.LuaCallCSharp]
public static class LuaCall
{
    public static void LoadBundles(string[] names, Action<int> process, Action finished, bool isForce)
    {
        GameMgr.Instance.StartCoroutine(BundleMgr.Instance.LoadBundles(names, process, finished, isForce));
    }

    public static void SyncLoadingScene(string scene, Action<float> progress)
    {
        GameMgr.Instance.StartCoroutine(GameMgr.Instance.LoadScene(scene, progress));
    }

    public static GameObject LoadPrefab(string path)
    {
        GameObject prefab = BundleMgr.Instance.LoadPrefab(path);
        return prefab == null ? null : UnityEngine.Object.Instantiate(prefab);
    }

    public static string GetBuildTime()
    {
        return GameMgr.Instance.BuildTicks;
    }

    public static string GetVersionStr()
    {
        DynamicCfg cfg = UpgradeMgr.Instance.DynamicCfg;
        return cfg == null ? "" : cfg.ClientVerStr + "." + cfg.ResVer;
    }

    public static void UnloadBundle()
    {
        BundleMgr.Instance.UnLoadAllBundle();
    }

    public static void RestartApp()
    {
        GameMgr.Instance.Dispose();
        SceneManager.LoadSceneAsync("UpgradeScene");
    }

    public static void ExitApp()
    {
        Application.Quit();
    }
}
