// Message dispatcher; holds nothing on the C# side.
public class MessageMgr
{
    public static readonly MessageMgr Instance = new MessageMgr();

    public void Dispose()
    {
    }
}
