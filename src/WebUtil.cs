using UnityEngine;

// Opens pages in the system browser.
public static class WebUtil
{
    public static void OpenBrowserUrl(string url)
    {
        Application.OpenURL(url);
    }
}
