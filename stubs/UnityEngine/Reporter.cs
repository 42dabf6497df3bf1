// Stand-in for the Reporter log viewer Unity asset: doShow() opens the viewer, which here prints the
// log lines that follow while its object lives.
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public bool show;

    public void doShow()
    {
        if (show)
        {
            return;
        }
        show = true;
        EngineHost.LogReceived += (type, msg) =>
        {
            if (this)
            {
                System.Console.WriteLine("[Reporter] " + msg);
            }
        };
    }
}
