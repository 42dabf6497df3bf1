/// <summary>
/// Chooses one channel configuration once and exposes it to the rest of the program, including Lua
/// scripts through the xLua LuaCallCSharp attribute. The first read of Instance builds the single
/// object. Its customerTag field is filled from PlatformUtil before the constructor body runs, and
/// the constructor picks CustomerJalveTia on an exact, case-sensitive match, else CustomerOthers.
/// Every CustomerCfg member then forwards to that chosen object, so the class can stand wherever a
/// CustomerCfg is expected.
/// </summary>
[XLua.LuaCallCSharp]
public class CustomerUtil : CustomerCfg
{
    private CustomerCfg customerCfg;

    private static CustomerUtil s_instance = null;
    /// <summary>
    /// Changing this public field after construction does not switch the chosen channel. It can
    /// also differ from getCustomerTag(), which returns the chosen class's own tag.
    /// </summary>
    public string customerTag = PlatformUtil.Instance.getCustomerTag();

    private CustomerUtil()
    {
        if (customerTag == "JalveTia")
        {
            customerCfg = new CustomerJalveTia();
        }
        else
        {
            customerCfg = new CustomerOthers();
        }
    }

    public static CustomerUtil Instance
    {
        get
        {
            // PlatformUtil is first consulted here, on the first read, so the platform tag has to
            // be set by then; later reads reuse the same channel.
            if (null == s_instance)
                s_instance = new CustomerUtil();
            return s_instance;
        }
    }

    public string getCustomerTag()
    {
        return customerCfg.getCustomerTag();
    }
    public string getCustomerName()
    {
        return customerCfg.getCustomerName();
    }
    public string getSkinTag()
    {
        return customerCfg.getSkinTag();
    }
    public string getModulesSkinTag()
    {
        return customerCfg.getModulesSkinTag();
    }
    public string getGameName()
    {
        return customerCfg.getGameName();
    }
    public EntranceConfig getReleaseServerCfg()
    {
        // Each call returns a new EntranceConfig built by the chosen channel, not a cached one.
        return customerCfg.getReleaseServerCfg();
    }
    public EntranceConfig getPreDeployServerCfg()
    {
        return customerCfg.getPreDeployServerCfg();
    }
    public EntranceConfig getDeployServerCfg()
    {
        return customerCfg.getDeployServerCfg();
    }
    public string getBundleId()
    {
        return customerCfg.getBundleId();
    }

    public string getIosTeamId()
    {
        return customerCfg.getIosTeamId();
    }

    public string getWechatAppId()
    {
        return customerCfg.getWechatAppId();
    }

    public string getWechatAppLinks()
    {
        return customerCfg.getWechatAppLinks();
    }

    public string getAlipayAppId()
    {
        return customerCfg.getAlipayAppId();
    }

    public string getUrlNotice()
    {
        return customerCfg.getUrlNotice();
    }

    public string getUrlUserService()
    {
        return customerCfg.getUrlUserService();
    }

    public string getUrlUserPrivacy()
    {
        return customerCfg.getUrlUserPrivacy();
    }

    public string getAdGdtName()
    {
        return customerCfg.getAdGdtName();
    }
    public string getAdGdtAppId()
    {
        return customerCfg.getAdGdtAppId();
    }
    public string getAdGdtVideoPosId()
    {
        return customerCfg.getAdGdtVideoPosId();
    }
    public string getAdBuName()
    {
        return customerCfg.getAdBuName();
    }

    public string getAdBuAppId()
    {
        return customerCfg.getAdBuAppId();
    }

    public string getAdBuVideoPosId()
    {
        return customerCfg.getAdBuVideoPosId();
    }
}
