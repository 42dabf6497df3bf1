// Heartbeat bridge: the last ping time in ms and whether the app is in the background.
public class InstructionBrideg
{
    public static readonly InstructionBrideg Instance = new InstructionBrideg();
    private long heartTime;
    private bool backend;

    public long GetHeartTime()
    {
        return heartTime;
    }

    public void ChangedBackend(bool focus)
    {
        backend = !focus;
    }

    public void Dispose()
    {
        heartTime = 0;
        backend = false;
    }
}
