/// <summary>
/// One download's url, name, size in bytes, expected CRC-32 and isCfg value.
/// </summary>
public class ResCfgData
{
    public string url;
    public string name;
    public int size;
    public long crc;
    public int isCfg;
}
