/// <summary>
/// Supplies the fixed settings of the JalveTia channel, which CustomerUtil picks only when the
/// platform tag equals "JalveTia" exactly. Every getter returns a constant, except the three
/// server-config methods, which build a new EntranceConfig on each call, so a caller can change the
/// one it gets without affecting later calls. The release and pre-deploy configs match
/// CustomerOthers; the deploy config differs from it only in versions. The ad settings and the
/// modules skin tag are empty strings.
/// </summary>
internal class CustomerJalveTia : CustomerCfg
{
    public string getCustomerTag()
    {
        return "JalveTia";
    }
    public string getCustomerName()
    {
        return "示例渠道";
    }
    public string getSkinTag()
    {
        return "Default";
    }
    public string getModulesSkinTag()
    {
        return "";
    }
    public string getGameName()
    {
        return "宝藏之城";
    }
    public EntranceConfig getReleaseServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = 1;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 21;
        cfg.AddServer(new string[] { "http://login.game.example:81/interface", "http://203.0.113.10:81/interface", "http://203.0.113.10:9000/interface" });
        return cfg;
    }
    public EntranceConfig getPreDeployServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = 1;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 2;
        // Pre-deploy lists two endpoints, one host on two ports, while release and deploy list
        // three each.
        cfg.AddServer(new string[] { "http://203.0.113.20:81/interface", "http://203.0.113.20:9000/interface" });
        return cfg;
    }
    public EntranceConfig getDeployServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        // ClientVer is 3 here while ClientVerStr stays "0.1"; the numeric and string versions are
        // separate fields, and nothing here derives one from the other.
        cfg.ClientVer = 3;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 4;
        cfg.AddServer(new string[] { "http://login-cm.portal.example/interface", "http://203.0.113.30:80/interface", "http://203.0.113.30:9000/interface" });
        return cfg;
    }

    public string getBundleId()
    {
        return "com.welvizo.treasurecity";
    }

    public string getIosTeamId()
    {
        return "YOUR_IOS_TEAM_ID";
    }

    public string getWechatAppId()
    {
        return "YOUR_WECHAT_APP_ID";
    }

    public string getWechatAppLinks()
    {
        return "app.game.example";
    }

    public string getAlipayAppId()
    {
        return "YOUR_ALIPAY_APP_ID";
    }

    public string getUrlNotice()
    {
        return "http://notice.portal.example/open/notice/list";
    }

    public string getUrlUserService()
    {
        return "http://agreement.portal.example/transferbzzc/agreement/service";
    }

    public string getUrlUserPrivacy()
    {
        return "http://agreement.portal.example/transferbzzc/agreement/privacy";
    }

    /// <summary>
    /// An empty string is what this channel returns here and in each of the other Gdt and Bu
    /// getters below.
    /// </summary>
    public string getAdGdtName()
    {
        return "";
    }
    public string getAdGdtAppId()
    {
        return "";
    }
    public string getAdGdtVideoPosId()
    {
        return "";
    }
    public string getAdBuName()
    {
        return "";
    }

    public string getAdBuAppId()
    {
        return "";
    }

    public string getAdBuVideoPosId()
    {
        return "";
    }
}
