// Scheduled jobs; none run on the C# side, so there is nothing to stop.
public static class SchedulerMgr
{
    public static void Dispose()
    {
    }
}
