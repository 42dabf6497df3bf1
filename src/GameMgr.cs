/*
 * Singleton holding process-wide game state: the run mode, a platform code, search paths and
 * device fields. It forwards coroutine calls to the MonoBehaviour in SceneMonoBehaviour, which
 * must be set before the first StartCoroutine. Its constructor calls setRunMode, which fills the
 * static RunModeData that BundleMgr checks on almost every call. Dispose shuts down the other
 * managers in a fixed order, ending with BundleMgr and the later services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameMgr : IDisposable
{
    /// <summary>
    /// Static, so setRunMode replaces it on every call, including the one in the constructor.
    /// </summary>
    public static RunModeData RunModeData { get; set; }

    public MonoBehaviour SceneMonoBehaviour { get; set; }

    public string BuildTicks { get; set; }

    public Reporter Reporter { get; set; }

    public int Platform { get; set; }

    public string Channel { get; set; }

    public string DeviceId { get; set; }

    public string CurrentUIScene { get; set; }
    public bool isReleaseScript { get; set; }

    private GameMgr()
    {
        isReleaseScript = false;
        BuildTicks = "20190812101059123";
        SearchPaths = new List<string>();

        setRunMode();

        // Platform codes: Android 2, iPhone 1, Windows editor also 2, anything else 3.
        if (Application.platform == RuntimePlatform.Android)
        {
            Platform = 2;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Platform = 1;
        }
        else if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            Platform = 2;
        }
        else
        {
            Platform = 3;
        }
    }

    static GameMgr s_instance;
    public static GameMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameMgr();
            }

            return s_instance;
        }
    }


    public List<string> SearchPaths { get; set; }

    /// <summary>
    /// Adds one base path for the run mode, only once: the writable path in RELEASE, otherwise
    /// DataPath plus "Modular/".
    /// </summary>
    public void InitSearchPath()
    {
        if (RunModeData.RunMode == ClientRunMode.RELEASE)
        {
            var str = FileUtils.Instance.WritablePath;
            if (!SearchPaths.Contains(str))
            {
                SearchPaths.Add(str);
            }
        }
        else
        {
            var str = FileUtils.Instance.DataPath + "Modular/";
            if (!SearchPaths.Contains(str))
            {
                SearchPaths.Add(str);
            }
        }

        foreach (var item in SearchPaths)
        {
            _l.l("search path:" + item);
        }
    }

    public void StartCoroutine(IEnumerator handle)
    {
        // Unity's bool test on a MonoBehaviour is also false for a destroyed object, so a
        // destroyed host is treated like a missing one.
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StartCoroutine(handle);
        }
        else
        {
            _l.e("StartCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopCoroutine(IEnumerator handle)
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopCoroutine(handle);
        }
        else
        {
            _l.e("StopCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopCoroutine(string handle)
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopCoroutine(handle);
        }
        else
        {
            _l.e("StopCoroutine SceneMonoBehaviour is destroy.");
        }
    }

    public void StopAllCoroutines()
    {
        if (SceneMonoBehaviour)
        {
            SceneMonoBehaviour.StopAllCoroutines();
        }
        else
        {
            _l.e("StopAllCoroutines SceneMonoBehaviour is destroy.");
        }
    }

    /// <summary>
    /// Example: "D:\\game\\" becomes "D:/game/", and the list then starts with
    /// "D:/game/StreamingAssets/" followed by "D:/game/Modular/", with any earlier copies removed
    /// so each path appears once.
    /// </summary>
    public void InsertSearchPath(string path)
    {
        path = path.Replace("\\", "/");
        var str = path + "Modular/";
        if (SearchPaths.Contains(str))
        {
            SearchPaths.Remove(str);
        }

        SearchPaths.Insert(0, str);
        str = path + "StreamingAssets/";
        if (SearchPaths.Contains(str))
        {
            SearchPaths.Remove(str);
        }

        SearchPaths.Insert(0, str);
    }

    public void Dispose()
    {
        _l.l("Dispose in GameMgr");

        // Set before any manager is disposed, so code that checks it during teardown sees the
        // release state.
        isReleaseScript = true;
        ObjectPool.Instance.ReleaseAll();

        DownloadMgr.Dispose();
        SchedulerMgr.Dispose();
        MessageMgr.Instance.Dispose();
        FileUtils.Instance.clearFilePath();

        BundleMgr.Dispose();
        NotifyCenter.Instance.Dispose();
        InstructionBrideg.Instance.Dispose();
        LogSender.Instance.Dispose();
        CollectMgr.Instance.Dispose();
    }

    public IEnumerator LoadScene(string sceneName, Action<float> progress)
    {
        // Activation is held back, so progress stops at 0.9 while the loaded scene waits to be
        // activated.
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
        async.allowSceneActivation = false;

        while (!async.isDone)
        {
            progress(async.progress);
            // At 0.9 it reports 1.0, allows activation and ends, so the coroutine finishes before
            // the scene actually switches.
            if (async.progress >= 0.9f)
            {
                progress(1.0f);
                async.allowSceneActivation = true;
                _l.time("scene", "finished load");
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts from a default RunModeData and keeps it when the platform reports a non-empty
    /// entrance. Otherwise it reads Library/runMode.dat under the current working directory, and
    /// invalid JSON falls back to the default.
    /// </summary>
    public static void setRunMode()
    {
        RunModeData = new RunModeData();

        // 网页入口--> 测试, 1.7, 1.8, 2.5, 升级测试/线上环境
        var entrance = PlatformUtil.Instance.getEntrance();

        if (_v.isNotEmpty(entrance))
        {
            Debug.LogError("PlatformUtil.Instance.getEntrance():" + entrance);
            return;
        }

        var clientRunModeFilePath = System.IO.Path.GetFullPath(".");
        clientRunModeFilePath = clientRunModeFilePath.Replace("\\", "/") + "/Library"+"/runMode.dat";
        if (File.Exists(clientRunModeFilePath))
        {
            var jsonStr = File.ReadAllText(clientRunModeFilePath);
            Debug.Log("setRunMode:" + jsonStr);
            if (!string.IsNullOrEmpty(jsonStr))
            {
                try
                {
                    RunModeData = LitJson.JsonMapper.ToObject<RunModeData>(jsonStr);
                }
                catch (Exception)
                {
                    RunModeData = new RunModeData();
                }
            }
        }
    }
}
