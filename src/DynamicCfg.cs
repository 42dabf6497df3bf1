/*
 * Holds version numbers and one gateway endpoint in plain mutable properties. The DynamicCfg
 * constructor creates its GatewayServer, so InitUpdateGateway can write into it at once, and
 * UpgradeServerTag is a counter that starts at zero.
 */
using UnityEngine;

public class GatewayServer
{
    public int Tag { set; get; } = 0;
    public string Ip { set; get; }
    public int Port { set; get; }
}

public class DynamicCfg
{
    public string ClientVerStr { set; get; }
    public int ResVer { set; get; }
    public int DbVer { set; get; }
    public int CfgVer { set; get; }
    public int DynVer { set; get; }
    public int UpgradeServerTag { set; get; } = 0;

    public GatewayServer GatewayServer { set; get; }

    public DynamicCfg()
    {
        DynVer = 0;
        GatewayServer = new GatewayServer();
    }

    public void AddUpgradeServerTag() {
        UpgradeServerTag++;
    }

    /// <summary>
    /// Overwrites the fields of the current GatewayServer object in place, so any code holding that
    /// object sees the new tag, ip and port.
    /// </summary>
    public void InitUpdateGateway(int tag, string ip, int port) {
        GatewayServer.Tag = tag;
        GatewayServer.Ip = ip;
        GatewayServer.Port = port;
    }
}
