/*
 * Loads the scene named in NextScene behind a loading bar, with its inputs taken from static
 * fields. The first Start keeps this object across scene loads and builds the LoadingLayer prefab
 * once; later Starts reset and reuse it. loadScane loads the scene bundle, unloads the listed
 * bundles and loads NextScene asynchronously, driving the bar up to 30% before activation.
 * SetProgress lets other code push it further.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;


public class LoadingScene : MonoBehaviour {
    public static string NextScene = "LoginScene";
    public static string LoadingLayerAbName = "";
    public static string LoadingTipMsg = "";
    public static LoadingLayer loadingLayer;
    public static string SceneAbName = "";
    public static string[] unbundleName;
    private static GameObject loadingLayerGo;


    void Start()
    {
        if (!loadingLayerGo)
        {
            // Later Starts reuse the static loadingLayerGo, so the object it is parented to must
            // survive the scene switch.
            DontDestroyOnLoad(this.gameObject);
            loadingLayerGo = LuaCall.LoadPrefab(LoadingLayerAbName);
            loadingLayerGo.transform.SetParent(this.transform, false);
            loadingLayer = loadingLayerGo.GetComponent<LoadingLayer>();
        }
        else {
            _l.l("show loading...");
            loadingLayer.resetProgress();
            loadingLayerGo.SetActive(true);
        }
        loadingLayer.setMsg(LoadingTipMsg);
        loadingLayer.SetRate(0.5f);
        StartCoroutine(loadScane());
    }

    void Update()
    {
        
    }

    public IEnumerator loadScane()
    {
        loadingLayer.progress(10);
        yield return BundleMgr.Instance.LoadBundle(SceneAbName);
        int currentPro = 0;
        if (unbundleName != null && unbundleName.Length > 0) {
            for (int i = 1; i <= unbundleName.Length; i++)
            {
                string temp = unbundleName[i - 1];
                BundleMgr.Instance.UnloadBundle(temp);
                // Unloading fills the first 15% of the bar. With four bundles, the second gives
                // (int)(2/4 × 100 × 0.15) = 7.
                currentPro = (int)(i * 1.0f / unbundleName.Length * 100 * 0.15f);
                loadingLayer.progress(currentPro);
                yield return new WaitForEndOfFrame();
            }
            // Cleared so a later load does not unload the same bundles again.
            unbundleName = null;
            currentPro = 15;
        }

        AsyncOperation async = SceneManager.LoadSceneAsync(NextScene);
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                loadingLayer.progress(30);
                loadingLayer.SetRate(1);
                yield break;
            }
            else
            {
                // After unloading, the scene load covers 15–30%. Without it, the load alone covers
                // 0–30%, so progress 0.5 gives 15.
                if (currentPro > 0)
                {
                    loadingLayer.progress((int)(async.progress * 0.15f * 100) + currentPro);
                }
                else
                {
                    loadingLayer.progress((int)(async.progress * 0.3f * 100));
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    static public IEnumerator Loading()
    {
        yield return new WaitForEndOfFrame();

        AsyncOperation async = SceneManager.LoadSceneAsync("LoadingScene");
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
                yield break;
            }
            yield return null;
        }
    }

    static public void SetProgress(int progress) {
        loadingLayer.progress(progress);
        if (progress >= 100)
        {
            // At 100 the per-frame fill step triples to 0.03, so the bar finishes quickly and the
            // layer hides itself.
            loadingLayer.SetRate(3f);
        }
    }


    void OnDestroy()
    {
        
    }
}
