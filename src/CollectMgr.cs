// Data collection; holds nothing on the C# side.
public class CollectMgr
{
    public static readonly CollectMgr Instance = new CollectMgr();

    public void Dispose()
    {
    }
}
