/*
 * Tests PACK-mode start-up. The first launch unpacks the scripts and records the build ticks. A
 * later launch skips unpacking, checks the crc lists, and merges the dynamic resource list into
 * downloadRes.dat. A failed check shows an error dialog and empties the writable folder. Decided
 * waits until either the error pop or the version-check message appears. Count counts matching log
 * lines while holding the same lock that TestEnv.Logged takes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

// J1 start-up: PackageRelease through UpgradeScene in PACK mode.
public class StartupTests
{
    const string Pop = "Canvas/UpgradeScene/UpgradeDialogLayer/nodePop/TxtPop";
    static string W { get { return TestEnv.Writable; } }

    // Steps frames until the release decided: version check started (status 1) or error dialog.
    static void Decided()
    {
        Assert.True(TestEnv.Run(() => GameObject.Find(Pop) != null
            || TestEnv.Text("Canvas/UpgradeScene/UpgradeLayer/txtMsg") == "检查版本中。。。"));
    }

    static int Count(string part)
    {
        lock (EngineHost.Logs) return EngineHost.Logs.Count(l => l.Contains(part));
    }

    [Fact]
    public void UnpacksOnceThenChecksCrcListsAndMergesDynamicList()
    {
        TestEnv.Reset();
        EngineHost.LoadScene("UpgradeScene");
        Decided();
        // The first start unpacked both scripts and saved the build ticks in PlayerPrefs and in
        // GameMgr.
        string main = W + "script/Modular/main.lua", lib = W + "script/Modular/InitialAbFiles.lua";
        Assert.True(File.Exists(main) && File.Exists(lib));
        Assert.Equal("20261213120000", PlayerPrefs.GetString("resTicks"));
        Assert.Equal("20261213120000", GameMgr.Instance.BuildTicks);

        // InitialAbFiles.lua is deleted so its continued absence shows that the second start does
        // not unpack again.
        File.Delete(lib);
        // Both crc lists map main.lua to its real crc, so both checks pass.
        var crc = "{\"script/Modular/main.lua\":" + CrcUtil.Crc32File(main) + "}";
        File.WriteAllText(W + "db_crc.txt", crc);
        File.WriteAllText(W + "res_crc.txt", crc);
        const string e = "{\"Name\":\"n\",\"Version\":1,\"Path\":\"p/\",\"Domain\":\"d/\",";
        // Saved list: a and b, both downloaded. New list: a with the same crc, b with crc 9 and a
        // new entry c. After the merge a keeps Downloaded, b takes crc 9 and is cleared, and c is
        // added as not downloaded.
        File.WriteAllText(W + "downloadRes.dat", "[" + e + "\"ResName\":\"a.abc\",\"Crc\":\"1\",\"Downloaded\":true},"
            + e + "\"ResName\":\"b.abc\",\"Crc\":\"2\",\"Downloaded\":true}]");
        File.WriteAllText(W + "dynamicres_crc.txt", "[" + e + "\"ResName\":\"a.abc\",\"Crc\":\"1\"}," + e
            + "\"ResName\":\"b.abc\",\"Crc\":\"9\"}," + e + "\"ResName\":\"c.abc\",\"Crc\":\"3\"}]");
        LuaCall.RestartApp();
        TestEnv.Frames(1);
        Decided();
        Assert.False(File.Exists(lib));
        // A count of one means only the first start unpacked.
        Assert.Equal(1, Count("解压文件："));
        // After the checks, the crc list files are gone.
        Assert.False(File.Exists(W + "db_crc.txt") || File.Exists(W + "res_crc.txt") || File.Exists(W + "dynamicres_crc.txt"));
        var saved = JsonMapper.ToObject<List<DynamicResData>>(File.ReadAllText(W + "downloadRes.dat")).ToDictionary(d => d.ResName);
        Assert.Equal(3, saved.Count);
        Assert.True(saved["a.abc"].Downloaded);
        Assert.False(saved["b.abc"].Downloaded || saved["c.abc"].Downloaded);
        Assert.Equal("9", saved["b.abc"].Crc);
    }

    [Fact]
    public void CrcMismatchAndMissingResTxtEndInErrorDialogAndWipe()
    {
        TestEnv.Reset();
        // resTicks is preset to the build ticks, so this start does not unpack.
        PlayerPrefs.SetString("resTicks", "20261213120000");
        Directory.CreateDirectory(W + "script");
        File.WriteAllText(W + "script/a.lua", "a");
        File.WriteAllText(W + "db_crc.txt", "{\"script/a.lua\":3904355907}");
        File.WriteAllText(W + "res_crc.txt", "{\"script/a.lua\":\"1\"}");
        EngineHost.LoadScene("UpgradeScene");
        Decided();
        Assert.Equal("游戏文件校验失败,请退出游戏后重试", TestEnv.Text(Pop));
        Assert.Equal(0, Count("解压文件："));
        Assert.True(TestEnv.Logged("crc:1,calCrc:3904355907")); // db_crc.txt passed, res_crc.txt checked
        // A failed check empties the writable folder and clears resTicks.
        Assert.True(FileUtils.Instance.isEmptyDic(W));
        Assert.Equal("", PlayerPrefs.GetString("resTicks"));

        // The dialog's button restarts; without res.txt the release is tried again before the error.
        File.Delete(TestEnv.Streaming + "res.txt");
        TestEnv.Frames(1);
        Assert.True(EngineHost.Click("Canvas/UpgradeScene/UpgradeDialogLayer/nodePop/BtnPopSure"));
        TestEnv.Frames(1);
        Decided();
        Assert.Equal("启动游戏异常0x4,请退出游戏后重试", TestEnv.Text(Pop));
        // Since resTicks is cleared, the restart tries the release again, and without res.txt it
        // ends with status 4. Two such log lines are expected.
        Assert.Equal(2, Count("releaseScript,finishedStatus:4"));
    }
}
