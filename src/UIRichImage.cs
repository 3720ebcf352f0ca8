using System.Collections.Generic;

/// <summary>
/// An image of a rich label: an atlas and its frames, played every interval seconds. A width or height
/// of 0 takes the sprite's size in the atlas once the atlas has loaded.
/// </summary>
public class UIRichImage : UIRichNode
{
    public string atlasName = string.Empty;
    public List<string> spriteList = new List<string>();
    public int height;
    public float interval = 0.3333f;
    public UISprite.Type fillType = UISprite.Type.Simple;
    public bool ignoreBatch;

    public UIRichImage()
    {
        richType = UIRichType.RichTypeImage;
    }

    public override void InitAttr(Dictionary<string, string> atoms)
    {
        base.InitAttr(atoms);
        atlasName = Str(atoms, "atlas", atlasName);
        foreach (string s in Str(atoms, "sprite", string.Empty).Split(','))
        {
            if (s.Trim().Length > 0) spriteList.Add(s.Trim());
        }
        width = Int(atoms, "width", 0);
        height = Int(atoms, "height", 0);
        interval = Float(atoms, "interval", interval);
        if (atoms.ContainsKey("type")) fillType = (UISprite.Type)System.Enum.Parse(typeof(UISprite.Type), atoms["type"], true);
        ignoreBatch = Bool(atoms, "ignorebatch");
    }
}
