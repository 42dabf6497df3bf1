/*
 * Resets runtime state and then moves to another scene. Logout loads ReloadingScene itself. Its
 * Start disposes the scheduler, releases pooled objects and disposes Lua, then picks LoginScene or
 * MainScene from the static NextScene; any other value leads to UpgradeScene. Each loader holds
 * activation until Unity reports progress 0.9, the point it reaches while activation is held back,
 * and then lets the switch happen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class ReloadingScene : MonoBehaviour {
    public static string NextScene = "LoginScene";
    public GameObject imgAppbgObj;

	void Start ()
	{
        // The cleanup runs before any loader starts, so the target scene begins without the
        // previous pool contents or Lua references.
        SchedulerMgr.Dispose();
        ObjectPool.Instance.ReleaseAll();//清理缓存资源

        LuaMgr.Instance.DisposeLua();//lua所有引用置空

        if (NextScene == "LoginScene") {
            StartCoroutine(loadLogin());
        } else if (NextScene == "MainScene")
        {
            StartCoroutine(loadHall());
        }
        else {
            StartCoroutine(loadUpgrade());
        }
    }

    void Update()
    {
        
    }
	
	public IEnumerator loadUpgrade()
	{
		AsyncOperation async =  SceneManager.LoadSceneAsync ("UpgradeScene");
		async.allowSceneActivation = false;
		while (!async.isDone) {
				if (async.progress >= 0.9f) {

					async.allowSceneActivation = true;
					// break leaves the loop and ends the coroutine, just as yield break does in
					// the other loaders.
					break;
				} 
			yield return null;
		}
	}

    public IEnumerator loadLogin()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("LoginScene");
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

    public IEnumerator loadHall()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("MainScene");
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

    void OnDestroy()
    {
        
    }


    static public IEnumerator Logout()
    {
        // The scene load starts only after the current frame has finished.
        yield return new WaitForEndOfFrame();

        AsyncOperation async = SceneManager.LoadSceneAsync("ReloadingScene");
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
}
