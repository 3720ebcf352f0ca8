// The console host: it does Unity's part for the project's code (data folders, engine assets made in
// code, frames, touches) through the stand-ins under stubs/, and shows the boot, a rich label and a
// button click. The tests use the same host.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        string root = Path.Combine(Path.GetTempPath(), "gameui-example");
        if (Directory.Exists(root)) Directory.Delete(root, true);
        UsePaths(root);

        Console.WriteLine("== Boot: MainStart loads the packed logic assemblies ==");
        WritePacked(Application.streamingAssetsPath + "/misc/android/x3dLogic_base.bytes", PackLogic("x3dLogic_base", null));
        WritePacked(Application.streamingAssetsPath + "/misc/android/x3dLogic_exe.bytes", PackLogic("x3dLogic_exe", "xClientProxy started"));
        GameObject main = new GameObject("Main");
        main.AddComponent<MainStart>();
        Frames(2);
        Console.WriteLine("debug.log: " + ReadLog().Trim());
        Console.WriteLine("Main holds " + main.GetComponent("xClientProxy").GetType().Assembly.GetName().Name + ".xClientProxy");

        Console.WriteLine("== A rich label 120 wide ==");
        Resources.Add("Atlas/common", MakeAtlas("common", "a", "b"));
        GameObject ui = new GameObject("UI");
        UIRichlabel rich = UIRichlabel.Create(ui, "<t color=ffcc00>Hello</t> rich <img atlas=common sprite=a/> world<br>next line", 120, 60);
        Frames(2);
        foreach (UIWidget w in rich.GetComponentsInChildren<UIWidget>())
        {
            if (w == rich || w.transform.localPosition.x < -1000) continue;
            UILabel lb = w as UILabel;
            Console.WriteLine(string.Format("  {0,-22} at {1}, {2} wide", lb != null ? "\"" + lb.text + "\"" : "image " + ((UISprite)w).spriteName, w.transform.localPosition, w.width));
        }

        Console.WriteLine("== A button click reaching Lua ==");
        LuaScriptMgr.Instance.DoString("function onClick(go) clicked = go.name end");
        ExUIButton button = ExUIButton.Create("okButton", ui, "common", "a", "b", "a", "OK", 0, 0, true);
        button.BindClickEvent(LuaScriptMgr.Instance.GetLuaFunction("onClick"));
        Frames(1);
        UICamera.Notify(button.gameObject, "OnPress", true);
        UICamera.Notify(button.gameObject, "OnPress", false);
        Frames(10);
        Console.WriteLine("Lua's clicked = " + LuaScriptMgr.Instance.DoString("return clicked")[0]);
    }

    /// <summary>Points the engine's folders at root as in Unity's editor: root/Assets (with the shipped Resources), root/Assets/StreamingAssets, root/persistent.</summary>
    public static void UsePaths(string root)
    {
        Application.dataPath = Path.Combine(root, "Assets");
        Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
        Application.persistentDataPath = Path.Combine(root, "persistent");
        Directory.CreateDirectory(Application.persistentDataPath);
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(Application.dataPath, "Resources", Path.GetRelativePath(resources, file));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(file, dest, true);
        }
    }

    /// <summary>The debug.log under persistentDataPath, read while MainStart holds it open; empty if there is none.</summary>
    public static string ReadLog()
    {
        string path = Application.persistentDataPath + "/debug.log";
        if (!File.Exists(path)) return string.Empty;
        using (StreamReader r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return r.ReadToEnd();
    }

    public static void Frames(int count, float deltaTime = 0.05f)
    {
        for (int i = 0; i < count; ++i) PlayerLoop.RunFrame(deltaTime);
    }

    public static void WritePacked(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// A small logic assembly, zlib-deflated as the game ships it; with a start message it holds
    /// xClientProxy, a MonoBehaviour that logs the message when it starts.
    /// </summary>
    public static byte[] PackLogic(string assemblyName, string startMessage)
    {
        PersistedAssemblyBuilder ab = new PersistedAssemblyBuilder(new AssemblyName(assemblyName), typeof(object).Assembly);
        ModuleBuilder mb = ab.DefineDynamicModule(assemblyName);
        if (startMessage != null)
        {
            TypeBuilder tb = mb.DefineType("xClientProxy", TypeAttributes.Public, typeof(MonoBehaviour));
            tb.DefineDefaultConstructor(MethodAttributes.Public);
            ILGenerator il = tb.DefineMethod("Start", MethodAttributes.Private).GetILGenerator();
            il.Emit(OpCodes.Ldstr, startMessage);
            il.Emit(OpCodes.Call, typeof(UnityEngine.Debug).GetMethod("Log"));
            il.Emit(OpCodes.Ret);
            tb.CreateType();
        }
        MemoryStream dll = new MemoryStream();
        ab.Save(dll);
        MemoryStream packed = new MemoryStream();
        using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal)) z.Write(dll.ToArray());
        return packed.ToArray();
    }

    /// <summary>An atlas as the engine would load it: a blank texture and sprites of 30 by 20.</summary>
    public static UIAtlas MakeAtlas(string name, params string[] sprites)
    {
        UIAtlas atlas = new UIAtlas();
        atlas.name = name;
        atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
        atlas.spriteMaterial.mainTexture = new Texture();
        foreach (string s in sprites)
        {
            UISpriteData d = new UISpriteData();
            d.name = s;
            d.width = 30;
            d.height = 20;
            atlas.spriteList.Add(d);
        }
        return atlas;
    }
}
