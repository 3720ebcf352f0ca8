using System;
using System.Collections.Generic;
using UnityEngine;

public enum UIHAlign
{
    left,
    center,
    right,
}

/// <summary>
/// One piece of a rich label's markup: a text run, an image or a line break, with the attributes that
/// every piece shares.
/// </summary>
public class UIRichNode
{
    public enum UIRichType
    {
        RichTypeText,
        RichTypeImage,
        RichTypeNewLine,
    }

    public UIRichType richType = UIRichType.RichTypeNewLine;
    public int width;
    // Null keeps the line's alignment, which is the label's.
    public UIHAlign? align;
    // -1 means no click id, and depth -1 no depth of its own.
    public int eventID = -1;
    public string param = string.Empty;
    public bool canScroll;
    public bool scale;
    public int depth = -1;
    public bool hasPosition;
    public Vector2 position;

    public virtual void InitAttr(Dictionary<string, string> atoms)
    {
        string v;
        if (atoms.TryGetValue("align", out v)) align = (UIHAlign)Enum.Parse(typeof(UIHAlign), v, true);
        eventID = Int(atoms, "event", eventID);
        param = Str(atoms, "param", param);
        canScroll = Bool(atoms, "scroll");
        scale = Bool(atoms, "scale");
        depth = Int(atoms, "depth", depth);
        hasPosition = atoms.ContainsKey("x") || atoms.ContainsKey("y");
        position = new Vector2(Float(atoms, "x", 0f), Float(atoms, "y", 0f));
    }

    protected static string Str(Dictionary<string, string> atoms, string key, string def)
    {
        string v;
        return atoms.TryGetValue(key, out v) ? v : def;
    }

    protected static int Int(Dictionary<string, string> atoms, string key, int def)
    {
        return atoms.ContainsKey(key) ? int.Parse(atoms[key]) : def;
    }

    protected static float Float(Dictionary<string, string> atoms, string key, float def)
    {
        return atoms.ContainsKey(key) ? float.Parse(atoms[key], System.Globalization.CultureInfo.InvariantCulture) : def;
    }

    protected static bool Bool(Dictionary<string, string> atoms, string key)
    {
        string v = Str(atoms, key, "0");
        return v == "1" || v.ToLower() == "true";
    }
}

public class UIRichNewLine : UIRichNode
{
}

/// <summary>
/// What a line needs of a node to place its widget.
/// </summary>
public struct UIRichNodeInfo
{
    public UIHAlign? align;
    public int eventId;
    public string param;
    public bool scroll;
    public bool canScale;
    public bool layoutByUser;
    public Vector2 position;
    public int depth;
    public string bgAtlas;
    public string bgSprite;
    public int bgWidth;
    public int bgHeight;
}
