// The program's key for its saved files.
public static class API
{
    public static string GetKey()
    {
        return "TreasureCity#cfg@2019";
    }
}
