// Tracks whether the app is in the foreground (online) or the background (offline).
public class NotifyCenter
{
    public static readonly NotifyCenter Instance = new NotifyCenter();
    private bool online = true;

    public void Online()
    {
        online = true;
        _l.l("NotifyCenter online");
    }

    public void Offline()
    {
        online = false;
        _l.l("NotifyCenter offline");
    }

    public void Dispose()
    {
        online = true;
    }
}
