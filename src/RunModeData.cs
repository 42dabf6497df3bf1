//客户端运行模式 数据

/// <summary>
/// 资源更新
/// </summary>
public class RunModeData
{

    /// <summary>
    /// Defaults are PACK mode and an empty entrance and device id until they are assigned.
    /// </summary>
    public RunModeData()
    {
        RunMode = ClientRunMode.PACK;
        Entrance = "";
        GameTag = "TreasureCity";
        DeviceId = "";

    }
    /// <summary>
    /// 运行模式
    /// </summary>
    public ClientRunMode RunMode { get; set; }

    /// <summary>
    /// 进入方式
    /// </summary>
    public string Entrance {get;set;}

    public string GameTag { get; set; }

    public string DeviceId { get; set; }

    public string FontDir { get; set; }
}
