/*
 * Covers the lookup helpers in ObjectCommon and the logging, camera and stack helpers in UIHelper.
 * ObjectCommon finds named descendants, their components and named ancestors, and failures come
 * back as null or an empty array. UIHelper routes each log call through its static handler
 * delegates, and the tests reset those in finally blocks because the delegates are global. Without
 * handlers, only plain logs and error windows reach the console.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>ObjectCommon and UIHelper.</summary>
public class LookupTests : HostTest
{
    GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void ObjectCommon_FindsChildrenAndTheirComponents()
    {
        GameObject panel = Child(root, "panel");
        UILabel label = Child(panel, "title").AddComponent<UILabel>();
        // The label is inactive, so this checks that GetChild still finds inactive descendants. It
        // also reaches past the intermediate "panel" object.
        label.gameObject.SetActive(false);
        UIExFrameASprite sprite = Child(panel, "icon").AddComponent<UIExFrameASprite>();
        ExUIButton button = Child(panel, "ok").AddComponent<ExUIButton>();
        UIRichlabel rich = Child(panel, "rich").AddComponent<UIRichlabel>();
        UIAnchor anchor = panel.AddComponent<UIAnchor>();

        Assert.Same(label.gameObject, ObjectCommon.GetChild(root, "title"));
        Assert.Same(label, ObjectCommon.GetChildUILabel(root, "title"));
        Assert.Same(label, ObjectCommon.GetChildComponent<UILabel>(root, "title"));
        // A UIExFrameASprite comes back from the UISprite lookup.
        Assert.Same(sprite, ObjectCommon.GetChildUISprite(root, "icon"));
        Assert.Same(button, ObjectCommon.GetChildUIButton(root, "ok"));
        Assert.Same(rich, ObjectCommon.GetChildRichLabel(root, "rich"));
        // The name passed to GetAnchor is not used; the anchor on the object itself comes back.
        Assert.Same(anchor, ObjectCommon.GetAnchor(panel, "any"));
        // GetControl takes name and type-name pairs and returns one component per pair, in order.
        Assert.Equal(new object[] { label, sprite }, ObjectCommon.GetControl(root, "title", "UILabel", "icon", "UISprite"));
        Assert.Same(panel, ObjectCommon.GetParentGameObject(label.gameObject, "panel"));

        ObjectCommon.SetObjectAndChildrenLayer(panel, 5);
        Assert.All(panel.GetComponentsInChildren<Transform>(true), t => Assert.Equal(5, t.gameObject.layer));
        ObjectCommon.SetActive(panel, false);
        Assert.False(panel.activeSelf);

        UISprite sliced = ObjectCommon.AddSlicedSpriteComponent(root, "rich");
        // A second call returns the sprite added by the first instead of adding another.
        Assert.Same(sliced, ObjectCommon.AddSlicedSpriteComponent(root, "rich"));
    }

    [Fact]
    public void ObjectCommon_FailuresGiveEmptyOrNull()
    {
        Child(root, "title").AddComponent<UILabel>();
        // If any pair fails, the whole result is empty, including the pairs that matched.
        Assert.Empty(ObjectCommon.GetControl(root, "title", "UILabel", "missing", "UILabel"));
        // The type name does not match the label on "title", so nothing comes back.
        Assert.Empty(ObjectCommon.GetControl(root, "title", "UIExFrameASprite"));
        Assert.Null(ObjectCommon.GetChild(root, ""));
        Assert.Null(ObjectCommon.GetChildUILabel(root, "missing"));
        Assert.Null(ObjectCommon.GetParentGameObject(root, "missing"));
        Assert.Null(ObjectCommon.AddSlicedSpriteComponent(null, "title"));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static string Outer() { return Inner(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static string Inner() { return UIHelper.GetStackTraceModelName(); }

    [Fact]
    public void UIHelper_LogsCamerasTouchesAndTheLuaStack()
    {
        List<string> logged = new List<string>();
        UIHelper.log = (f, a) => logged.Add("log " + string.Format(f, a));
        UIHelper.logWarning = (f, a) => logged.Add("warning " + string.Format(f, a));
        UIHelper.logError = (f, a) => logged.Add("error " + string.Format(f, a));
        UIHelper.logDebug = (f, a) => logged.Add("debug " + string.Format(f, a));
        UIHelper.ifLog = (f, a) => logged.Add("if " + string.Format(f, a));
        try
        {
            UIHelper.Log("a{0}", 1);
            UIHelper.LogWarning("b");
            UIHelper.LogError("c");
            UIHelper.LogDebug("d");
            UIHelper.IfLog("e");
            // ErrorShowWindow goes through the plain log handler.
            UIHelper.ErrorShowWindow("f");
        }
        finally { UIHelper.log = UIHelper.logWarning = UIHelper.logError = UIHelper.logDebug = null; UIHelper.ifLog = null; }
        Assert.Equal(new[] { "log a1", "warning b", "error c", "debug d", "if e", "log f" }, logged);

        Assert.EndsWith("Outer()->Inner()", Outer());

        Assert.False(UIHelper.debugCamera);
        UIHelper.uiCamera = root.AddComponent<Camera>();
        root.AddComponent<UICamera>();
        UIHelper.debugCamera = true;
        // Setting debugCamera switches on the debug flag of the UICamera on the uiCamera's object.
        Assert.True(root.GetComponent<UICamera>().debug);
        Assert.True(UIHelper.debugCamera);
        UIHelper.uiCamera = null;

        UICamera.lastEventPosition = new Vector2(3, 4);
        Assert.Equal(3f, UIHelper.GetLastTouchPosition().x);

        LuaScriptMgr.Instance.DoString("function loginfo(s) luaStack = s end");
        // The traceback is passed to the Lua global function loginfo.
        UIHelper.PrintLuaStack();
        Assert.StartsWith("stack traceback:", (string)Lua("luaStack"));
    }

    [Fact]
    public void UIHelper_WithoutHandlers_LogGoesToTheConsoleAndTheOthersAreSilent()
    {
        TextWriter console = System.Console.Out;
        StringWriter output = new StringWriter();
        System.Console.SetOut(output);
        try
        {
            UIHelper.Log("x={0}", 5);
            UIHelper.LogError("not shown");
            UIHelper.LogWarning("not shown");
            // The braces are printed as written, so the error window text is not used as a format
            // string.
            UIHelper.ErrorShowWindow("bad {text}");
        }
        finally { System.Console.SetOut(console); }
        Assert.Equal("x=5" + System.Environment.NewLine + "bad {text}", output.ToString().Trim());
    }
}
