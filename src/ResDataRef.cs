/*
 * Record of an abName and abFileName with a prefab list; type defaults to 1.
 */
using System.Collections.Generic;


public class ResDataRef
{
    //资源依赖关系引用
    public string abName;
    public string abFileName;
    public List<string> prefabs;
    public int type = 1;
}
