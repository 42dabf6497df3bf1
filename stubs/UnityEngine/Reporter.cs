// Stand-in for the Reporter log viewer Unity asset: doShow() opens the viewer, which here prints the log.
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public bool show;

    public void doShow()
    {
        show = true;
        EngineHost.LogReceived += (type, msg) => System.Console.WriteLine("[Reporter] " + msg);
    }
}
