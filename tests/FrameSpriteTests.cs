/*
 * Drives UIExFrameASprite, a sprite that cycles through named frames of one atlas. The fixture
 * creates it on the "common" atlas with frames a, b and c, each shown for 0.1 s. The atlas is not
 * loaded until the first frame runs. The tests step frames of 0.15 s and read which frame is
 * showing, which atlas is in use and which material is applied.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>UIExFrameASprite.</summary>
public class FrameSpriteTests : HostTest
{
    UIExFrameASprite sprite;

    public FrameSpriteTests()
    {
        sprite = UIExFrameASprite.Create("fx", root, "common", "a");
        sprite.AddSprite("b");
        sprite.AddSprite("c");
        sprite.SetIntervalSec(0.1f);
    }

    public override void Dispose()
    {
        // The handler is static, so clearing it keeps one test's list from collecting reports in
        // the next test.
        UIExFrameASprite.ReduceAtlasCountHandler = null;
        base.Dispose();
    }

    [Fact]
    public void Create_LoadsTheAtlasOnItsFirstFrameAndLoops()
    {
        int loads = 0;
        sprite.ResLoadCallback = () => loads++;
        LuaScriptMgr.Instance.DoString("function onFxLoad() fxLoads = (fxLoads or 0) + 1 end");
        // Both the C# and the Lua load callbacks are set, so the test can check that each runs
        // exactly once.
        sprite.resLoadCallback = LuaScriptMgr.Instance.GetLuaFunction("onFxLoad");
        Assert.Null(sprite.atlas);

        List<string> shown = new List<string>();
        for (int i = 0; i < 4; ++i)
        {
            // Each 0.15 s frame is longer than the 0.1 s interval, so each step moves forward
            // exactly one frame. After c the sequence wraps back to a.
            Frames(1, 0.15f);
            shown.Add(sprite.spriteName);
        }
        Assert.Same(common, sprite.atlas);
        Assert.Equal(30, sprite.width);
        Assert.Equal(20, sprite.height);
        Assert.Equal(1, loads);
        Assert.Equal(1, System.Convert.ToInt32(Lua("fxLoads")));
        Assert.Equal(new[] { "b", "c", "a", "b" }, shown);
    }

    [Fact]
    public void Once_StopsOnTheLastFrame()
    {
        sprite.playStyle = UIExFrameASprite.PlayStyle.Once;
        // Six steps would pass the end of three frames, but Once stops on c and does not wrap.
        Frames(6, 0.15f);
        Assert.Equal("c", sprite.spriteName);
    }

    [Fact]
    public void Gray_UsesTheGrayShaderWithTheAtlasTexture()
    {
        Frames(1);
        sprite.Gray = true;
        Assert.Equal("Unlit/Transparent Colored_Gray", sprite.material.shader.name);
        Assert.Same(common.texture, sprite.material.mainTexture);
        // The gray material is cached on the atlas, so every sprite of that atlas shares it.
        Assert.Same(common.grayMaterial, sprite.material);
    }

    [Fact]
    public void Gray_WithoutAGrayShader_LeavesTheAtlasWithoutAGrayMaterial()
    {
        Frames(1);
        ResCommon.FindShader find = ResCommon.instance.findShader;
        // ResCommon.instance is shared by all tests, so the finally block restores the real shader
        // lookup.
        ResCommon.instance.findShader = name => null;
        try { sprite.Gray = true; }
        finally { ResCommon.instance.findShader = find; }
        Assert.Null(common.grayMaterial);
    }

    [Fact]
    public void AtlasChange_ReportsTheOldAtlasAndLoadsTheNewOne()
    {
        UIAtlas other = Program.MakeAtlas("other", "x");
        Resources.Add("Atlas/other", other);
        List<string> reduced = new List<string>();
        UIExFrameASprite.ReduceAtlasCountHandler = (s, name) => reduced.Add(name);
        Frames(1);
        sprite.AtlasName = "other";
        // Changing the atlas reports the old atlas name and clears the atlas and its frame count.
        // The new atlas arrives on the next frame.
        Assert.Equal(new[] { "common" }, reduced);
        Assert.Null(sprite.atlas);
        Assert.Equal(0, sprite.spriteCount);
        Frames(1);
        Assert.Same(other, sprite.atlas);
    }

    [Fact]
    public void AddSprite_KeepsASpriteNameAlreadySetAsFrameZero()
    {
        UIExFrameASprite plain = UIExFrameASprite.Create("plain", root);
        plain.spriteName = "a";
        plain.AddSprite("b");
        // A sprite name set before the first AddSprite stays as frame 0.
        Assert.Equal(new[] { "a", "b" }, plain.mSprites);
    }
}
