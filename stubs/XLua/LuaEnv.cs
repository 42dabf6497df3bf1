// Stands in for xLua (the Unity Lua bridge), written on KeraLua (real Lua 5.4): the Lua state and Lua values held by C#.
using System;
using System.Collections.Generic;
using System.Text;
using KeraLua;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string msg) : base(msg) { }
    }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        internal Lua L;
        internal ObjectTranslator translator;
        internal readonly List<CustomLoader> loaders = new List<CustomLoader>();
        internal readonly List<int> freed = new List<int>();
        public LuaTable Global { get; private set; }

        public LuaEnv()
        {
            L = new Lua();
            L.Encoding = Encoding.UTF8;
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.map[L.Handle] = translator;
            translator.Init(L);
            L.PushGlobalTable();
            Global = new LuaTable(L.Ref(LuaRegistry.Index), this);
        }

        public int Memroy => L.GarbageCollector(LuaGC.Count, 0);

        public void AddLoader(CustomLoader loader) => loaders.Add(loader);

        public LuaTable NewTable()
        {
            Check();
            L.NewTable();
            return new LuaTable(L.Ref(LuaRegistry.Index), this);
        }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            Check();
            int top = L.GetTop();
            if (L.LoadString(chunk, chunkName) != LuaStatus.OK)
            {
                string e = L.ToString(-1, false);
                L.SetTop(top);
                throw new LuaException(e);
            }
            if (env != null)
            {
                env.Push(L);
                L.SetUpValue(-2, 1);
            }
            return PCall(top, new object[0]);
        }

        // Calls the function sitting at top + 1 with args; returns its results converted to C#.
        internal object[] PCall(int top, object[] args, Type first = null)
        {
            foreach (object a in args)
            {
                translator.Push(L, a);
            }
            if (L.PCall(args.Length, -1, 0) != LuaStatus.OK)
            {
                string e = L.ToString(-1, false) ?? "lua error";
                L.SetTop(top);
                throw new LuaException(e);
            }
            var r = new object[L.GetTop() - top];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = translator.ToObject(L, top + 1 + i, i == 0 && first != null ? first : typeof(object));
            }
            L.SetTop(top);
            lock (freed)
            {
                foreach (int f in freed)
                {
                    L.Unref(LuaRegistry.Index, f);
                }
                freed.Clear();
            }
            return r;
        }

        internal void Check()
        {
            if (L == null)
            {
                throw new LuaException("LuaEnv is disposed");
            }
        }

        public void Dispose()
        {
            if (L == null)
            {
                return;
            }
            // Disposing goes ahead here even while delegates made from Lua functions are still
            // alive, whereas xLua throws InvalidOperationException in that case.
            IntPtr h = L.Handle;
            L.Close();
            ObjectTranslatorPool.Instance.map.Remove(h);
            L = null;
        }
    }

    // A Lua value kept in the registry for C#; the reference is released after C# drops it.
    public abstract class LuaBase
    {
        internal readonly int Ref;
        internal readonly LuaEnv env;

        internal LuaBase(int reference, LuaEnv e)
        {
            Ref = reference;
            env = e;
        }

        ~LuaBase()
        {
            lock (env.freed)
            {
                env.freed.Add(Ref);
            }
        }

        internal void Push(Lua l)
        {
            env.Check();
            l.RawGetInteger(LuaRegistry.Index, Ref);
        }
    }

    public class LuaTable : LuaBase
    {
        internal LuaTable(int r, LuaEnv e) : base(r, e) { }

        public TValue Get<TValue>(string key) => Get<string, TValue>(key);

        public TValue Get<TKey, TValue>(TKey key)
        {
            Lua l = env.L;
            Push(l);
            env.translator.Push(l, key);
            // RawGet is used, so the table's __index metamethod is never consulted, whereas xLua's
            // Get goes through the table's metamethods.
            l.RawGet(-2);
            object v = env.translator.ToObject(l, -1, typeof(TValue));
            l.Pop(2);
            return v == null ? default : (TValue)v;
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            Lua l = env.L;
            Push(l);
            env.translator.Push(l, key);
            env.translator.Push(l, value);
            // RawSet is used, so an __newindex metamethod is skipped, whereas xLua's Set honours
            // it.
            l.RawSet(-3);
            l.Pop(1);
        }
    }

    public class LuaFunction : LuaBase
    {
        internal LuaFunction(int r, LuaEnv e) : base(r, e) { }

        public object[] Call(params object[] args)
        {
            int top = env.L?.GetTop() ?? 0;
            Push(env.L);
            return env.PCall(top, args ?? new object[] { null });
        }

        // Used by delegates made from Lua functions: the first result converted to the return type.
        internal object Invoke(Type ret, object[] args)
        {
            int top = env.L?.GetTop() ?? 0;
            Push(env.L);
            object[] r = env.PCall(top, args, ret == typeof(void) ? null : ret);
            object v = r.Length > 0 ? r[0] : null;
            return v == null && ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : v;
        }
    }
}
