/*
 * Entry MonoBehaviour of the upgrade scene. Awake prepares logging, the key and the platform
 * callback target. Start wires the layers into UpgradeMgr and unpacks the bundled scripts through
 * PackageRelease. ReleaseScriptFinish then takes the unpack status: 1 moves on to the version
 * check, 100 reports a failed file check, and any other status gets one more unpack before an
 * error popup that deletes the released files and restarts.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UpgradeScene : MonoBehaviour
{
    public UpgradeLayer upgradeLayer;
    public UpgradeDialogLayer DialogLayer;
    PackageRelease packageRelease;
    
    public Reporter Reporter;

    private void Awake()
    {
        string logFileName = FileUtils.Instance.WritablePath + "debug.txt";
        // A debug.txt file in the writable path turns on the in-game log reporter.
        if (FileUtils.Instance.ExistFile(logFileName))
        {
            if (Reporter)
            {
                Debug.Log("==================存在调试文件，开启日志打印==================");
                Reporter.doShow();
            }
        }

        _l.time("appstart", "awake begin");
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on during long downloads.
        Screen.sleepTimeout = -1;

        CEnc.SetKey(API.GetKey());
        string path = FileUtils.Instance.WritablePath;
        LogSender.Instance.Init();
        _l.time("appstart", "awake begin:"+path);
        // Native calls back into Unity are addressed to this object's name.
        PlatformUtil.Instance.setDefaultCallUnityObjectName(gameObject.name);
    }

    // Use this for initialization
    void Start()
    {
        ScreenMgr.InitVertical();
        GameMgr.Instance.SceneMonoBehaviour = this;

        // Init runs before the layers are assigned, and UpgradeMgr.Start only runs later from
        // ReleaseScriptFinish, once both layers are set.
        UpgradeMgr.Instance.Init();
        UpgradeMgr.Instance.UpgradeLayer = upgradeLayer;
        UpgradeMgr.Instance.DialogLayer = DialogLayer;

        packageRelease = new PackageRelease();
        StartCoroutine(this.packageRelease.ReleaseScript((msg) =>
        {
            this.upgradeLayer.SetMsg(msg);
        },
       (progress) =>
       {
           this.upgradeLayer.SetProgress(progress);
       }, ReleaseScriptFinish, 0f));

        GameMgr.Instance.Reporter = Reporter;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void ReleaseScriptFinish(int status)
    {
        // Status 1 means the scripts are ready. Search paths are set up before UpgradeMgr.Start
        // begins the version check.
        if (status == 1)
        {
            upgradeLayer.SetMsg("检查版本中。。。");
            GameMgr.Instance.InitSearchPath();
            UpgradeMgr.Instance.Start();
            upgradeLayer.ShowVersion();
            return;
        }
        else if (status == 100)
        {
            ShowAppStartError(status);
        }
        else if(packageRelease.ReleaseScriptCount < 1)
        {//有一次重新解压缩机会
            // The counter allows exactly one second unpack attempt.
            packageRelease.ReleaseScriptCount++;
            StartCoroutine(this.packageRelease.ReleaseScript((msg) =>
            {
                this.upgradeLayer.SetMsg(msg);
            },
           (progress) =>
           {
               this.upgradeLayer.SetProgress(progress);
           }, ReleaseScriptFinish,1f));
        }
        else
        {
            ShowAppStartError(status);
        }
       
    }

    private void ShowAppStartError(int status)
    {
        //启动错误
        string msg = "";
        if(status == 100)
        {
            msg = "游戏文件校验失败,请退出游戏后重试";
        }
        else
        {
            // The status is appended in decimal after "0x", so status 12 shows as "0x12".
            msg = "启动游戏异常0x" + status + ",请退出游戏后重试";
        }
        // Deletes the released files before the restart popup.
        packageRelease.DelAllFile();
        DialogLayer.ShowPop(msg, () =>
        {
            LuaCall.UnloadBundle();
            LuaCall.RestartApp();
        });
    }
}
