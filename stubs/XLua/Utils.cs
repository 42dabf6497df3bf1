// Stands in for xLua (the Unity Lua bridge), written on KeraLua (real Lua 5.4): what generated wraps and marked classes use.
using System;
using KeraLua;

namespace XLua
{
    public enum GenFlag { No = 0 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t) { }
    }

    // Lua type numbers (lua.h); plain ints, so a message built with one shows the number.
    public static class LuaTypes
    {
        public const int LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4,
            LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7, LUA_TTHREAD = 8;
    }

    public static class Utils
    {
        // Objects use the shared reflective metatable, so the object half of a wrap has nothing to record.
        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int metaCount, int methodCount, int getterCount, int setterCount, int typeId = -1) { }

        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, LuaDLL.lua_CSFunction indexer, LuaDLL.lua_CSFunction newIndexer, Type baseType, LuaDLL.lua_CSFunction arrayIndexer, LuaDLL.lua_CSFunction arrayNewIndexer) { }

        // Pushes the class table and three placeholders, so the class table is at -4 while entries are registered.
        public static void BeginClassRegister(Type type, IntPtr L, LuaDLL.lua_CSFunction creator, int classFieldCount, int staticGetterCount, int staticSetterCount)
        {
            Lua l = ObjectTranslator.State(L);
            l.CreateTable(0, classFieldCount);
            l.PushNil();
            l.PushNil();
            l.PushNil();
        }

        public static void RegisterObject(IntPtr L, ObjectTranslator translator, int idx, string name, object obj)
        {
            Lua l = ObjectTranslator.State(L);
            l.PushString(name);
            translator.Push(l, obj);
            l.RawSet(idx - 2);
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, LuaDLL.lua_CSFunction func)
        {
            Lua l = ObjectTranslator.State(L);
            l.PushString(name);
            ObjectTranslator.PushFunc(l, func);
            l.RawSet(idx - 2);
        }

        // Drops the placeholders, gives the class table its reflective fallback and keeps it as the type's CS entry.
        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            Lua l = ObjectTranslator.State(L);
            l.Pop(3);
            translator.EndClass(l, type);
        }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        static KeraLua.Lua S(IntPtr L) => ObjectTranslator.State(L);

        public static int lua_type(IntPtr L, int idx) => (int)S(L).Type(idx);

        public static int xlua_tointeger(IntPtr L, int idx) => (int)S(L).ToInteger(idx);

        public static bool xlua_is_eq_str(IntPtr L, int idx, string str) => S(L).Type(idx) == LuaType.String && S(L).ToString(idx, false) == str;

        // Raises the error in the calling Lua code once the C# function returns this value.
        public static int luaL_error(IntPtr L, string msg) => ObjectTranslator.Error(S(L), msg);
    }
}
