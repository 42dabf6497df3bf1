/*
 * InitVertical fixes the screen in portrait: it sets portrait orientation and disables
 * autorotation to upside-down portrait and both landscapes.
 */
using UnityEngine;

// Screen orientation setup.
public static class ScreenMgr
{
    public static void InitVertical()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
    }
}
