using System;
using System.IO;
using UnityEngine;
using Xunit;

// Engine state is global, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets fresh data folders, the common atlas and a root object, destroyed afterwards.</summary>
public abstract class HostTest : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "gameui-tests", Guid.NewGuid().ToString("N"));
    protected GameObject root = new GameObject("root");
    protected UIAtlas common = Program.MakeAtlas("common", "a", "b", "c");

    protected HostTest()
    {
        Program.UsePaths(folder);
        Resources.Add("Atlas/common", common);
    }

    public virtual void Dispose()
    {
        UnityEngine.Object.Destroy(root);
        Directory.Delete(folder, true);
    }

    protected static void Frames(int count, float deltaTime = 0.05f) { Program.Frames(count, deltaTime); }

    protected static object Lua(string expression) { return LuaScriptMgr.Instance.DoString("return " + expression)[0]; }
}
