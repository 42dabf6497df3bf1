/*
 * Keeps a client version and an ordered list of upgrade server URLs. Its static factories return
 * ready-made configurations from CustomerUtil.
 */
using System.Collections.Generic;

public class EntranceConfig
{
    public int ClientVer { get; set; }
    public string ClientVerStr { get; set; }
    public int ResVer { get; set; } = 0;
    public List<string> UpgradeServers { get; set; }

    public EntranceConfig()
    {
        UpgradeServers = new List<string>();
    }

    public void AddServer(params string[] args) {
        foreach (string url in args) {
            UpgradeServers.Add(url);
        }
    }

    /// <summary>
    /// An index at or above Count falls back to the first entry, so with two URLs GetUrl(5) returns
    /// UpgradeServers[0]. The list must therefore hold at least one URL.
    /// </summary>
    public string GetUrl(int index) {
        _l.l("get url:" + index);
        if (UpgradeServers.Count <= index)
        {
            index = 0;
        }
        return UpgradeServers[index];
    }

    //正式
    public static EntranceConfig GenRelease() {
        return CustomerUtil.Instance.getReleaseServerCfg();
    }

    //测试
    public static EntranceConfig GenPreDeploy()
    {
        return CustomerUtil.Instance.getPreDeployServerCfg();
    }


    //开发
    public static EntranceConfig GenDeploy()
    {
        return CustomerUtil.Instance.getDeployServerCfg();
    }
}
