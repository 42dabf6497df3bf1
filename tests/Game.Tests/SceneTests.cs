/*
 * Tests scene transitions and per-frame components. LoadingScene and ReloadingScene are checked
 * with their Lua entry calls. AircraftControl easing and roll, EnemyControl listing and projected
 * collision, and TerrainRolling tiles are driven frame by frame. The upgrade dialog and progress
 * layers are tested on their own. Host gives GameMgr a scene MonoBehaviour before the
 * coroutine-driven transitions. MainLua writes a main.lua whose entries log their argument, so
 * TestEnv.Logged can show which entry ran with which scene type. Upgrade loads UpgradeScene and
 * halts its coroutines so the dialog tests drive the layers by hand.
 */
using System.IO;
using UnityEngine;
using Xunit;

// J10 LoadingScene, J11 ReloadingScene, J14 AircraftControl, J15 EnemyControl, J17 TerrainRolling,
// J20 upgrade dialogs and progress bars.
public class SceneTests
{
    const string Common = "modules/common.ab", Skin = "skins/default/res/";
    /// <summary>
    /// Hierarchy path prefixes: D is the dialog layer, and N and P are its notice and pop nodes.
    /// </summary>
    const string D = "Canvas/UpgradeScene/UpgradeDialogLayer/", N = D + "nodeNotice/", P = D + "nodePop/";

    static void Host() { GameMgr.Instance.SceneMonoBehaviour = new GameObject("host").AddComponent<MonoBehaviour>(); }

    // main.lua in pack mode's search path; its entries log what they are called with.
    static void MainLua()
    {
        GameMgr.Instance.InitSearchPath();
        Directory.CreateDirectory(TestEnv.Writable + "script/Modular");
        // Debug.Log lines land in EngineHost.Logs, which is how "main(HALL)" and
        // "loadingScene(LOADING)" are found later.
        File.WriteAllText(TestEnv.Writable + "script/Modular/main.lua", "local log = CS.UnityEngine.Debug.Log\n" +
            "function main(s) log('main(' .. s .. ')') end\nfunction loadingScene(s) log('loadingScene(' .. s .. ')') end");
    }

    static void Loading(string tip)
    {
        // The statics are set before the coroutine starts. The two waits use Run's default limit
        // of 20 s each: first LoadingScene must become active, then MainScene.
        LoadingScene.LoadingLayerAbName = GameHost.LoadingLayerPrefab;
        LoadingScene.SceneAbName = Skin + "upgrade_res.ab";
        LoadingScene.NextScene = "MainScene";
        LoadingScene.LoadingTipMsg = tip;
        GameMgr.Instance.StartCoroutine(LoadingScene.Loading());
        Assert.True(TestEnv.Run(() => EngineHost.ActiveScene == "LoadingScene"));
        Assert.True(TestEnv.Run(() => EngineHost.ActiveScene == "MainScene"));
    }

    [Fact]
    public void LoadingSceneLoadsItsBundleUnloadsOldOnesAndOpensNextScene()
    {
        TestEnv.Reset();
        MainLua();
        Host();
        bool loaded = false;
        // The common and upgrade_pfb bundles are loaded first so that unbundleName names bundles
        // that really are loaded when LoadingScene unloads them.
        LuaCall.LoadBundles(new[] { Common, Skin + "upgrade_pfb.ab" }, p => { }, () => loaded = true, false);
        Assert.True(TestEnv.Run(() => loaded));
        LoadingScene.unbundleName = new[] { Common, Skin + "upgrade_pfb.ab" };
        Loading("tip");
        var layer = LoadingScene.loadingLayer;
        Assert.Equal("tip", layer.txtTip.text);
        Assert.True(TestEnv.Logged("loading progress 7") && TestEnv.Logged("loadingScene(LOADING)"));
        // After loading, the loading layer's prefab can no longer be loaded, while a sprite from
        // the scene bundle upgrade_res.ab can.
        Assert.Null(BundleMgr.Instance.LoadPrefab(GameHost.LoadingLayerPrefab));
        Assert.NotNull(BundleMgr.Instance.LoadSprite("Modular/Skins/Default/Res/Upgrade/upgrade_bg.png"));
        // Setting progress to 100 fills the bar to at least 1 and, a few frames later, hides the
        // layer.
        LoadingScene.SetProgress(100);
        Assert.True(TestEnv.Run(() => !layer.gameObject.activeSelf));
        Assert.True(layer.proBar.fillAmount >= 1);

        // A second visit reuses the kept layer, reset and shown again; an empty tip keeps it empty.
        Loading("");
        Assert.Same(layer, LoadingScene.loadingLayer);
        Assert.True(layer.gameObject.activeSelf && TestEnv.Logged("show loading..."));
        Assert.Equal("", layer.txtTip.text);
        // The bar is back below half, so the reused layer's progress was reset.
        Assert.True(layer.proBar.fillAmount < 0.5f);
    }

    [Fact]
    public void LogoutDisposesLuaThenOpensLoginMainOrUpgradeScene()
    {
        TestEnv.Reset();
        MainLua();
        Host();
        // Each tuple pairs a NextScene value with the scene expected afterwards; an unrecognised
        // name such as Other ends in UpgradeScene.
        foreach (var (next, scene) in new[] { ("LoginScene", "LoginScene"), ("MainScene", "MainScene"), ("Other", "UpgradeScene") })
        {
            // Lua is set up again on each round because Logout has disposed it by the time
            // ReloadingScene is active.
            LuaMgr.Instance.Init();
            Assert.False(LuaMgr.IS_LUA_DISPOSE);
            ReloadingScene.NextScene = next;
            GameMgr.Instance.StartCoroutine(ReloadingScene.Logout());
            Assert.True(TestEnv.Run(() => EngineHost.ActiveScene == "ReloadingScene"));
            Assert.True(LuaMgr.IS_LUA_DISPOSE);
            Assert.True(TestEnv.Run(() => EngineHost.ActiveScene == scene));
        }
        // The new Lua state, started when MainScene asked for main, got the scene type.
        Assert.True(TestEnv.Logged("main(HALL)"));
        // TestEnv.Restart only clears static fields whose type is their own class, so this string
        // static would otherwise keep Other into later tests.
        ReloadingScene.NextScene = "LoginScene";
    }

    static float Roll(Component c)
    {
        // eulerAngles.z lies in [0,360), so values above 180 become negative; for example 330
        // becomes -30.
        float z = c.transform.rotation.eulerAngles.z;
        return z > 180 ? z - 360 : z;
    }

    [Fact]
    public void AircraftEasesToTargetRollsWithItsStepAndCameraFollows()
    {
        TestEnv.Reset();
        var cam = new GameObject("cameraman");
        cam.transform.SetParent(new GameObject("AircraftGameLayer").transform);
        var plane = new GameObject("plane").AddComponent<AircraftControl>();
        plane.targetPosition = new Vector3(3, 0, 6);
        plane.offset = new Vector3(1, 0, 0);
        TestEnv.Frames(1);
        // A 1/30 s frame covers a sixth of the way to (2, 0, 6); a step of 1/3 rolls -100, held at -30.
        Assert.Equal(new Vector3(1 / 3f, 0, 1), plane.transform.position);
        Assert.Equal(-30, Roll(plane), 2);
        // The camera ends at a fifth of the plane's x: (1/3)/5 = 1/15.
        Assert.Equal(new Vector3(1 / 15f, 0, 0), cam.transform.position);
        // From 2.3 the step toward x = 2 is -0.3/6 = -0.05, which gives a roll of 15; from x = 8
        // the step is -1, whose roll of 300 is held at 30.
        plane.transform.position = new Vector3(2.3f, 0, 6);
        TestEnv.Frames(1);
        Assert.Equal(15, Roll(plane), 2);
        plane.transform.position = new Vector3(8, 0, 6);
        TestEnv.Frames(1);
        Assert.Equal(30, Roll(plane), 2);
    }

    [Fact]
    public void EnemyIsListedWhileEnabledHeadsAlongItsMoveAndProjectsItsCollision()
    {
        TestEnv.Reset();
        var go = new GameObject("enemy");
        new GameObject("model").transform.SetParent(go.transform);
        var col = new GameObject("collision");
        col.transform.SetParent(go.transform);
        col.transform.localScale = new Vector3(2, 2, 2);
        go.transform.position = new Vector3(2, 5, 4);
        var e = go.AddComponent<EnemyControl>();
        // An enabled EnemyControl is listed as soon as it is added, before isActive is set.
        Assert.Equal(new[] { e }, SkyForceMgr.Instance.getEnemyList());
        e.lastPosition = new Vector3(0, 4, 6);
        TestEnv.Frames(1);
        // While it is inactive, the projected point stays at zero.
        Assert.Equal(Vector3.zero, e.visionCollisionPoint);

        e.isActive = true;
        TestEnv.Frames(1);
        // The move from (0,4,6) to (2,5,4) is (2,1,-2), of length 3, and the local x axis turns
        // onto it.
        Assert.Equal(new Vector3(2, 1, -2) / 3, go.transform.rotation * new Vector3(1, 0, 0));
        // Seen from 15 up, y = 5 scales by 1.5; the radius is half the collision's x scale.
        Assert.Equal(new Vector3(3, 0, 6), e.visionCollisionPoint);
        Assert.Equal(1.5f, e.visionCollisionRadius, 4);
        var heading = go.transform.rotation;
        // With no movement between frames, the heading is kept.
        TestEnv.Frames(1);
        Assert.Equal(heading, go.transform.rotation);
        go.transform.position = new Vector3(5, 0, 4);
        TestEnv.Frames(1);
        // At y = 0 the scale is 15/15 = 1, so the point is unchanged and the radius is 2/2 = 1.
        Assert.Equal(new Vector3(5, 0, 4), e.visionCollisionPoint);
        Assert.Equal(1f, e.visionCollisionRadius, 4);

        // Disabling the object removes it from the list, and enabling it adds it back.
        go.SetActive(false);
        Assert.Empty(SkyForceMgr.Instance.getEnemyList());
        go.SetActive(true);
        Assert.Equal(new[] { e }, SkyForceMgr.Instance.getEnemyList());
    }

    [Fact]
    public void TerrainTilesSwapAfterMinus16()
    {
        TestEnv.Reset();
        var a = new GameObject("a").transform;
        var b = new GameObject("b").transform;
        new GameObject("terrain").AddComponent<TerrainRolling>().terrainList = new() { a.gameObject, b.gameObject };
        // The expected z values show the two tiles 16 apart, with their order traded after the
        // next four steps.
        for (int i = 0; i < 6; i++) EngineHost.Step(4);
        Assert.Equal((8f, -8f), (a.localPosition.z, b.localPosition.z));
        for (int i = 0; i < 4; i++) EngineHost.Step(4);
        Assert.Equal((-8f, 8f), (a.localPosition.z, b.localPosition.z));
    }

    // The registered UpgradeScene with its start-up flow stopped: only the layers act.
    static UpgradeScene Upgrade()
    {
        // Reset comes first so each dialog test gets a new engine, new folders and a new server.
        TestEnv.Reset();
        EngineHost.LoadScene("UpgradeScene");
        var scene = TestEnv.Find<UpgradeScene>("Canvas/UpgradeScene");
        scene.StopAllCoroutines();
        return scene;
    }

    [Fact]
    public void DialogModesShowTheirNodesAndRunTheActionOncePerShow()
    {
        var d = Upgrade().DialogLayer;
        int runs = 0;
        // A notice shows only nodeNotice. Its sure button runs the action once and hides the
        // layer.
        d.ShowNotice("n", () => runs++);
        TestEnv.Frames(1);
        Assert.Equal("n", TestEnv.Text(N + "TxtNotice"));
        Assert.Null(GameObject.Find(D + "nodePop"));
        Assert.True(EngineHost.Click(N + "BtnNoticeSure"));
        Assert.Equal(1, runs);
        Assert.False(d.gameObject.activeSelf);

        // In download mode there is no open button, a second click does not run the action again,
        // and the layer stays open.
        d.ShowDownload("d", () => runs++);
        Assert.Equal("下 载", TestEnv.Text(N + "BtnNoticeSure/Text"));
        Assert.Null(GameObject.Find(N + "BtnNoticeOpen"));
        EngineHost.Click(N + "BtnNoticeSure");
        EngineHost.Click(N + "BtnNoticeSure");
        Assert.Equal(2, runs);
        Assert.True(d.gameObject.activeSelf);

        d.ShowDownload("d", "http://x.example/a", () => runs++);
        Assert.Equal("直接下载", TestEnv.Text(N + "BtnNoticeSure/Text"));
        // With a URL, the open button appears and the sure button moves to x = -140. After its one
        // run, the sure button is no longer interactable.
        Assert.Equal(-140, d.BtnNoticeSure.transform.localPosition.x);
        Assert.True(EngineHost.Click(N + "BtnNoticeOpen"));
        Assert.True(TestEnv.Logged("Application.OpenURL: http://x.example/a"));
        EngineHost.Click(N + "BtnNoticeSure");
        Assert.Equal(3, runs);
        Assert.False(d.BtnNoticeSure.interactable);

        // A confirm uses the pop node, hides the notice node, and closes after running its action.
        d.ShowConfirm("c", () => runs++);
        Assert.Equal("c", TestEnv.Text(P + "TxtPop"));
        Assert.Null(GameObject.Find(D + "nodeNotice"));
        EngineHost.Click(P + "BtnPopSure");
        Assert.Equal(4, runs);
        Assert.False(d.gameObject.activeSelf);

        // An action that shows the next dialog leaves it shown, with its own action.
        d.ShowNotice("n", () => d.ShowPop("next", () => runs++));
        EngineHost.Click(N + "BtnNoticeSure");
        Assert.Equal("next", TestEnv.Text(P + "TxtPop"));
        EngineHost.Click(P + "BtnPopSure");
        Assert.Equal(5, runs);

        d.ShowPop("p", () => runs++);
        Assert.Equal("p", TestEnv.Text(P + "TxtPop"));
        // Cancel asks to quit and leaves the action unrun.
        EngineHost.Click(P + "BtnPopCancel");
        Assert.True(EngineHost.QuitRequested);
        Assert.Equal(5, runs);
    }

    [Fact]
    public void CountdownCountsSecondsThenClicksAndAClickStopsIt()
    {
        var d = Upgrade().DialogLayer;
        int runs = 0;
        d.ShowPop("p", () => runs++);
        d.BtnPopCountdown(3);
        Assert.Equal("确定(3)", TestEnv.Text(P + "BtnPopSure/Text"));
        // Assuming 1/30 s frames, 31 frames is just over one second, so the count drops to 2; 93
        // frames in total pass three seconds, and the countdown then clicks sure.
        TestEnv.Frames(31);
        Assert.Equal("确定(2)", TestEnv.Text(P + "BtnPopSure/Text"));
        Assert.Equal(0, runs);
        TestEnv.Frames(62);
        Assert.Equal(1, runs);
        Assert.False(d.gameObject.activeSelf);

        // The download prompt stays open, so only the click itself stops its countdown.
        d.ShowDownload("d", () => runs++);
        d.BtnCountdown(3);
        TestEnv.Frames(1);
        // The click runs the action once, so runs is 2. Forty more frames leave the label at (3),
        // which shows the countdown stopped.
        EngineHost.Click(N + "BtnNoticeSure");
        TestEnv.Frames(40);
        Assert.Equal("确定(3)", TestEnv.Text(N + "BtnNoticeSure/Text"));
        Assert.Equal(2, runs);
    }

    [Fact]
    public void UpgradeLayerCallsLoadFinishedOnceWhenNoticeGatewayAndBarAreDone()
    {
        var layer = Upgrade().upgradeLayer;
        int calls = 0;
        layer.LoadFinished = () => calls++;
        layer.GatewayFinished = layer.NoticeFinished = true;
        // With both flags set, a bar that reaches only 60 never calls LoadFinished.
        layer.ChangeProgress("m", 60);
        TestEnv.Frames(70);
        Assert.Equal(0, calls);
        layer.NoticeFinished = false;
        // The rest of the test shows that LoadFinished waits for all three conditions together.
        // The bar is full and the notice is done while the gateway is not, and only setting the
        // gateway gives exactly one call.
        layer.SetBarSpeed(10);
        layer.ChangeProgress("m", 100);
        TestEnv.Run(() => layer.proBar.fillAmount >= 1);
        TestEnv.Frames(2);
        layer.NoticeFinished = true;
        layer.GatewayFinished = false;
        TestEnv.Frames(2);
        Assert.Equal(0, calls);
        layer.GatewayFinished = true;
        TestEnv.Frames(5);
        Assert.Equal(1, calls);
    }
}
