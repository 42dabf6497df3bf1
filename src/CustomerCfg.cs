/// <summary>
/// Contract for one customer channel's build settings: identity and skin tags, display names,
/// server entry configs for the release, pre-deploy and deploy stages, app identifiers, notice and
/// agreement URLs, and Gdt and Bu ad settings.
/// </summary>
public interface CustomerCfg
{
    string getCustomerTag();
    string getCustomerName();
    string getSkinTag();
    string getModulesSkinTag();
    string getGameName();
    EntranceConfig getReleaseServerCfg();
    EntranceConfig getPreDeployServerCfg();
    EntranceConfig getDeployServerCfg();
    string getBundleId();
    string getIosTeamId();
    string getWechatAppId();
    string getWechatAppLinks();
    string getAlipayAppId();
    string getUrlNotice();
    string getUrlUserService();
    string getUrlUserPrivacy();
    string getAdGdtName();
    string getAdGdtAppId();
    string getAdGdtVideoPosId();
    string getAdBuName();
    string getAdBuAppId();
    string getAdBuVideoPosId();
}
