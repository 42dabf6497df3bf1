/*
 * Lazily created singleton, open to Lua, that holds the enemies currently enabled; EnemyControl
 * adds itself in OnEnable and removes itself in OnDisable. getEnemyList returns the live list, so
 * callers see later changes to it.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class SkyForceMgr
{
    private static SkyForceMgr s_instance=null;

    public List<EnemyControl> EnemyMap = new List<EnemyControl>();

    private SkyForceMgr() { }

    public static SkyForceMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new SkyForceMgr();
            }
            return s_instance;
        }
    }

    public void addEnemy(EnemyControl enemy)
    {
        EnemyMap.Add(enemy);
    }
    public void removeEnemy(EnemyControl enemy)
    {
        EnemyMap.Remove(enemy);
    }
    public List<EnemyControl> getEnemyList()
    {
        return EnemyMap;
    }
}
