// Stand-in for ulua's Lua bridge (LuaScriptMgr, LuaInterface.LuaFunction, DoNotToLuaAttribute), handing
// on to NLua, which runs real Lua.
using System;

namespace LuaInterface
{
    public class LuaFunction : IDisposable
    {
        NLua.LuaFunction mFunction;

        public LuaFunction(NLua.LuaFunction function) { mFunction = function; }

        public object[] Call(params object[] args) { return mFunction.Call(args); }

        public void Dispose()
        {
            if (mFunction != null) mFunction.Dispose();
            mFunction = null;
        }
    }
}

/// <summary>Marks members that are not exported to Lua.</summary>
public class DoNotToLuaAttribute : Attribute { }

/// <summary>The game's one Lua state.</summary>
public class LuaScriptMgr
{
    static LuaScriptMgr mInstance;
    public NLua.Lua lua = new NLua.Lua();

    public static LuaScriptMgr Instance
    {
        get
        {
            if (mInstance == null) mInstance = new LuaScriptMgr();
            return mInstance;
        }
    }

    public object[] DoString(string chunk) { return lua.DoString(chunk); }

    public LuaInterface.LuaFunction GetLuaFunction(string name)
    {
        NLua.LuaFunction f = lua.GetFunction(name);
        return f == null ? null : new LuaInterface.LuaFunction(f);
    }

    public object[] CallLuaFunction(string name, params object[] args)
    {
        NLua.LuaFunction f = lua.GetFunction(name);
        return f == null ? null : f.Call(args);
    }
}
