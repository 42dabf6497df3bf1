/*
 * Tests UpgradeScene against the local upgrade server, whose answers each test sets through
 * settings.json. Set places the test's fields before the shared Sample fields, so it must follow
 * TestEnv.Reset, which sets ServerDir. Start restarts the app in the same folders; Start(false) is
 * used straight after Reset, which has already restarted. Click, T and Pop wait for or read dialog
 * nodes under D. InLogin requires both LoginScene and a main(LOGIN) entry from Lua.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

// J2-J6: UpgradeScene against the upgrade server stand-in.
public class UpgradeTests
{
    const string D = "Canvas/UpgradeScene/UpgradeDialogLayer/";
    /// <summary>
    /// fileUrl is the page opened when no installer is found, and cfgData is what ends up in
    /// constantCfgData.dat.
    /// </summary>
    const string Sample = "\"clientVerStr\":\"0.2\",\"dynVer\":0,\"dbVer\":0,\"cfgVer\":7,\"tester\":0,\"cfgData\":\"{\\\"k\\\":1}\",\"fileUrl\":\"http://download.game.example/\"";
    /// <summary>
    /// failHosts makes the server fail requests addressed to the listed host.
    /// </summary>
    const string F1 = ",\"failHosts\":[\"login-cm.portal.example\"]";

    static void Set(string json) { TestEnv.Settings("{" + json + "," + Sample + "}"); }

    /// <summary>
    /// The raw file does not contain "Port" while this text does, so the saved config is read
    /// through FileUtils.ReadFileEnc.
    /// </summary>
    static string Dyn { get { return FileUtils.Instance.ReadFileEnc(TestEnv.Writable + "dynamicCfgData.dat"); } }

    static bool InLogin() { return EngineHost.ActiveScene == "LoginScene" && TestEnv.Logged("main(LOGIN)"); }

    // A new start of the app in the same folders.
    static void Start(bool reset = true)
    {
        if (reset)
        {
            TestEnv.Restart();
        }
        EngineHost.LoadScene("UpgradeScene");
    }

    static void Click(string path)
    {
        // Waits up to 10 s, naming the path if the wait fails, then steps one frame before
        // clicking.
        Assert.True(TestEnv.Run(() => GameObject.Find(D + path) != null, 10), path);
        TestEnv.Frames(1);
        EngineHost.Click(D + path);
    }

    static string T(string path)
    {
        var go = GameObject.Find(D + path);
        return go == null ? null : go.GetComponent<UnityEngine.UI.Text>().text;
    }

    /// <summary>
    /// Returns null if the pop does not appear within 10 s.
    /// </summary>
    static string Pop() { return TestEnv.Run(() => GameObject.Find(D + "nodePop") != null, 10) ? TestEnv.Text(D + "nodePop/TxtPop") : null; }

    [Fact]
    public void LatestVersionGoesThroughGatewayToLoginAndStartsAgainFromSavedConfig()
    {
        TestEnv.Reset();
        Start(false);
        Assert.True(TestEnv.Run(InLogin));
        // The first start asks the portal host and then the gateway address, reporting client
        // version 3 and resource version 4.
        Assert.True(TestEnv.Logged("SendNet http://login-cm.portal.example/interface {\"clientVer\":3,\"resVer\":4,"));
        Assert.True(TestEnv.Logged("SendNet http://203.0.113.30:80/interface {\"clientVer\":3,\"resVer\":4,"));
        Assert.NotNull(BundleMgr.Instance.LoadPrefab(GameHost.LoadingLayerPrefab));
        Assert.DoesNotContain("Port", File.ReadAllText(TestEnv.Writable + "dynamicCfgData.dat"));
        // The gateway answer is saved with the local server's address and port.
        Assert.Contains("\"Ip\":\"127.0.0.1\",\"Port\":" + TestEnv.Server.Port, Dyn);

        // The second start uses the saved config: it skips the portal and the gateway request and
        // reports resource version 2.
        Start();
        Assert.True(TestEnv.Run(InLogin));
        Assert.False(TestEnv.Logged("login-cm"));
        Assert.True(TestEnv.Logged("SendNet http://203.0.113.30:80/interface {\"clientVer\":3,\"resVer\":2,"));
        Assert.False(TestEnv.Logged("RequestGateway"));
    }

    [Fact]
    public void AllServersFailingShowsRetryWhoseButtonStartsAgainAndNoticeCountsDown()
    {
        TestEnv.Reset();
        Set("\"clientVer\":1,\"resVer\":2,\"failHosts\":[\"login-cm.portal.example\",\"203.0.113.30\"]");
        Start(false);
        Assert.Equal("网络连接失败或连接超时，请重试。", Pop());
        // Three failed requests come before the retry dialog.
        Assert.Equal(3, EngineHost.Logs.Count(l => l.StartsWith("SendNet failed: 503")));
        // Changing the settings before the retry click means the new attempt gets a notice, whose
        // sure button counts down from 3. The portal is asked twice in all, and login follows.
        Set("\"clientVer\":1,\"resVer\":2,\"notice\":\"hi\"");
        Click("nodePop/BtnPopSure");
        Assert.True(TestEnv.Run(() => T("nodeNotice/BtnNoticeSure/Text") == "确定(3)", 10));
        Assert.Equal("hi", T("nodeNotice/TxtNotice"));
        Assert.Equal(2, EngineHost.Logs.Count(l => l.StartsWith("SendNet http://login-cm.portal.example/interface {\"clientVer\"")));
        Assert.True(TestEnv.Run(InLogin));
    }

    [Fact]
    public void StoppedServerNoticeButtonQuits()
    {
        TestEnv.Reset();
        // A stopped server shows its notice, and that notice's sure button quits.
        Set("\"stopped\":true,\"notice\":\"closed\",\"clientVer\":1,\"resVer\":2" + F1);
        Start(false);
        Assert.True(TestEnv.Run(() => T("nodeNotice/TxtNotice") == "closed", 10));
        Click("nodeNotice/BtnNoticeSure");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void NewClientDownloadsCheckedInstallerAndHandsItOver()
    {
        TestEnv.Reset();
        // clientVer 5 is above the client's 3, so a new client is offered.
        Set("\"clientVer\":5,\"resVer\":2,\"notice\":\"new\"" + F1);
        var apk = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(TestEnv.ServerDir + "/game.apk", apk);
        Start(false);
        Click("nodeNotice/BtnNoticeSure");
        // The installer is downloaded to temp.apk, matches the served bytes, is checked, and is
        // opened as a file URL.
        Assert.True(TestEnv.Run(() => TestEnv.Logged("Application.OpenURL: file://" + TestEnv.Writable + "temp.apk")));
        Assert.Equal(apk, File.ReadAllBytes(TestEnv.Writable + "temp.apk"));
        Assert.True(TestEnv.Logged("ChangeProgress:安装包下载中，"));
        Assert.True(TestEnv.Logged("ChangeProgress:正在验证安装包"));
    }

    [Fact]
    public void NewClientWithoutInstallerOpensUrlAndBadInstallerShowsErrorWhoseButtonRetries()
    {
        TestEnv.Reset();
        // Without game.apk on the server, the download page from fileUrl is opened.
        Set("\"clientVer\":5,\"resVer\":2" + F1);
        Start(false);
        Click("nodeNotice/BtnNoticeSure");
        Assert.True(TestEnv.Logged("Application.OpenURL: http://download.game.example/"));

        File.WriteAllText(TestEnv.ServerDir + "/game.apk", "good");
        Start();
        Assert.True(TestEnv.Run(() => GameObject.Find(D + "nodeNotice") != null, 10));
        // The server holds "good" when asked at start-up and "bad" when the download runs, so the
        // installer check fails and nothing is opened.
        File.WriteAllText(TestEnv.ServerDir + "/game.apk", "bad");
        Click("nodeNotice/BtnNoticeSure");
        Assert.Equal("验证安装包[game.apk]异常，请重新再试", Pop());
        Assert.False(TestEnv.Logged("Application.OpenURL"));
        File.WriteAllText(TestEnv.ServerDir + "/game.apk", "good");
        Click("nodePop/BtnPopSure");
        Assert.True(TestEnv.Run(() => TestEnv.Logged("Application.OpenURL: file://" + TestEnv.Writable + "temp.apk")));
    }

    [Fact]
    public void ResourceUpdateUnzipsSavesAndRestarts()
    {
        TestEnv.Reset();
        // resVer 5 is above the client's 4, so both zips are downloaded and unpacked into the
        // writable folder before the app restarts.
        Set("\"clientVer\":1,\"resVer\":5" + F1);
        TestEnv.Zip(TestEnv.ServerDir + "/a.zip", ("res/a.txt", "A"));
        TestEnv.Zip(TestEnv.ServerDir + "/b.zip", ("res/b.txt", "B"));
        Start(false);
        // After the restart the client reports resource version 5.
        Assert.True(TestEnv.Run(() => TestEnv.Logged("SendNet http://203.0.113.30:80/interface {\"clientVer\":3,\"resVer\":5,")));
        Assert.True(TestEnv.Logged("Dispose in GameMgr"));
        Assert.Equal("A", File.ReadAllText(TestEnv.Writable + "res/a.txt"));
        Assert.Equal("B", File.ReadAllText(TestEnv.Writable + "res/b.txt"));
        Assert.Equal("{\"k\":1}", FileUtils.Instance.ReadFileEnc(TestEnv.Writable + "constantCfgData.dat"));
        // The saved dynamic config takes the versions from the answer.
        Assert.Contains("\"ClientVerStr\":\"0.2\",\"ResVer\":5,\"DbVer\":0,\"CfgVer\":7", Dyn);
    }

    [Fact]
    public void BadResourceShowsErrorWhoseButtonAsksAgainAndNoticeCountsDownToRestart()
    {
        TestEnv.Reset();
        Set("\"clientVer\":1,\"resVer\":5,\"notice\":\"upd\"" + F1);
        TestEnv.Zip(TestEnv.ServerDir + "/a.zip", ("res/a.txt", "A"));
        TestEnv.Zip(TestEnv.ServerDir + "/b.zip", ("res/b.txt", "B"));
        Start(false);
        Assert.True(TestEnv.Run(() => TestEnv.Logged("SendNet answer {\"status\":4")));
        // b.zip is replaced after the status 4 answer and before it is fetched, so its check fails
        // and res/b.txt is not written.
        File.Delete(TestEnv.ServerDir + "/b.zip");
        TestEnv.Zip(TestEnv.ServerDir + "/b.zip", ("res/b.txt", "B2"));
        Assert.Equal("验证资源[b.zip]异常，请重新再试", Pop());
        Assert.False(File.Exists(TestEnv.Writable + "res/b.txt"));
        // The retry asks again and gets the new b.zip. Its notice counts down, and the restart
        // comes only at the end of the countdown.
        Click("nodePop/BtnPopSure");
        Assert.True(TestEnv.Run(() => T("nodeNotice/BtnNoticeSure/Text") == "确定(3)", 10));
        Assert.False(TestEnv.Logged("Dispose in GameMgr"));
        Assert.True(TestEnv.Run(() => TestEnv.Logged("Dispose in GameMgr"), 10));
        Assert.Equal("B2", File.ReadAllText(TestEnv.Writable + "res/b.txt"));
    }

    [Fact]
    public void MonitorAnswerSendsLogLinesAndDebugFileShowsReporter()
    {
        TestEnv.Reset();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The monitor entry points at this listener's port, chosen by the system.
        Set("\"clientVer\":1,\"resVer\":2,\"monitor\":{\"ip\":\"127.0.0.1\",\"port\":" + ((IPEndPoint)listener.LocalEndpoint).Port + "}" + F1);
        Directory.CreateDirectory(TestEnv.Writable);
        // An empty debug.txt in the writable folder is enough for the Reporter to be shown.
        File.WriteAllText(TestEnv.Writable + "debug.txt", "");
        Start(false);
        Assert.True(TestEnv.Find<Reporter>("Reporter").show);
        Assert.True(TestEnv.Run(() => TestEnv.Logged("保存动态配置文件")));
        Assert.True(listener.Pending());
        using (var c = listener.AcceptTcpClient())
        {
            // The two-second timeout makes a stalled read throw instead of hanging the test.
            c.ReceiveTimeout = 2000;
            var r = new StreamReader(c.GetStream(), Encoding.UTF8);
            string line;
            // Reads lines until the saved-config message arrives; each line carries a "[L] "
            // prefix.
            do line = r.ReadLine(); while (line != null && !line.Contains("保存动态配置文件"));
            Assert.StartsWith("[L] 保存动态配置文件", line);
        }
        listener.Stop();
    }
}
