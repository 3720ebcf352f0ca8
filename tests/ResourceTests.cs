/*
 * Checks ResCommon.instance and UILoader with their default bindings. These load atlases and fonts
 * from Resources, parse sprite symbols, and find icons and streaming-asset files. The files are
 * written under the fresh per-test data folders.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>ResCommon.instance with UILoader's default bindings.</summary>
public class ResourceTests : HostTest
{
    [Fact]
    public void ResCommon_FindsAtlasesFontsSpritesIconsAndFiles()
    {
        ResCommon res = ResCommon.instance;
        UIFont font = new UIFont();
        Resources.Add("Font/bbtimes", font);
        Assert.Same(common, res.getAtlas(null, "common", null));
        Assert.Same(font, UILoader.instance.GetFont("bbtimes"));

        UIAtlas atlas = null;
        List<string> sprites = new List<string>();
        int calls = 0;
        // Each "atlas:sprite" entry adds a sprite. "nocolon" has no colon, so it is skipped, and
        // the callback runs once for the whole symbol.
        res.getsprite("common:a|common:b|nocolon", ref atlas, ref sprites, null, () => calls++);
        Assert.Same(common, atlas);
        Assert.Equal(new[] { "a", "b" }, sprites);
        Assert.Equal(1, calls);

        string icon = Application.dataPath + "/_Resource/Textures/UI/Icon/items/sword/icon1.png";
        Program.WritePacked(icon, new byte[0]);
        UITexture tex = root.AddComponent<UITexture>();
        // The last segment of the path is dropped, and the rest is used as the folder under Icon.
        // For "items/sword/x" that is Icon/items/sword; for "x" it is the Icon folder itself.
        res.getIcon(tex, "icon1", "items/sword/x", null);
        Assert.Equal("icon1", tex.mainTexture.name);
        Program.WritePacked(Application.dataPath + "/_Resource/Textures/UI/Icon/icon2.png", new byte[0]);
        res.getIcon(tex, "icon2", "x", null);
        Assert.Equal("icon2", tex.mainTexture.name);

        Program.WritePacked(Application.streamingAssetsPath + "/data/a.bin", new byte[] { 1, 2 });
        Assert.Equal(new byte[] { 1, 2 }, res.readtesInStreamingAsset("data/a.bin"));
        // A file that does not exist gives null rather than an exception.
        Assert.Null(res.readtesInStreamingAsset("data/missing.bin"));
        Assert.Equal("android", ResCommon.GetOsType());

        res.getAtlases(new List<string> { "common" }, () => calls++);
        Assert.Equal(2, calls);

        UILoader.instance.Atlas.Clear();
        UILoader.instance.Awake();
        // Awake fills the Atlas list again after it has been cleared.
        Assert.Equal(new[] { "common" }, UILoader.instance.Atlas);
    }

    [Fact]
    public void EmptySymbolRunsNoCallback_AndGetResourceExWithCallbackGivesNull()
    {
        UIAtlas atlas = null;
        List<string> sprites = new List<string>();
        int calls = 0;
        // An empty symbol ends before the callback.
        UILoader.instance.GetSprite("", ref atlas, ref sprites, null, () => calls++);
        Assert.Equal(0, calls);
        // When a callback is given, the result goes to the callback and the call itself returns
        // null. Without one, the atlas comes back directly.
        Assert.Null(UILoader.instance.GetResource_Ex("common", () => calls++));
        Assert.Equal(1, calls);
        Assert.Same(common, UILoader.instance.GetResource_Ex("common", null));
        // The object stored under "common" is an atlas, so asking for a Texture gives null.
        Assert.Null(UILoader.instance.GetResource<Texture>("common"));
    }
}
