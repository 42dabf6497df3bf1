/*
 * Lazily created singleton answering device queries with fixed desktop values: empty entrance and
 * channel, a null package SHA-1 and a constant customer tag. The device id is the MD5 of machine
 * and user name, e.g. of PC1/user, so it stays the same for one account on one machine.
 * installPackage logs and opens the path as a file URL; toast only logs.
 */
using System;
using UnityEngine;

// Bridge to the device; here the desktop player's values.
public class PlatformUtil
{
    private static PlatformUtil s_instance;
    private string callUnityObjectName;

    public static PlatformUtil Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new PlatformUtil();
            }
            return s_instance;
        }
    }

    public string getEntrance()
    {
        return "";
    }

    public string getCustomerTag()
    {
        return "JalveTia";
    }

    public string getChannel()
    {
        return "";
    }

    public string getDeviceId()
    {
        return Md5Util.GetFromString(Environment.MachineName + "/" + Environment.UserName);
    }

    public string getPackageSha1()
    {
        return null;
    }

    public void installPackage(string path)
    {
        _l.l("installPackage:" + path);
        Application.OpenURL("file://" + path);
    }

    public void toast(string msg)
    {
        _l.l("toast:" + msg);
    }

    public void setDefaultCallUnityObjectName(string name)
    {
        callUnityObjectName = name;
    }
}
