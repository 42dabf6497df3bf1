using System;
using XLua;

/// <summary>
/// Owns the Lua environment: Init starts it and runs main.lua, DisposeLua ends it.
/// </summary>
public class LuaMgr
{
    public static bool IS_LUA_DISPOSE = true;

    private static LuaMgr s_instance = null;

    public static LuaMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new LuaMgr();
            }
            return s_instance;
        }
    }

    public LuaEnv Env { get; private set; }

    private LuaMgr() { }

    public void Init()
    {
        DisposeLua();
        Env = new LuaEnv();
        Env.AddLoader(LoadLua);
        IS_LUA_DISPOSE = false;
        Env.DoString("require 'main'", "main");
    }

    /// <summary>
    /// require("a.b") reads "a/b.lua" from the first search path of GameMgr that holds it.
    /// </summary>
    private byte[] LoadLua(ref string filepath)
    {
        string name = filepath.Replace('.', '/') + ".lua";
        bool found = false;
        string path = FileUtils.Instance.GetLuaFullPath(name, ref found);
        if (!found)
        {
            return null;
        }
        filepath = path;
        return FileUtils.Instance.GetCacheLuaFile(name, path);
    }

    /// <summary>
    /// After ReloadingScene disposed Lua, the next scene's first call here starts it again.
    /// </summary>
    public Action<string> getGlobalFun(string name)
    {
        if (IS_LUA_DISPOSE)
        {
            Init();
        }
        LuaFunction fun = Env.Global.Get<LuaFunction>(name);
        if (fun == null)
        {
            _l.e("lua global function not found: {0}", name);
            return (string s) => { };
        }
        return (string s) => fun.Call(s);
    }

    public void Call2Lua(string name, LuaTable tb)
    {
        if (IS_LUA_DISPOSE)
        {
            return;
        }
        LuaFunction fun = Env.Global.Get<LuaFunction>(name);
        if (fun == null)
        {
            _l.e("lua global function not found: {0}", name);
            return;
        }
        fun.Call(tb);
    }

    public void DisposeLua()
    {
        if (Env != null)
        {
            Env.Dispose();
            Env = null;
        }
        IS_LUA_DISPOSE = true;
    }
}
