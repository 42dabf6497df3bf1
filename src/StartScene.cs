/*
 * Boots each scene from its entry object and passes app-level events to Lua. Awake keeps the
 * screen awake, sets the encryption key and starts log sending. Start registers the component with
 * GameMgr and calls the Lua global loadingScene or main with the scene type name; only the login
 * scene initializes Lua first. Update samples frames to show FPS, ping and Lua memory when
 * printing is on, and pause and platform callbacks reach Lua as tables.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using XLua;
using UnityEngine.UI;

public enum SceneType {
    /// <summary>
    /// 登录场景.
    /// </summary>
    LOGIN,
    LOADING,
    HALL,
    GAME,
    UPGRADE
}

public class StartScene : MonoBehaviour {


    private string showFps = "";
    private float fps = 0;
    public SceneType sceneType;

    /// <summary>
    /// Set when the app goes to the background and read on return to measure the hidden time.
    /// Before any pause, it holds the component's creation time.
    /// </summary>
    private long backendTime = DateTime.Now.Ticks;


    /**
     * 性能测试---------------------------------------------
     */
    private bool firstTime = true;
    private long last;
    private int frames = 0;
    private float lastUpdate;
    private const int requiredFrames = 10;
    private const float updateInterval = 0.25f;


    void Awake()
    {
        _l.time("appstart", "awake begin");
        //关闭屏幕睡眠  

        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        CEnc.SetKey(API.GetKey());

        // The result is discarded, so this only forces the property to be evaluated here during
        // Awake.
        _ = FileUtils.Instance.WritablePath;

        LogSender.Instance.Init();
        _l.time("appstart", "awake begin");
    }

    void Start()
    {
        GameMgr.Instance.SceneMonoBehaviour = this;
        if (sceneType == SceneType.LOGIN){
            StartCoroutine(runapp());
        } else {
            loadLua();
        }
        // Milliseconds since midnight: ticks are 100 ns each, so 10000 ticks make 1 ms.
        last = DateTime.Now.TimeOfDay.Ticks / 10000L;

        _l.l("=======setDefaultCallUnityObjectName:{0}========", gameObject.name);
        PlatformUtil.Instance.setDefaultCallUnityObjectName(gameObject.name);
    }

    void Update()
    { 
        // The first frame only starts the clock, so startup time does not count toward the first
        // FPS sample.
        if (firstTime)
        {
            firstTime = false;
            this.lastUpdate = Time.realtimeSinceStartup;
            this.frames = 0;
            return;
        }

        this.frames++;
        float delta = Time.realtimeSinceStartup - this.lastUpdate;
        if (delta > updateInterval)
        {
            // A sample needs more than 0.25 s and more than 10 frames. For example, 30 frames over
            // 0.5 s gives 60 FPS; fewer frames keep adding up until the next check.
            if (frames > requiredFrames)
            {
                this.fps = (float)frames / delta;
                this.lastUpdate = Time.realtimeSinceStartup;
                this.frames = 0;

                // Lua memory is left out of the line once LuaMgr reports Lua as disposed.
                if (!LuaMgr.IS_LUA_DISPOSE)
                {
                    this.showFps = string.Format("\r\nFPS:{0}, PING:{1},Lua Memory:{2}KB", fps.ToString("0.0"), InstructionBrideg.Instance.GetHeartTime(), LuaMgr.Instance.Env.Memroy);
                }
                else
                {
                    this.showFps = string.Format("\r\nFPS:{0}, PING:{1}", fps.ToString("0.0"), InstructionBrideg.Instance.GetHeartTime());
                }
            }
        }

        
    }

    void OnGUI()
    {
        if (_l.isPrint)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(70);
            GUILayout.Box(this.showFps);
            GUILayout.EndHorizontal();
        }
    }

    IEnumerator runapp()
    {
        LuaMgr.Instance.Init();
        loadLua();
        yield return new WaitForEndOfFrame();
    }

    private void loadLua()
    {
        if (sceneType == SceneType.LOADING)
        {
            // The loading scene has its own Lua entry point. Every other scene type calls main
            // with a name such as HALL.
            LuaMgr.Instance.getGlobalFun("loadingScene").Invoke(this.sceneType.ToString());
            return;
        }
        LuaMgr.Instance.getGlobalFun("main").Invoke(this.sceneType.ToString());
    }

    /// <summary>
    /// 判断输入框如果获取焦点中
    /// </summary>
    /// <returns>The focus on input text.</returns>
    private bool IsFocusOnInputText()
    {
        if (EventSystem.current == null)
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
        {
            return true;
        }

        return false;
    }

	private void OnApplicationPause(bool focus)
	{
		// Unity passes true when pausing, so after the flip focus is true on return to the
		// foreground and false on leaving it.
		focus = !focus;
        _l.l("OnApplicationPause:{0}", focus);
        if(_v.isEmpty(GameMgr.Instance.CurrentUIScene)){
            return;
        }

        if("Login" == GameMgr.Instance.CurrentUIScene) {
            return;
        }

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			InstructionBrideg.Instance.ChangedBackend(focus);
            LuaTable tb = LuaMgr.Instance.Env.NewTable();
            if (focus)
            {
                LogSender.Instance.Reconnect();
                NotifyCenter.Instance.Online();

				// Milliseconds since the last pause, so 3 s in the background gives hideTime 3000.
				long hideTime = (DateTime.Now.Ticks - backendTime) / 10000L;
				tb.Set<string, long>("hideTime", hideTime);
            }
            else
            {
                NotifyCenter.Instance.Offline();
                backendTime = DateTime.Now.Ticks;
            }
            tb.Set<string, bool>("focus", focus);
            LuaMgr.Instance.Call2Lua("appFocus", tb);
		}

    }

    void OnApplicationFocus(bool focus) {
        
        if (_v.isEmpty(GameMgr.Instance.CurrentUIScene))
        {
            return;
        }

        if ("Login" == GameMgr.Instance.CurrentUIScene)
        {
            return;
        }

        if (IsFocusOnInputText())
        {
            _l.l("输入框获取焦点中");
            return;
        }
    }

    public void PlatformCallback(string msg) {
        _l.l("==============PlatformCallback param:" + msg);
        LuaTable tb = LuaMgr.Instance.Env.NewTable();
        tb.Set<string,string>("data", msg);
        LuaMgr.Instance.Call2Lua("platformCallback", tb);
    }
}
