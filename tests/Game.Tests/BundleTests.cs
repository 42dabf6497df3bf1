using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// J7 BundleMgr loading, lookups, unloading, run modes; J8 dynamic bundles.
public class BundleTests
{
    const string Png = "Modular/Skins/Default/Res/Upgrade/upgrade_bg.png", Wav = "Assets/Modular/Common/click.wav";
    static BundleMgr B { get { return BundleMgr.Instance; } }

    static void Reset(string runMode = null)
    {
        TestEnv.Reset(runMode);
        GameMgr.Instance.SceneMonoBehaviour = new GameObject("runner").AddComponent<CoroutineRunner>();
    }

    static void Run(IEnumerator routine, System.Func<bool> done)
    {
        GameMgr.Instance.StartCoroutine(routine);
        Assert.True(TestEnv.Run(done));
    }

    // The running counts LoadBundles reports.
    static List<int> Load(params string[] names)
    {
        var counts = new List<int>();
        bool done = false;
        Run(B.LoadBundles(names, counts.Add, () => done = true, false), () => done);
        return counts;
    }

    [Fact]
    public void LoadsFromResdataWritableFirstAndUnloads()
    {
        Reset();
        TestEnv.Zip(TestEnv.Writable + "resdata/modules/common.ab", ("Assets/Modular/Common/Own.prefab", ""), (Wav, ""));
        Assert.Equal(new[] { 1, 2 }, Load("modules/common.ab", "missing.ab", "skins/default/res/upgrade_res.ab"));
        Assert.True(TestEnv.Logged("LoadFromFileAsync fail:" + TestEnv.Streaming + "resdata/missing.ab"));
        Assert.NotNull(B.LoadPrefab("Assets/Modular/Common/own.prefab"));
        Assert.Null(B.LoadPrefab(GameHost.LoadingLayerPrefab));
        Assert.NotNull(B.LoadAudioClip(Wav));
        Assert.Null(B.LoadAudioClip("Assets/x.wav"));
        var sprite = B.LoadSprite(Png);
        Assert.Equal((4f, 2f, 0f), (sprite.rect.width, sprite.rect.height, sprite.pivot.x));
        Assert.Equal(4, B.LoadTexture2D(Png).width);
        Assert.True(B.isExistImg(Png));
        Assert.False(B.isExistImg("Modular/none.png"));
        Assert.Null(B.LoadSprite("Modular/none.png"));

        B.UnloadBundle("skins/default/res/upgrade_res.ab");
        Assert.Null(B.LoadSprite(Png));
        Assert.True(B.isExistImg(Png));
        Assert.NotNull(B.LoadAudioClip(Wav));
        B.UnLoadAllBundle();
        Assert.Null(B.LoadAudioClip(Wav));
        Assert.Equal(new[] { 1, 2 }, Load("skins/default/res/upgrade_pfb.ab", "modules/common.ab"));
        Assert.NotNull(B.LoadPrefab("Assets/Modular/Skins/Default/Res/Upgrade/UpgradeBgLayer.prefab"));

        // Two loads of one bundle at once: the second waits for the first, then calls its own handler.
        int calls = 0;
        B.LoadBundle("skins/default/res/upgrade_res.ab", () => calls++);
        B.LoadBundle("skins/default/res/upgrade_res.ab", () => calls++);
        Assert.True(TestEnv.Run(() => calls == 2, 2));
    }

    [Fact]
    public void ReleaseHashesFileNamesAndDesignShortCuts()
    {
        Reset("{\"RunMode\":3}");
        var hashed = TestEnv.Writable + "resdata/" + Md5Util.GetFromString("modules_common.ab") + ".abc";
        Directory.CreateDirectory(TestEnv.Writable + "resdata");
        File.Copy(TestEnv.Streaming + "resdata/modules/common.ab", hashed);
        Assert.Equal(new[] { 1 }, Load("modules/common.ab", "skins/default/res/upgrade_res.ab"));
        Assert.NotNull(B.LoadAudioClip(Wav));

        Reset("{\"RunMode\":0}");
        Assert.Equal(new[] { 1, 2 }, Load("modules/common.ab", "none.ab"));
        Assert.Null(B.LoadPrefab(GameHost.LoadingLayerPrefab));
        Assert.Null(B.LoadSprite(Png));
        Assert.False(B.isExistImg(Png));
    }

    // Puts a dynamic entry for bundle `name`, with the CRC of `good`, and loads it: the reported codes.
    static List<int> Dynamic(string name, byte[] good)
    {
        var file = Md5Util.GetFromString(name.Replace("/", "_")) + ".abc";
        B.PutDynamicRes(new DynamicResData { Name = name, ResName = file, Crc = CrcUtil.Crc32(good).ToString(),
            Domain = "http://res.game.example/", Path = "files/" });
        var codes = new List<int>();
        Run(B.LoadDynamicBundle(name, (c, p) => codes.Add(c)), () => codes.Contains(0) || codes.Contains(2));
        return codes;
    }

    [Fact]
    public void DynamicBundlesCheckCrcAndDownloadAgain()
    {
        Reset();
        string local = TestEnv.Writable + "resdata/", a = "dyn/a", b = "dyn/b";
        var bytesA = File.ReadAllBytes(TestEnv.Zip(local + Md5Util.GetFromString("dyn_a") + ".abc", ("Assets/Dyn/a.wav", "")));
        Assert.Equal(new[] { 2 }, Dynamic(a, bytesA));
        Assert.NotNull(B.LoadAudioClip("Assets/Dyn/a.wav"));

        var fileB = Md5Util.GetFromString("dyn_b") + ".abc";
        TestEnv.Zip(local + fileB, ("Assets/Dyn/old.wav", ""));
        var bytesB = File.ReadAllBytes(TestEnv.Zip(TestEnv.ServerDir + "/" + fileB, ("Assets/Dyn/b.wav", "")));
        var codes = Dynamic(b, bytesB);
        Assert.Equal(new[] { 1, 2 }, new[] { codes[0], codes[^1] });
        Assert.Equal(bytesB, File.ReadAllBytes(local + fileB));
        Assert.NotNull(B.LoadAudioClip("Assets/Dyn/b.wav"));
        Assert.Null(B.LoadAudioClip("Assets/Dyn/old.wav"));

        // A download with the wrong CRC, three failed downloads and an unknown name report 0.
        TestEnv.Zip(TestEnv.ServerDir + "/" + Md5Util.GetFromString("dyn_bad") + ".abc", ("x", ""));
        Assert.Equal(0, Dynamic("dyn/bad", bytesB)[^1]);
        Assert.True(TestEnv.Logged("hasLocalResAndCheckCrc error"));
        codes = Dynamic("dyn/gone", bytesB);
        Assert.Equal(0, codes[^1]);
        Assert.True(TestEnv.Logged("index:3") && !TestEnv.Logged("index:4"));
        B.dynamicResDatas.Clear();
        codes.Clear();
        Run(B.LoadDynamicBundle("dyn/x", (c, p) => codes.Add(c)), () => codes.Count > 0);
        Assert.Equal(new[] { 0 }, codes);

        var saved = LitJson.JsonMapper.ToObject<List<DynamicResData>>(File.ReadAllText(TestEnv.Writable + "downloadRes.dat"));
        Assert.True(saved.Find(d => d.Name == a).Downloaded && saved.Find(d => d.Name == b).Downloaded);
    }
}
