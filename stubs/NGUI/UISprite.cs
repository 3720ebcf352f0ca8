// Stand-in for NGUI's sprites, atlases, fonts and textures (UISprite, UIAtlas, UISpriteData, UIFont,
// UITexture), with the members this project's customised NGUI offers. Atlases and fonts are engine
// assets: a host builds them in code and adds them to Resources.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
    public string name;
    public int width, height;
    public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIAtlas : Object
{
    public Material spriteMaterial;
    public Material grayMaterial;
    public float pixelSize = 1f;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }
    public UISpriteData GetSprite(string name) { return spriteList.Find(s => s.name == name); }
}

public class UIFont : Object { }

public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    UIAtlas mAtlas;
    string mSpriteName = string.Empty;
    public Type type = Type.Simple;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; MarkAsChanged(); } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; MarkAsChanged(); } }
    public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } }

    /// <summary>Finds the panel again and takes a new draw call, as after a material change.</summary>
    public void RebindPanel()
    {
        panel = null;
        SetDirty();
    }

    /// <summary>Sizes the widget to its sprite in the atlas, padding included, rounded up to even numbers.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sp = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sp == null) return;
        int w = Mathf.RoundToInt(mAtlas.pixelSize * (sp.width + sp.paddingLeft + sp.paddingRight));
        int h = Mathf.RoundToInt(mAtlas.pixelSize * (sp.height + sp.paddingTop + sp.paddingBottom));
        width = w + (w & 1);
        height = h + (h & 1);
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public string textureName;

    /// <summary>Loads the texture it names.</summary>
    public void GetTexture()
    {
        if (!string.IsNullOrEmpty(textureName)) mainTexture = Resources.Load<Texture>(textureName);
    }
}
