/*
 * Checks how UIRichlabel parses markup into text, image and break nodes and lays them out in
 * wrapped lines. At size 18 each character is 9 wide, and a 100-wide label starts lines at x =
 * −50. Placed lists the widgets that were laid out, top line first, as text or [sprite] with their
 * position and width. The tests also cover click routing to Lua, depth order, alignment,
 * positioned nodes and node extras.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>UIRichlabel, its parser, nodes and lines. Text of size 18 is 9 wide a character.</summary>
public class RichLabelTests : HostTest
{
    /// <summary>The placed widgets, as "text@x,y w" or "[sprite]@x,y w", top line first.</summary>
    static string[] Placed(UIRichlabel rich)
    {
        // Widgets at x of −1000 or less, and the rich label itself, are left out.
        return rich.GetComponentsInChildren<UIWidget>()
            .Where(w => w != rich && w.transform.localPosition.x > -1000)
            .OrderByDescending(w => w.transform.localPosition.y).ThenBy(w => w.transform.localPosition.x)
            .Select(w => (w is UILabel ? ((UILabel)w).text : "[" + ((UISprite)w).spriteName + "]")
                + "@" + w.transform.localPosition.x + "," + w.transform.localPosition.y + " " + w.width)
            .ToArray();
    }

    static GameObject Find(UIRichlabel rich, string text)
    {
        return rich.GetComponentsInChildren<UILabel>().First(l => l.text == text).gameObject;
    }

    [Fact]
    public void Create_LaysOutWrappedTextImagesAndBreaksAndRoutesClicks()
    {
        LuaScriptMgr.Instance.DoString(@"
            function onWorld(go, param) worldClick = go.name .. ':' .. param end
            function onLayout(label, w, h, n) layout = w .. ',' .. h .. ',' .. n end");
        UIRichlabel rich = UIRichlabel.Create(root, "Hi big <t event=7 param=hi>world</t><img atlas=common sprite=a/><br>end", 100, 60);
        rich.AddCallback(7, LuaScriptMgr.Instance.GetLuaFunction("onWorld"));
        rich.layoutCallback = LuaScriptMgr.Instance.GetLuaFunction("onLayout");
        Frames(2);

        // "Hi big " is 63 wide; adding "world" (45) would make 108, more than 100, so "world"
        // wraps. The 30-wide image follows it at −50 + 45 = −5.
        Assert.Equal(new[] { "Hi big @-50,12 63", "world@-50,-10 45", "[a]@-5,-10 30", "end@-50,-30 27" }, Placed(rich));
        // The layout callback gets the widest line (45 + 30 = 75), the height and 3 lines.
        Assert.Equal("75.0,60.0,3", Lua("layout"));
        UICamera.Notify(Find(rich, "world"), "OnClick", null);
        Assert.Equal("Label:hi", Lua("worldClick"));

        UIWidget image = rich.GetComponentsInChildren<UIExFrameASprite>().First(s => s.spriteName == "a");
        Assert.Equal(rich.depth + 1, image.depth);
        rich.depth += 5;
        Assert.Equal(rich.depth + 1, image.depth);
        // Images are drawn at depth +1 and text at +2, and both follow changes to rich.depth.
        Assert.Equal(rich.depth + 2, Find(rich, "world").GetComponent<UILabel>().depth);
    }

    [Fact]
    public void Wrapping_KeepsLatinWordsWholeAndSplitsOnlyWordsWiderThanTheLabel()
    {
        UIRichlabel rich = UIRichlabel.Create(root, "Hello big <t>world</t><br>abcdefghijklmn", 100, 60);
        Frames(1);
        // "Hello big " is 90 wide. The 14-letter word is 126 wide, so it is cut after 11 letters
        // (99) and "lmn" goes on the next line.
        Assert.Equal(new[] { "Hello big @-50,12 90", "world@-50,-8 45", "abcdefghijk@-50,-28 99", "lmn@-50,-48 27" }, Placed(rich));
    }

    [Fact]
    public void Alignment_ComesFromTheLabelOrFromANodesOwnAlign()
    {
        UIRichlabel rich = UIRichlabel.Create(root, "<t align=center>ab</t><br>cd", 100, 60);
        rich.align = UIHAlign.right;
        Frames(1);
        // The node's own center alignment gives −50 + (100 − 18)/2 = −9. The label's right
        // alignment puts "cd" at 50 − 18 = 32.
        Assert.Equal(new[] { "ab@-9,12 18", "cd@32,-8 18" }, Placed(rich));
    }

    [Fact]
    public void TextThatCannotBePlaced_IsLoggedAndLaysOutNothing()
    {
        List<string> logged = new List<string>();
        UIHelper.log = (format, args) => logged.Add(string.Format(format, args));
        try
        {
            // A 5-wide label cannot hold one 9-wide character, so the parse fails and is logged.
            UIRichlabel rich = UIRichlabel.Create(root, "abc", 5, 60);
            Frames(1);
            Assert.Empty(Placed(rich));
            Assert.Equal(new[] { "[key path] parse rich text error text: abc" }, logged);
        }
        finally { UIHelper.log = null; }
    }

    [Fact]
    public void PositionedNode_StopsWrappingUntilTheNextText()
    {
        UIRichlabel rich = UIRichlabel.Create(root, "<t x=5 y=6>at</t> and some more words", 100, 60);
        Frames(1);
        // "at" goes to its given (5, 6). The following text continues at −50 + 18 = −32 and does
        // not wrap, so its 180 width runs past the label.
        Assert.Equal(new[] { " and some more words@-32,12 180", "at@5,6 18" }, Placed(rich));
        rich.text = "and some more words";
        Frames(1);
        // Without the positioned node, the same words wrap normally at 81 and 90.
        Assert.Equal(new[] { "and some @-50,12 81", "more words@-50,-8 90" }, Placed(rich));
    }

    [Fact]
    public void NodeExtras_BackgroundDragScrollAndPressScale_AreSwitchedOffByTheNextText()
    {
        UIRichlabel rich = UIRichlabel.Create(root, "<t bgatlas=common bgsprite=b bgheight=24 scroll=1 scale=1>go</t>", 100, 60);
        Frames(2);
        GameObject go = Find(rich, "go");
        UIExFrameASprite bg = rich.GetComponentsInChildren<UIExFrameASprite>().Single();
        Assert.Equal(new[] { "go@-50,12 18", "[b]@-50,12 18" }, Placed(rich));
        // The background sprite takes bgheight and uses depth +1, below the text.
        Assert.Equal(24, bg.height);
        Assert.Same(common, bg.atlas);
        Assert.Equal(rich.depth + 1, bg.depth);
        Assert.True(go.GetComponent<UIDragScrollView>().enabled);

        UICamera.Notify(go, "OnPress", true);
        Frames(3);
        // Holding a press scales the text down to 0.9, and releasing returns it to 1.
        Assert.Equal(0.9f, go.transform.localScale.x, 3);
        UICamera.Notify(go, "OnPress", false);
        Frames(3);
        Assert.Equal(1f, go.transform.localScale.x, 3);

        rich.text = "plain";
        Frames(1);
        // The same label object is reused for the new text, with its drag, scale and event
        // components switched off.
        Assert.False(go.GetComponent<UIDragScrollView>().enabled);
        Assert.False(go.GetComponent<TweenScale>().enabled);
        Assert.False(go.GetComponent<UIEventListener>().enabled);
    }
}
