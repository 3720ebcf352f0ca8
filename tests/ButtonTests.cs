/*
 * Presses ExUIButton through UICamera.Notify messages, with Lua globals counting clicks and
 * recording the object name given to the press, release and click callbacks. With scaling on, the
 * click waits for the release tween. With scaling off, it runs on release. A second press fires a
 * pending click at once, and a drag beyond ten pixels cancels it.
 */
using UnityEngine;
using Xunit;

/// <summary>ExUIButton with Lua callbacks, pressed through UICamera.Notify.</summary>
public class ButtonTests : HostTest
{
    static ButtonTests()
    {
        // The Lua functions are defined once for the class; btnClicks is not set here because Make
        // resets it for every test.
        LuaScriptMgr.Instance.DoString(@"
            function onBtnClick(go) btnClicks = btnClicks + 1; btnClicked = go.name end
            function onBtnPress(go) btnPressed = go.name end
            function onBtnRelease(go) btnReleased = go.name end");
    }

    ExUIButton Make(bool enableScale)
    {
        // The counter is reset because the Lua state behind LuaScriptMgr.Instance persists from
        // test to test.
        LuaScriptMgr.Instance.DoString("btnClicks = 0");
        // The tests show "a" as the idle sprite and "b" as the pressed one.
        ExUIButton button = ExUIButton.Create("okButton", root, "common", "a", "b", "c", "OK", 0, 0, enableScale);
        button.BindClickEvent(LuaScriptMgr.Instance.GetLuaFunction("onBtnClick"));
        return button;
    }

    static void Press(ExUIButton button, bool pressed) { UICamera.Notify(button.gameObject, "OnPress", pressed); }

    static int Clicks() { return System.Convert.ToInt32(Lua("btnClicks")); }

    [Fact]
    public void PressAndRelease_ScalesAndRunsTheLuaClickAfterTheReleaseTween()
    {
        ExUIButton button = Make(true);
        button.BindPressEvent(LuaScriptMgr.Instance.GetLuaFunction("onBtnPress"));
        button.BindReleaseEvent(LuaScriptMgr.Instance.GetLuaFunction("onBtnRelease"));
        Frames(1);
        Assert.Equal(new Vector3(30, 20, 0), button.GetComponent<BoxCollider>().size);
        Assert.Equal("a", button.sprite.spriteName);
        Assert.Equal("OK", button.label.text);

        Press(button, true);
        Assert.Equal("okButton", Lua("btnPressed"));
        Assert.Equal("b", button.sprite.spriteName);
        Frames(3);
        // After three pressed frames the press tween has shrunk the button to 0.9, compared to
        // three decimal places.
        Assert.Equal(0.9f, button.transform.localScale.x, 3);

        Press(button, false);
        Assert.Equal("okButton", Lua("btnReleased"));
        // Release alone does not click while scaling is on; the click runs once the tween back to
        // full size has finished within the next ten frames.
        Assert.Equal(0, Clicks());
        Frames(10);
        Assert.Equal(1, Clicks());
        Assert.Equal("okButton", Lua("btnClicked"));
        Assert.Equal(1f, button.transform.localScale.x, 3);
        Assert.Equal("a", button.sprite.spriteName);

        // Setting color also sets the pressed and disabled colours to the same value.
        button.color = Color.black;
        Assert.Equal(Color.black, button.pressed);
        Assert.Equal(Color.black, button.disabledColor);
    }

    [Fact]
    public void ScaleOff_ClicksAtOnceOnRelease()
    {
        ExUIButton button = Make(false);
        Frames(1);
        Press(button, true);
        Press(button, false);
        Assert.Equal(1, Clicks());
        Assert.Equal(Vector3.one, button.transform.localScale);

        // A button added to a plain sprite, with scaling turned off afterwards, also clicks at
        // once on release.
        ExUIButton plain = UIExFrameASprite.Create("plain", root).gameObject.AddComponent<ExUIButton>();
        plain.BindClickEvent(LuaScriptMgr.Instance.GetLuaFunction("onBtnClick"));
        plain.DisableScale();
        Press(plain, true);
        Press(plain, false);
        Assert.Equal(2, Clicks());
    }

    [Fact]
    public void DoubleTap_FiresThePendingClickAtOnce()
    {
        ExUIButton button = Make(true);
        Frames(1);
        Press(button, true);
        Press(button, false);
        // The second press fires the still-pending first click before any frame runs, so the count
        // is already 1 here.
        Press(button, true);
        Assert.Equal(1, Clicks());
        Press(button, false);
        Frames(10);
        Assert.Equal(2, Clicks());
    }

    [Fact]
    public void DragOverTenPixels_CancelsTheClick()
    {
        ExUIButton button = Make(true);
        Frames(1);
        Press(button, true);
        // The drag of (8, 8) measures about 11.3 pixels (the square root of 128), which is over
        // the ten-pixel limit.
        UICamera.Notify(button.gameObject, "OnDrag", new Vector2(8, 8));
        Press(button, false);
        Frames(10);
        Assert.Equal(0, Clicks());
    }

    [Fact]
    public void SetState_DoesNothingUntilTheAtlasHasLoaded()
    {
        ExUIButton button = Make(true);
        button.color = Color.black;
        // Before the first frame the atlas has not loaded, so the sprite stays "a"; after one
        // frame the same call switches it to "b".
        button.SetState(UIButton.State.Pressed, true);
        Assert.Equal("a", button.sprite.spriteName);
        Frames(1);
        Assert.Equal(Color.black, button.sprite.color);
        button.SetState(UIButton.State.Pressed, true);
        Assert.Equal("b", button.sprite.spriteName);
    }
}
