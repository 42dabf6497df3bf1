/*
 * Holds one resource's per-platform sizes, hashes and MD5 strings; addTime is stamped at
 * construction in local time as month, day and time, with no year.
 */
using System;
using UnityEngine;


public class ResCompareFile
{
    public string resOwne;
    public String name;
    public String fileName;
    public long androidFileSize;
    public long iosFileSize;
    public string androidHash;
    public string iosHash;
    public string resType; //1：基础资源 2：动态资源
    public String addTime = DateTime.Now.ToString("MM-dd HH:mm:ss");

    public string androidFileMd5;
    public string iosFileMd5;

}
