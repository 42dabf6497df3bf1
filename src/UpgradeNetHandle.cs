/*
 * Builds the two requests sent by the upgrade flow. "version" reports the client, resource,
 * dynamic, database and config versions plus platform, channel, device id, package fingerprint and
 * build time. "gateway" asks for a gateway address using the saved gateway tag. Both read state
 * through UpgradeMgr.Instance, so Init and the DynamicCfg setup in Start must come first. Both
 * post through WebHttpSender, whose SERVER_URL is set by UpgradeMgr.RequestVersion.
 */
using System;

public class UpgradeNetHandle
{
    public void RequestVersion(System.Action<WebHttpResponseData> responseCallback)
    {
        WebHttpRequestData requestData = new WebHttpRequestData();
        requestData.Action = "version";
        requestData.Add("clientVer", UpgradeMgr.Instance.EntranceConfig.ClientVer);
        requestData.Add("resVer", UpgradeMgr.Instance.DynamicCfg.ResVer);
        requestData.Add("dynVer", UpgradeMgr.Instance.DynamicCfg.DynVer);
        requestData.Add("dbVer", UpgradeMgr.Instance.DynamicCfg.DbVer);
        requestData.Add("cfgVer", UpgradeMgr.Instance.DynamicCfg.CfgVer);
        requestData.Add("platform", GameMgr.Instance.Platform);
        requestData.Add("channel", PlatformUtil.Instance.getChannel());
        requestData.Add("deviceId", PlatformUtil.Instance.getDeviceId());
        // In the editor, a DeviceId from the run mode data is added under the same key as the
        // platform id.
        if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor)
        {
            if (_v.isNotEmpty(GameMgr.RunModeData.DeviceId))
            {
                requestData.Add("deviceId", GameMgr.RunModeData.DeviceId);
            }
        }
        
        string sha1 = PlatformUtil.Instance.getPackageSha1();
        if (sha1 != null)
        {
            // Colons are stripped, so "AB:CD:EF" is sent as "ABCDEF". A null fingerprint is sent
            // as an empty string.
            requestData.Add("sha1", sha1.Replace(":", ""));
        }
        else
        {
            requestData.Add("sha1", "");
        }
        requestData.Add("build", LuaCall.GetBuildTime());
        WebHttpSender.SendNet(requestData, responseCallback);
    }

    /// <summary>
    /// 根据部署服务器类型，升级动态调整服务器类型，请求网关服务地址
    /// </summary>
    public void RequestGateway(System.Action<WebHttpResponseData> responseCallback)
    {
        WebHttpRequestData requestData = new WebHttpRequestData();
        requestData.Action = "gateway";
        requestData.Add("tag", UpgradeMgr.Instance.DynamicCfg.GatewayServer.Tag);
        requestData.Add("deviceId", PlatformUtil.Instance.getDeviceId());
        // Here the fingerprint is sent as returned, without the colon stripping used for the
        // version request.
        requestData.Add("sha1", PlatformUtil.Instance.getPackageSha1());

        WebHttpSender.SendNet(requestData, responseCallback);
    }
}
