/*
 * Exercises HUDText, which moves, scales and fades a widget along animation curves and calls a Lua
 * function when it finishes. Widget places each widget at (10, 20). Step advances 0.3 s and then
 * calls the static HUDText.UpdateHudText, which is what moves every active HUDText. Each test
 * reads positions, alpha and Lua counters that the callbacks increment.
 */
using UnityEngine;
using Xunit;

/// <summary>HUDText, stepped by the host's HUDText.UpdateHudText each frame.</summary>
public class HudTextTests : HostTest
{
    /// <summary>
    /// Both tangents equal the slope, so the curve is the straight line from "from" at 0 to "to" at
    /// 1. AnimationCurve clamps outside that range.
    /// </summary>
    static AnimationCurve Line(float from, float to) { return new AnimationCurve(new Keyframe(0, from, to - from, to - from), new Keyframe(1, to, to - from, to - from)); }

    GameObject Widget(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = root.transform;
        go.transform.localPosition = new Vector3(10, 20, 0);
        go.AddComponent<UIWidget>();
        return go;
    }

    static void Step(int frames)
    {
        for (int i = 0; i < frames; ++i)
        {
            Frames(1, 0.3f);
            HUDText.UpdateHudText();
        }
    }

    /// <summary>
    /// The "or 0" lets a counter that was never set read as 0.
    /// </summary>
    static int Count(string global) { return System.Convert.ToInt32(Lua("(" + global + " or 0)")); }

    [Fact]
    public void Begin_FollowsTheCurvesThenCallsBackOnce()
    {
        LuaScriptMgr.Instance.DoString("function onHudDone() hudDone = (hudDone or 0) + 1 end");
        GameObject go = Widget("hud");
        HUDText.begin(go, 1f, Line(0, 100), Line(0, 50), Line(1, 2), Line(1, -1), LuaScriptMgr.Instance.GetLuaFunction("onHudDone"));
        Step(1);
        // After 0.3 s, x is 10 + 0.3×100 = 40, y is 20 + 0.3×50 = 35, scale is 1 + 0.3 = 1.3, and
        // alpha is 1 + 0.3×(−2) = 0.4.
        Assert.Equal(40f, go.transform.localPosition.x, 2);
        Assert.Equal(35f, go.transform.localPosition.y, 2);
        Assert.Equal(1.3f, go.transform.localScale.x, 2);
        Assert.Equal(0.4f, go.GetComponent<UIWidget>().alpha, 2);
        Step(3);
        // At 1.2 s the curves are clamped at their end: x is 10 + 100 = 110, and the −1 alpha
        // comes out as 0.
        Assert.Equal(110f, go.transform.localPosition.x, 2);
        Assert.Equal(0f, go.GetComponent<UIWidget>().alpha);
        // The callback has not run by 1.2 s, and it has run exactly once by 2.1 s.
        Assert.Equal(0, Count("hudDone"));
        Step(3);
        Assert.Equal(1, Count("hudDone"));
    }

    [Fact]
    public void Stop_FreezesAndRestart_PlaysAgainFromTheStart()
    {
        LuaScriptMgr.Instance.DoString("function onHudAgain() hudAgain = (hudAgain or 0) + 1 end");
        GameObject go = Widget("hud");
        HUDText hud = HUDText.begin(go, 1f, Line(0, 100), null, null, null, LuaScriptMgr.Instance.GetLuaFunction("onHudAgain"));
        Step(1);
        hud.stop();
        Step(6);
        // stop freezes the widget at its 0.3 s position, and the callback never runs while it is
        // stopped.
        Assert.Equal(40f, go.transform.localPosition.x, 2);
        Assert.Equal(0, Count("hudAgain"));
        hud.Restart();
        // Restart puts the widget back at the curve's start, the original x of 10.
        Assert.Equal(10f, go.transform.localPosition.x, 2);
        Step(6);
        Assert.Equal(1, Count("hudAgain"));
    }

    [Fact]
    public void CallbackRestartingTheHudText_PlaysItAgain()
    {
        LuaScriptMgr.Instance.DoString("function onHudLoop() hudLoops = (hudLoops or 0) + 1; if hudLoops < 2 then hudLoop:Restart() end end");
        LuaScriptMgr.Instance.lua["hudLoop"] = HUDText.begin(Widget("hud"), 0.1f, Line(0, 100), null, null, null, LuaScriptMgr.Instance.GetLuaFunction("onHudLoop"));
        Step(6);
        // The callback restarts the HUDText only while the counter is below 2, so the count ends
        // at 2.
        Assert.Equal(2, Count("hudLoops"));
    }

    [Fact]
    public void CallbackDisablingAHudText_LeavesTheOthersSteppedThatFrame()
    {
        GameObject first = Widget("first");
        GameObject second = Widget("second");
        LuaScriptMgr.Instance.DoString("function onFirstDone() hudFirst.enabled = false end");
        LuaScriptMgr.Instance.lua["hudFirst"] = HUDText.begin(first, 0.1f, Line(0, 100), null, null, null, LuaScriptMgr.Instance.GetLuaFunction("onFirstDone"));
        HUDText.begin(second, 10f, Line(0, 100), null, null, null, null);
        Step(2);
        Assert.False(first.GetComponent<HUDText>().enabled);
        // 70 is 10 plus the line's value at 0.6 s. The second HUDText keeps stepping even though
        // the first one's callback disables it partway through the frame loop.
        Assert.Equal(70f, second.transform.localPosition.x, 2);
    }
}
