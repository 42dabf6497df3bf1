/// <summary>
/// Supplies the fallback channel settings that CustomerUtil uses for any platform tag other than
/// "JalveTia", null included. It has the same shape as CustomerJalveTia: constant strings, and
/// server configs built new on each call. It shares with that class the release and pre-deploy
/// configs, the deploy server list, the app identifiers and links, the notice and agreement URLs,
/// and the empty ad settings. It differs in tags, names, skin, bundle id and deploy versions.
/// </summary>
internal class CustomerOthers : CustomerCfg
{
    public string getCustomerTag()
    {
        // Fallback channel: CustomerUtil uses this class for every platform tag other than
        // "JalveTia", so this tag may differ from the platform's.
        return "Others";
    }
    public string getCustomerName()
    {
        return "其他";
    }
    public string getSkinTag()
    {
        // The skin tag here matches the customer tag, whereas JalveTia uses "Default"; each getter
        // returns its own value, with no link between the two.
        return "Others";
    }
    public string getModulesSkinTag()
    {
        return "";
    }
    public string getGameName()
    {
        return "其他游戏";
    }
    public EntranceConfig getReleaseServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = 1;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 21;
        // The same three endpoints and versions as JalveTia's release config, so both channels
        // reach the same release servers.
        cfg.AddServer(new string[] { "http://login.game.example:81/interface", "http://203.0.113.10:81/interface", "http://203.0.113.10:9000/interface" });
        return cfg;
    }
    public EntranceConfig getPreDeployServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = 1;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 2;
        cfg.AddServer(new string[] { "http://203.0.113.20:81/interface", "http://203.0.113.20:9000/interface" });
        return cfg;
    }
    /// <summary>
    /// Unlike CustomerJalveTia, this deploy stage keeps ClientVer 1 and ResVer 2; the two classes do
    /// not share version values.
    /// </summary>
    public EntranceConfig getDeployServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = 1;
        cfg.ClientVerStr = "0.1";
        cfg.ResVer = 2;
        // The server list is identical to JalveTia's deploy list; only the versions set just above
        // differ.
        cfg.AddServer(new string[] { "http://login-cm.portal.example/interface", "http://203.0.113.30:80/interface", "http://203.0.113.30:9000/interface" });
        return cfg;
    }

    public string getBundleId()
    {
        // The bundle id is the only app identifier here that differs from JalveTia's; the iOS team
        // id, app ids and app links return the same values.
        return "com.welvizo.others";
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
