/*
 * Runs the startup update check and decides what the client does next. Init picks an entrance
 * configuration. Start loads or creates the saved version state (DynamicCfg) and asks the upgrade
 * server for a status. ResponseVersion then branches on that status: 1 goes on to the gateway
 * lookup and the scene load, 2 shows the notice and exits, 3 offers an installer download or a
 * browser link, and 4 queues resource files and restarts once they are handled. DynamicCfg is
 * shared by every step and is saved whenever its JSON changes. UpgradeLayer and DialogLayer must
 * be assigned before Start, because progress and dialogs go through them.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMgr
{
    private static UpgradeMgr s_instance;
    /// <summary>
    /// Created on first access. UpgradeNetHandle reads the version fields through this instance, so
    /// the request payloads always reflect the current DynamicCfg.
    /// </summary>
    public static UpgradeMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new UpgradeMgr();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Set by Init from the entrance name. It supplies the upgrade server list and the default
    /// ResVer and ClientVerStr that Start uses when no saved config exists.
    /// </summary>
    public EntranceConfig EntranceConfig
    {
        get;
        private set;
    }

    /// <summary>
    /// Set in Init under FileUtils' writable path. ReadDynamicCfgFile and WriteDynamicCfgFile both
    /// use it.
    /// </summary>
    private string dynamicFilePath = "";
    /// <summary>
    /// Holds the JSON text last read or written, so WriteDynamicCfgFile can skip a write when
    /// nothing has changed.
    /// </summary>
    private string dynamicCfgStr = "";
    /// <summary>
    /// Read by ShowResetAppTip: true restarts straight away, false asks the player first with a
    /// countdown popup.
    /// </summary>
    private bool isCfg = true;
    public DynamicCfg DynamicCfg
    {
        get;
        private set;
    }
    public UpgradeNetHandle UpgradeNetHandle
    {
        get;
        private set;
    }

    public UpgradeLayer UpgradeLayer { get; set; }
    public UpgradeDialogLayer DialogLayer { get; set; }
    public bool IsTester { get; set; }
    private GameObject Canvas;
    public bool hasNotice { get; set; }
    public string NoticeMsg { get; set; }
    /// <summary>
    /// Status from the latest version response. Finished checks it so that status 2 never loads the
    /// main scene.
    /// </summary>
    private int serverStatus;
    /// <summary>
    /// Number of resource files queued for status 4. It goes back to zero when all of them are
    /// handled, and the notice's close action only restarts the app at zero.
    /// </summary>
    private int subDownloadFileCount;
    /// <summary>
    /// resIndex is the 1-based file number shown in progress text. resProCount starts at 10, where
    /// the resource band begins.
    /// </summary>
    private int resIndex = 1;
    private int resProCount = 10;
    /// <summary>
    /// resEveryPro is the percent share of each file within the 70-point band. It uses integer
    /// division, so 3 files get 23 each.
    /// </summary>
    private int resEveryPro;
    private int resCount;
    /// <summary>
    /// Millisecond-of-day baseline for the installer speed readout. Zero means no sample has been
    /// taken yet.
    /// </summary>
    private long startTicks;
    /// <summary>
    /// Kept from the status 4 response so the FINISHED event can copy its version fields once every
    /// file is handled.
    /// </summary>
    private WebHttpResponseData versionResponseData;
    public UpgradeMgr()
    {

    }

    public void Init()
    {
        dynamicFilePath = FileUtils.Instance.WritablePath + "dynamicCfgData.dat";
        // An empty entrance means no run mode was chosen, so the platform is asked, with "Deploy"
        // as the fallback.
        if (GameMgr.RunModeData.Entrance == "")
        {
            string entrance = PlatformUtil.Instance.getEntrance();
            if (_v.isEmpty(entrance))
            {
                entrance = "Deploy";
            }
            
            GameMgr.RunModeData.Entrance = entrance;
        }

        if (GameMgr.RunModeData.Entrance == "Local")
        {//本地 android平台
            _l.w("无本地服务器配置");
        }
        else if (GameMgr.RunModeData.Entrance == "Release")
        {//发布
            // Each recognised entrance builds its own EntranceConfig. "Local" only logs a warning
            // and builds none.
            EntranceConfig = EntranceConfig.GenRelease();
        }
        else if (GameMgr.RunModeData.Entrance == "PreDeploy")
        {//预部署
            EntranceConfig = EntranceConfig.GenPreDeploy();
        }
        else if (GameMgr.RunModeData.Entrance == "Deploy")
        {//部署
            EntranceConfig = EntranceConfig.GenDeploy();
        }

        _l.l("游戏入口：" + GameMgr.RunModeData.Entrance);

        Canvas = GameObject.Find("Canvas");


        // RequestVersion and RequestGateway both use this handle, so Init must run before Start.
        this.UpgradeNetHandle = new UpgradeNetHandle();
    }
    public void Start()
    {
        this.UpgradeLayer.ResetProgress();
        // Gives Finished to the layer as its completion callback.
        this.UpgradeLayer.LoadFinished = Finished;
        // Cleared here and set true later by the gateway logic or by ResponseVersion when a
        // gateway is already known.
        this.UpgradeLayer.GatewayFinished = false;


        // With no valid saved config, the versions are seeded from the entrance defaults, DynVer
        // starts at 0 and server tag 0 picks the first upgrade server.
        if (!ReadDynamicCfgFile())
        {
            DynamicCfg = new DynamicCfg();
            DynamicCfg.ResVer = EntranceConfig.ResVer;
            DynamicCfg.DynVer = 0;
            DynamicCfg.ClientVerStr = EntranceConfig.ClientVerStr;
            DynamicCfg.UpgradeServerTag = 0;
        }
        RequestVersion();
    }
    public void Finished()
    {
        _l.l("加载完成,准备主场景");
        // Stops every coroutine on GameMgr, including pending retries and countdown helpers,
        // before the scene load begins.
        GameMgr.Instance.StopAllCoroutines();
        // Status 2 means the server is stopped. The exit dialog from ResponseVersion handles it,
        // so no scene loads.
        if(serverStatus == 2)
        {
            return;
        }

        //加载主场景 

        string[] files = null;

        bool luaFlag = false;
        // luaFlag comes back true only when the Lua list file was found.
        string filePath = FileUtils.Instance.GetLuaFullPath("InitialAbFiles.lua",ref luaFlag);
        if(luaFlag == true)
        {
            byte[] bytes = FileUtils.Instance.GetCacheLuaFile("InitialAbFiles.lua", filePath);
            string str = System.Text.Encoding.UTF8.GetString(bytes);

            string skinTag = CustomerUtil.Instance.getSkinTag();
            string modeSkinTag = CustomerUtil.Instance.getModulesSkinTag();
            // Rewrites path prefixes to the current skins. For example, a modules tag "B" turns
            // "modules/x" into "modulesb/x", and a skin tag "Red" turns "skins/default" into
            // "skins/red".
            str = str.Replace("modules/", "modules"+modeSkinTag.ToLower()+"/");
            str = str.Replace("skins/default", "skins/"+skinTag.ToLower());
            if (_v.isEmpty(str))
            {
                _l.e("InitialAbFiles error");
                luaFlag = false;
            }
            else
            {
                // Turns the Lua table text into a JSON array: files = {"a","b"} becomes ["a","b"].
                // Every "}" becomes "]", so this works only while the file holds one flat list of
                // strings.
                str = str.Replace("files = {", "[");
                str = str.Replace("}", "]");
                _l.l("InitialAbFiles:\r\n" + str);
                files = JsonMapper.ToObject<string[]>(str);
            }
        }
        
        this.UpgradeLayer.SetBarSpeed(4);
        _l.time("InitialAbFiles", "加载主场景 InitialAbFiles ab. Count:" + files.Length);
        // Bundle loading fills 0–98%. abInv scales the callback's value so that a value equal to
        // files.Length reaches 98; for example, 49 files give 2 points per unit.
        float abInv = 98.0f / files.Length;
        LuaCall.LoadBundles(files, (pro)=> 
        {
            this.UpgradeLayer.ChangeProgress("加载场景资源中，请稍候", (int)(abInv * pro));
        }, () =>
        {
            _l.time("InitialAbFiles", "加载主场景完成.");
            this.UpgradeLayer.ChangeProgress("加载场景资源中，请稍候", 98);
            // The LoginScene load takes the last 2 points, so a pro of 1 shows 100.
            LuaCall.SyncLoadingScene("LoginScene", (pro) =>
            {
                this.UpgradeLayer.ChangeProgress("加载场景资源中，请稍候", 98 + (int)(2.0f * pro));
                _l.l("加载场景进度:" + pro);
            });
        }, true);
    }


    /// <summary>
    /// Returns true only when the file exists, its text starts with "{" and it parses into a
    /// DynamicCfg. Remembering the text lets an unchanged config skip the next write.
    /// </summary>
    private bool ReadDynamicCfgFile()
    {
        if (FileUtils.Instance.ExistFile(dynamicFilePath))
        {
            string str = FileUtils.Instance.ReadFileEnc(dynamicFilePath);
            if (_v.isEmpty(str) || !str.StartsWith("{"))
            {
                _l.e("DynamicCfg error");
                return false;
            }
            DynamicCfg = JsonMapper.ToObject<DynamicCfg>(str);
            if(DynamicCfg == null)
            {
                _l.e("DynamicCfg convert error.");
                return false;
            }
            dynamicCfgStr = str;
            _l.l("读取动态配置文件:"+ dynamicCfgStr);
            return true;
        }
        _l.l("未发现动态配置文件：" + dynamicFilePath);
        return false;
    }

    public void WriteDynamicCfgFile()
    {
        // Serialises the current config and writes only when the text differs from the last text
        // read or written.
        var str = JsonMapper.ToJson(DynamicCfg);
        if(dynamicCfgStr == str)
        {
            return;
        }
        dynamicCfgStr = str;
        _l.l("保存动态配置文件:" + str);
        FileUtils.Instance.WriteFileEnc(dynamicFilePath,str);
    }

    private void RequestVersion()
    {
        // SERVER_URL is static, so the server chosen by UpgradeServerTag also serves every later
        // request, including the gateway lookup.
        WebHttpSender.SERVER_URL = EntranceConfig.GetUrl(DynamicCfg.UpgradeServerTag);
        _l.l("当前入口地址:" + WebHttpSender.SERVER_URL);
        this.UpgradeNetHandle.RequestVersion(ResponseVersion);
        
    }

    /// <summary>
    /// Delayed overload, started by the retry dialog in ResponseVersion after all servers have
    /// failed.
    /// </summary>
    private IEnumerator RequestVersion(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.UpgradeLayer.SetBarSpeed(1);
        RequestVersion();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Maps events for each file into a band from 10 to 80. File index i owns resEveryPro points
    /// starting at 10 + resEveryPro*i: download fills 80% of that share, CRC check marks 90%, unzip
    /// 95% and handled 100%. For example, with 3 files (23 each), index 1 at download progress 0.5
    /// gives 10 + 23 + 9.2 = 42.
    /// </summary>
    private void DownloadResHandleReRese(ResCfgData cfgData, int index, DownloadEventType type, float progress)
    {
        resIndex = index + 1;
        _l.l("-------------------  index:{0},type:{1},progress:{2}  -------------------", index, type, progress);
        if (type == DownloadEventType.DOWNLOAD_PROGEESS)
        {
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.8 * progress);
            var allSize = cfgData.size;
            this.UpgradeLayer.ChangeProgress(string.Format("正在加载资源中({0}/{1})", resIndex, this.resCount), resProCount);

        }
        else if (type == DownloadEventType.DOWNLOAD_FINISHED)
        {
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.8);
            this.UpgradeLayer.ChangeProgress(string.Format("资源加载完成({0}/{1})", resIndex, this.resCount), resProCount);
        }
        else if (type == DownloadEventType.DOWNLOAD_ERROR)
        {
            // Every error kind shows a retry popup that restarts the whole version request.
            GameMgr.Instance.StartCoroutine(DownResError("加载", cfgData.name));
        }
        else if (type == DownloadEventType.VERIFY_CRC)
        {
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.9);
            this.UpgradeLayer.ChangeProgress(string.Format("正在验证资源中({0}/{1})", resIndex, this.resCount), resProCount);
        }
        else if (type == DownloadEventType.CRC_ERROR)
        {
            GameMgr.Instance.StartCoroutine(DownResError("验证", cfgData.name));
        }
        else if (type == DownloadEventType.UNZIP)
        {
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.95);
            this.UpgradeLayer.ChangeProgress(string.Format("资源解压中({0}/{1})", resIndex, this.resCount), resProCount);
        }
        else if (type == DownloadEventType.UNZIP_ERROR)
        {
            GameMgr.Instance.StartCoroutine(DownResError("解压", cfgData.name));
        }
        else if (type == DownloadEventType.SINGLE_HANDLED)
        {
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 1);
            this.UpgradeLayer.ChangeProgress(string.Format("资源处理完成({0}/{1})", resIndex, this.resCount), resProCount);
        }
        else if (type == DownloadEventType.FINISHED)
        {
            this.UpgradeLayer.SetBarSpeed(2);
            this.UpgradeLayer.ChangeProgress("全部资源处理完成", 100);
            // Once all files are handled, the versions from the stored response go into DynamicCfg
            // and are saved, so the next launch reports the new versions.
            if (versionResponseData.ContainsKey("cfgData"))
            {
                string cfgData_res = versionResponseData.GetS("cfgData");
                SaveCfgData(cfgData_res);
            }
            int dynVer = versionResponseData.GetI("dynVer");
            DynamicCfg.CfgVer = versionResponseData.GetI("cfgVer");
            DynamicCfg.DynVer = dynVer;
            DynamicCfg.DbVer = versionResponseData.GetI("dbVer");
            DynamicCfg.ResVer = versionResponseData.GetI("resVer");
            DynamicCfg.ClientVerStr = versionResponseData.GetS("clientVerStr");
            WriteDynamicCfgFile();
            _l.l("-  下载完成 this.isCfg:{0}, this.hasNotice:{1} -", isCfg, hasNotice);
            // Cleared first so that the notice's close action in ShowNotice is allowed to restart
            // the app.
            subDownloadFileCount = 0;
            // With a notice open and a button action set, this starts a 3-second button countdown
            // and leaves the restart to the notice's close action. Otherwise it restarts now.
            if (this.hasNotice == true)
            {
                if (DialogLayer.btnClickAction != null)
                {
                    DialogLayer.BtnCountdown(3);
                    return;
                }
            }
            GameMgr.Instance.StartCoroutine(ShowResetAppTip());
        }
    }

    private void DownloadApkHandleReRese(ResCfgData cfgData, DownloadEventType type, float progress, long downloadBytes)
    {
        _l.l("-------------------  type:{0},progress:{1}  -------------------", type, progress);
        if (type == DownloadEventType.DOWNLOAD_PROGEESS)
        {
            // Download progress maps straight to 0–100%.
            this.resProCount = (int)(100 * progress);
            var allSize = cfgData.size;
            var curSize = allSize * progress;

            if (startTicks == 0)
            {
                // Milliseconds into the current day. Subtracting 1 makes the first elapsed time at
                // least 1 ms, so the speed division never divides by zero.
                startTicks = DateTime.Now.TimeOfDay.Ticks / 10000 - 1;
            }
            long dTime = (DateTime.Now.TimeOfDay.Ticks / 10000) - startTicks;
            // Bytes per millisecond times 1000 gives bytes per second. For example, 2,000,000
            // bytes after 4000 ms gives 500,000 B/s. When the time of day wraps past midnight the
            // result goes negative and is clamped to 0.
            long speed = (long)((downloadBytes * 1.0) / dTime * 1000);
            if (speed < 0)
            {
                speed = 0;
            }
            _l.l("time:{0}, size:{1},speed:{2}", dTime, downloadBytes, _c.ToNetSize(speed));

            // The format uses placeholders 0, 1 and 3. The resProCount argument at index 2 does
            // not appear in the text.
            this.UpgradeLayer.ChangeProgress(string.Format("安装包下载中，{0}/{1}  -  {3}/S", _c.ToNetSize(curSize), _c.ToNetSize(allSize), resProCount, _c.ToNetSize(speed)), resProCount);
        }
        else if (type == DownloadEventType.DOWNLOAD_FINISHED)
        {
            this.UpgradeLayer.ChangeProgress(string.Format("安装包下载完成,100%"), 100);
        }
        else if (type == DownloadEventType.DOWNLOAD_ERROR)
        {
            GameMgr.Instance.StartCoroutine(DownApkError("下载", cfgData.name));
        }
        else if (type == DownloadEventType.VERIFY_CRC)
        {
            this.UpgradeLayer.ChangeProgress(string.Format("正在验证安装包"), 100);
        }
        else if (type == DownloadEventType.CRC_ERROR)
        {
            GameMgr.Instance.StartCoroutine(DownApkError("验证", cfgData.name));
        }
        else if (type == DownloadEventType.FINISHED)
        {
            this.UpgradeLayer.ChangeProgress("验证成功，开始安装", 100);
            // Passes the package at WritablePath/temp.apk to the platform installer.
            string loadPath = FileUtils.Instance.WritablePath+"temp.apk";
            PlatformUtil.Instance.installPackage(loadPath);
        }
    }

    /// <summary>
    /// Waits a frame, starts the queued downloads with DownloadResHandleReRese as the event
    /// handler, then shows any notice alongside them.
    /// </summary>
    private System.Collections.IEnumerator BeginDown(string notice)
    {
        yield return new WaitForEndOfFrame();
        DownloadMgr.Instance.download(DownloadResHandleReRese);
        ShowNotice(notice);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Shown only when a notice exists. Closing it restarts the app only when subDownloadFileCount
    /// is zero, that is, after every file has been handled.
    /// </summary>
    private void ShowNotice(string notice)
    {
        if (this.hasNotice == true)
        {
            DialogLayer.ShowNotice(notice, () =>
            {
                if (subDownloadFileCount == 0)
                {
                    GameMgr.Instance.StartCoroutine(ShowResetAppTip());
                }
            });
        }
    }

    /// <summary>
    /// The retry repeats the version request from the current server tag. DynamicCfg has not
    /// changed, so the same update list can come back.
    /// </summary>
    private IEnumerator DownResError(string typeStr, string resName)
    {
        DialogLayer.ShowPop(typeStr + "资源[" + resName + "]异常，请重新再试", () =>
        {
            RequestVersion();
        });
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// The retry resets the speed baseline and the progress bar, then restarts the installer
    /// download that is already configured.
    /// </summary>
    private IEnumerator DownApkError(string typeStr, string resName)
    {
        DialogLayer.ShowPop(typeStr + "安装包[" + resName + "]异常，请重新再试", () =>
        {
            this.startTicks = 0;
            UpgradeLayer.ResetProgress();
            DownloadInstallerMgr.Instance.start();
        });
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Stores the server-supplied cfgData text unchanged in constantCfgData.dat.
    /// </summary>
    private void SaveCfgData(string cfgData)
    {
        string path = FileUtils.Instance.WritablePath + "constantCfgData.dat";
        FileUtils.Instance.WriteFileEnc(path, cfgData);
    }

    /// <summary>
    /// Counts gateway attempts. The fourth call gives up and still lets the scene load.
    /// </summary>
    private int connectGatewayCount;
    /// <summary>
    /// A nonzero port means a gateway is already known. Otherwise each attempt shows 90 plus its
    /// count, so attempts 1 to 3 show 91 to 93, and the fourth call marks the gateway done at 95.
    /// </summary>
    private void RequestGateway()
    {
        if (DynamicCfg.GatewayServer.Port != 0)
        {
            this.UpgradeLayer.GatewayFinished = true;
            this.UpgradeLayer.ChangeProgress("网络连接成功，正在加载场景", 95);
            return;
        }


        _l.l("RequestGateway,connectGatewayCount:" + connectGatewayCount);
        connectGatewayCount++;
        if (connectGatewayCount > 3)
        {
            _l.e("网关连接失败也跳转到登录界面，从登录界面继续测试网关连接");
            this.UpgradeLayer.GatewayFinished = true;
            PlatformUtil.Instance.toast("网关服务器连接失败");
            this.UpgradeLayer.ChangeProgress("网关连接失败，正在加载场景", 95);
            return;
        }


        if (connectGatewayCount == 1)
        {
            this.UpgradeLayer.ChangeProgress("正在连接网关中，请稍候", 90+connectGatewayCount);
        }
        else
        {
            this.UpgradeLayer.ChangeProgress("网关连接失败，正在重试中", 90+connectGatewayCount);
        }
        this.UpgradeNetHandle.RequestGateway(ResponseGateway);
        
    }

    /// <summary>
    /// Ret 0 is an HTTP failure, which retries. On success the address is recorded and checked over
    /// TCP. A failed check clears the port again so that RequestGateway does not treat the gateway
    /// as known.
    /// </summary>
    private void ResponseGateway(WebHttpResponseData responseData)
    {
        if (responseData.Ret == 0)
        {
            DynamicCfg.GatewayServer.Port = 0;
            RequestGateway();
            return;
        }
        int tag = responseData.GetI("tag");
        string ip = responseData.GetS("ip");
        int port = responseData.GetI("port");
        
        DynamicCfg.InitUpdateGateway(tag, ip, port);
        GameMgr.Instance.StartCoroutine(NetTest(ip, port, (ret) =>
        {
            if (ret == 1)
            {
                this.UpgradeLayer.GatewayFinished = true;
                // The config is saved only after the TCP check succeeds.
                WriteDynamicCfgFile();
                this.UpgradeLayer.ChangeProgress("网络连接成功，正在加载场景", 95);
                return;
            }

            DynamicCfg.GatewayServer.Port = 0;
            RequestGateway();
        }));
    }

    /// <summary>
    /// Waits a frame, then tries a TCP connect over IPv4 and waits up to 1000 ms in the calling
    /// frame. The callback gets 1 only when the connect completes with a connected socket. A
    /// timeout, a refusal or any exception, such as an unparsable ip, gives 0.
    /// </summary>
    public IEnumerator NetTest(string ip, int port, System.Action<int> callback)
    {
        yield return new WaitForEndOfFrame();
        try
        {
            _l.l("开始网络连接测试:{0}:{1}=========", ip, port);
            var point = new IPEndPoint(IPAddress.Parse(ip), port);
            var tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            tcp.SendTimeout = 2000;
            tcp.ReceiveTimeout = 2000;

            IAsyncResult connResult = tcp.BeginConnect(point, null, null);
            connResult.AsyncWaitHandle.WaitOne(1000, true);  //等待1000ms
            if (!connResult.IsCompleted)
            {
                callback(0);   //标记网络连接失败
                tcp.Close();
                _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
            }
            else
            {
                if (tcp.Connected == true)
                {
                    callback(1);
                    _l.l("网络连接测试:{0}:{1},{2}==============成功", ip, port, tcp.Connected);
                    tcp.Close();
                }
                else
                {
                    callback(0);
                    tcp.Close();
                    _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
                }
            }
        }
        catch (Exception e)
        {
            _l.e(e);
            _l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
            callback(0);
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Waits a frame. It then either unloads bundles and restarts straight away, or shows a popup
    /// whose button does the same after a 3-second countdown.
    /// </summary>
    private IEnumerator ShowResetAppTip()
    {
        yield return new WaitForEndOfFrame();
        if (isCfg)
        {
            LuaCall.UnloadBundle();
            LuaCall.RestartApp();
        }
        else
        {
            DialogLayer.ShowPop("更新完成，请重新启动游戏", () =>
            {
                LuaCall.UnloadBundle();
                LuaCall.RestartApp();
            });
            DialogLayer.BtnPopCountdown(3);
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Entry point for the version reply. Any status other than 1 to 4 takes no action after the
    /// shared setup.
    /// </summary>
    private void ResponseVersion(WebHttpResponseData responseData)
    {
        if (responseData.Ret == 0)  //Http请求错误
        {
            _l.l("ResponseVersion:"+DynamicCfg.UpgradeServerTag);
            // On failure it moves to the next upgrade server and retries while servers remain. For
            // example, with 2 servers, a failure at tag 0 moves to 1 and retries; a failure at tag
            // 1 moves to 2, which is not below 2, so the dialog appears.
            DynamicCfg.AddUpgradeServerTag();
            UpgradeLayer.ChangeProgress("网络异常，正在重试中", 8);
            if (DynamicCfg.UpgradeServerTag < this.EntranceConfig.UpgradeServers.Count)
            {
                RequestVersion();
                return;
            }

            _l.l("网络连接失败或连接超");
            DialogLayer.ShowPop("网络连接失败或连接超时，请重试。", () =>
            {
                UpgradeLayer.ResetProgress();
                // The manual retry starts again from the first server after a one-second wait.
                DynamicCfg.UpgradeServerTag = 0;
                UpgradeLayer.SetBarSpeed(0.2f);
                UpgradeLayer.ChangeProgress("正在重试中，请稍候", 10);
                UpgradeLayer.StartCoroutine(RequestVersion(1));
            });
            return;
        }

        if (responseData.ContainsKey("ip")) //日志监控打印地址
        {
            string monitorIp = responseData.GetS("ip");
            int monitorPort = responseData.GetI("port");
            // Stores the monitor address as a small JSON object under the key "monitor", then
            // initialises LogSender again.
            PlayerPrefs.SetString("monitor", "{\"ip\":\"" + monitorIp + "\",\"port\":" + monitorPort + "}");
            LogSender.Instance.Init();
        }
        // Saves the config, including the server tag that just answered, before any branch.
        WriteDynamicCfgFile();
        this.subDownloadFileCount = 0;
        this.serverStatus = responseData.GetI("status");
        this.hasNotice = false;
        string notice = "";
        this.NoticeMsg = "";
        if (responseData.ContainsKey("notice"))  //公告
        {
            notice = responseData.GetS("notice");
            this.NoticeMsg = notice;
        }
        if (_v.isNotEmpty(notice))
        {
            this.hasNotice = true;
        }
        //请求结果 0网络访问失败，需要重新发起请求 1最新 2停服 3需要覆盖安装 4需要更新
        if (serverStatus == 1)
        {
            // Port 0 means no gateway is known yet, so the lookup starts. Otherwise the gateway is
            // marked done at once.
            if(DynamicCfg.GatewayServer.Port == 0)
            {
                RequestGateway();
                UpgradeLayer.SetBarSpeed(2);
            }
            else
            {
                UpgradeLayer.SetBarSpeed(5);
                UpgradeLayer.GatewayFinished = true;
            }
            UpgradeLayer.ChangeProgress("当前为最新版本，正在加载场景", 100);
            if (this.hasNotice)
            {
                // NoticeFinished stays false until the player closes the notice.
                UpgradeLayer.NoticeFinished = false;
                DialogLayer.ShowNotice(notice, ()=> { UpgradeLayer.NoticeFinished = true;  UpgradeLayer.ChangeProgress("正在加载场景", 100); });
                DialogLayer.BtnCountdown(3);
            }
            else
            {
                UpgradeLayer.NoticeFinished = true;
            }
            if (responseData.ContainsKey("cfgData"))
            {
                string cfgData = responseData.GetS("cfgData");
                SaveCfgData(cfgData);
            }
            // Copies the reported versions into DynamicCfg and saves them.
            int dynVer = responseData.GetI("dynVer");
            DynamicCfg.CfgVer = responseData.GetI("cfgVer");
            DynamicCfg.DbVer = responseData.GetI("dbVer");
            DynamicCfg.DynVer = dynVer;
            DynamicCfg.ResVer = responseData.GetI("resVer");
            DynamicCfg.ClientVerStr = responseData.GetS("clientVerStr");
            WriteDynamicCfgFile();

            // The tester flag is set only on status 1, from a "tester" value of 1.
            IsTester = responseData.GetI("tester") == 1;
        }
        else if (serverStatus == 2)
        {
            UpgradeLayer.ChangeProgress("", 95);
            UpgradeLayer.SetBarSpeed(5);
            DialogLayer.ShowNotice(notice, () =>
            {
                LuaCall.ExitApp();
            });
        }
        else if (serverStatus == 3)
        {
            UpgradeLayer.ChangeProgress("发现新版本",90);
            UpgradeLayer.SetBarSpeed(3);
            string fileUrl = responseData.GetS("fileUrl");
            JsonData installFile = responseData.Get("installFile");

            // An installFile object means an in-app download through DownloadInstallerMgr. Without
            // it, the button opens fileUrl in the browser.
            if (installFile != null)
            {
                DialogLayer.ShowDownload(notice, fileUrl, ()=> 
                {
                    // A click is ignored while an earlier installer download is still running.
                    if (!DownloadInstallerMgr.Instance.isDownLoadFinished)
                    {
                        PlatformUtil.Instance.toast("正在加载中");
                        _l.l("正在下载中");
                        return;
                    }
                    int installerSize = (_c.ToInt(installFile["size"]));
                    DownloadInstallerMgr.Instance.downloadRes(_c.ToStr(installFile["urlPath"]) + _c.ToStr(installFile["path"]), _c.ToStr(installFile["name"]), installerSize, _c.ToLong(installFile["crc"]), DownloadApkHandleReRese);
                    startTicks = 0;
                    UpgradeLayer.ResetProgress();
                    DownloadInstallerMgr.Instance.start();
                    UpgradeLayer.ChangeProgress("开始加载",1);
                });
                return;
            }

            DialogLayer.ShowDownload(notice, () => {
                _l.l("跳转到网页 下载地址:" + fileUrl);
                WebUtil.OpenBrowserUrl(fileUrl);
            });



        }
        else if (serverStatus == 4)
        {
            // The resource band covers 70 points, from 10 to 80. resEveryPro uses integer division
            // over the file count.
            int totalPro = 70;
            List<JsonData> listDatas = responseData.GetList("resDatas");
            resCount = listDatas.Count;
            resEveryPro = totalPro / resCount;
            int totalSize = 0;
            DownloadMgr.Instance.ready();
            foreach (JsonData data in listDatas)
            {
                int size = _c.ToInt(data["size"]);
                totalSize += size;
                DownloadMgr.Instance.addResFile(_c.ToStr(data["urlPath"])+_c.ToStr(data["path"]), _c.ToStr(data["name"]), size, _c.ToLong(data["crc"]), _c.ToInt(data["isCfg"]));
            }

            subDownloadFileCount = listDatas.Count;
            // Kept for the FINISHED event, which copies these version fields only after every file
            // is handled.
            versionResponseData = responseData;
            GameMgr.Instance.StartCoroutine(BeginDown(notice));

        }
    }

}
