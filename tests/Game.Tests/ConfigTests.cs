using System.IO;
using Xunit;

// J12 GameMgr run mode and search paths; J13 channel settings.
public class ConfigTests
{
    [Fact]
    public void RunModeFileSetsModeAndBadFileKeepsDefaults()
    {
        TestEnv.Reset("{\"RunMode\":3,\"Entrance\":\"Release\",\"FontDir\":\"fonts\"}");
        var mgr = GameMgr.Instance;
        Assert.Equal(ClientRunMode.RELEASE, GameMgr.RunModeData.RunMode);
        Assert.Equal("Release", GameMgr.RunModeData.Entrance);
        Assert.Equal("fonts", GameMgr.RunModeData.FontDir);
        mgr.InitSearchPath();
        mgr.InitSearchPath();
        Assert.Equal(new[] { TestEnv.Writable }, mgr.SearchPaths);

        File.WriteAllText("Library/runMode.dat", "not json");
        GameMgr.setRunMode();
        Assert.Equal(ClientRunMode.PACK, GameMgr.RunModeData.RunMode);
        Assert.Equal("TreasureCity", GameMgr.RunModeData.GameTag);
    }

    [Fact]
    public void PackModeSearchesUnpackedScriptsAndInsertMovesRepeatsToFront()
    {
        TestEnv.Reset();
        var mgr = GameMgr.Instance;
        mgr.InitSearchPath();
        Assert.Equal(new[] { TestEnv.Writable + "script/Modular/" }, mgr.SearchPaths);
        mgr.InsertSearchPath("a\\b\\");
        mgr.InsertSearchPath("c/");
        mgr.InsertSearchPath("a/b/");
        Assert.Equal(new[] { "a/b/StreamingAssets/", "a/b/Modular/", "c/StreamingAssets/", "c/Modular/", TestEnv.Writable + "script/Modular/" }, mgr.SearchPaths);
    }

    [Fact]
    public void CustomerUtilForwardsToTheChannelOfItsTag()
    {
        TestEnv.Reset();
        var util = CustomerUtil.Instance;
        Assert.Equal("JalveTia", util.getCustomerTag());
        Assert.Equal("Default", util.getSkinTag());
        Assert.Equal("", util.getModulesSkinTag());
        Assert.Equal("宝藏之城", util.getGameName());
        Assert.Equal("com.welvizo.treasurecity", util.getBundleId());
        Assert.Equal("", util.getAdBuAppId());
        var others = new CustomerOthers();
        Assert.Equal("Others", others.getSkinTag());
        Assert.Equal("", others.getModulesSkinTag());
    }

    [Fact]
    public void StagesHaveTheirOwnServersAndVersionsAndGetUrlWraps()
    {
        TestEnv.Reset();
        var deploy = EntranceConfig.GenDeploy();
        Assert.Equal(3, deploy.ClientVer);
        Assert.Equal(4, deploy.ResVer);
        Assert.Equal("http://login-cm.portal.example/interface", deploy.GetUrl(0));
        Assert.Equal("http://203.0.113.30:9000/interface", deploy.GetUrl(2));
        Assert.Equal(deploy.GetUrl(0), deploy.GetUrl(3));
        var release = EntranceConfig.GenRelease();
        Assert.Equal(21, release.ResVer);
        Assert.Equal(3, release.UpgradeServers.Count);
        var pre = EntranceConfig.GenPreDeploy();
        Assert.Equal(new[] { "http://203.0.113.20:81/interface", "http://203.0.113.20:9000/interface" }, pre.UpgradeServers);
        Assert.NotSame(EntranceConfig.GenDeploy(), deploy);
        var othersDeploy = new CustomerOthers().getDeployServerCfg();
        Assert.Equal(1, othersDeploy.ClientVer);
        Assert.Equal(2, othersDeploy.ResVer);
        Assert.Throws<System.ArgumentOutOfRangeException>(() => new EntranceConfig().GetUrl(0));
    }
}
