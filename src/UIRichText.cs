/*
 * Holds one text run's look and its measured width. InitAttr must run after text and richLabel are
 * set. It reads the markup attributes over the current field values, so a missing attribute keeps
 * the earlier value. It then measures every character, and only after that passes the node to the
 * label's AddNewTextNode.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text run of a rich label, with its font, colour, style and effect, and the width of each of its
/// characters as a label prints them.
/// </summary>
public class UIRichText : UIRichNode
{
    public string text = string.Empty;
    public UIRichlabel richLabel;
    public List<int> textSizeList = new List<int>();

    public int fontSize = 18;
    public Color color = Color.white;
    public FontStyle fontStyle = FontStyle.Normal;
    public bool underLine;
    public bool stroke;
    public string dynamicFontName = UILabel.DefaultFontName;
    public bool useBitmap;
    public string bitmapFontName = string.Empty;
    public bool useShaderBold;
    public UILabel.Effect effectStyle = UILabel.Effect.None;
    public Color effectColor = Color.black;
    public float effectSize = 1f;
    public string bgAtlas = string.Empty;
    public string bgSprite = string.Empty;
    public int bgWidth = -1;
    public int bgHeight = -1;

    public UIRichText()
    {
        richType = UIRichType.RichTypeText;
    }

    /// <summary>
    /// Reads the attributes, measures the text and hands the node to its label.
    /// </summary>
    public override void InitAttr(Dictionary<string, string> atoms)
    {
        base.InitAttr(atoms);
        fontSize = Int(atoms, "size", fontSize);
        color = ToColor(Str(atoms, "color", null), color);
        dynamicFontName = Str(atoms, "font", dynamicFontName);
        // Any bitmapfont attribute turns bitmap use on, even one with an empty name.
        useBitmap = atoms.ContainsKey("bitmapfont");
        bitmapFontName = Str(atoms, "bitmapfont", bitmapFontName);
        useShaderBold = Bool(atoms, "shaderbold");
        bool bold = Bool(atoms, "bold");
        bool italic = Bool(atoms, "italic");
        fontStyle = bold && italic ? FontStyle.BoldAndItalic : bold ? FontStyle.Bold : italic ? FontStyle.Italic : FontStyle.Normal;
        underLine = Bool(atoms, "underline");
        stroke = Bool(atoms, "stroke");
        string effect = Str(atoms, "effect", "none");
        // Compared as written, so only lower-case shadow or outline selects an effect.
        effectStyle = effect == "shadow" ? UILabel.Effect.Shadow : effect == "outline" ? UILabel.Effect.Outline : UILabel.Effect.None;
        effectColor = ToColor(Str(atoms, "effectcolor", null), effectColor);
        effectSize = Float(atoms, "effectsize", effectSize);
        bgAtlas = Str(atoms, "bgatlas", bgAtlas);
        bgSprite = Str(atoms, "bgsprite", bgSprite);
        bgWidth = Int(atoms, "bgwidth", bgWidth);
        bgHeight = Int(atoms, "bgheight", bgHeight);

        // Cleared so that a second InitAttr does not append to the old widths.
        textSizeList.Clear();
        width = 0;
        for (int i = 0; i < text.Length; ++i)
        {
            // At fontSize 18, 'a' is 9 and 中 is 18, so "ab中" gives a width of 36.
            int w = UILabel.GlyphWidth(text[i], fontSize);
            textSizeList.Add(w);
            width += w;
        }
        richLabel.AddNewTextNode(this);
    }

    /// <summary>
    /// rrggbb or rrggbbaa, with or without '#'.
    /// </summary>
    static Color ToColor(string hex, Color def)
    {
        // Null or empty, as for a missing attribute, keeps def.
        if (string.IsNullOrEmpty(hex)) return def;
        string digits = hex.TrimStart('#');
        uint v = System.Convert.ToUInt32(digits, 16);
        // Six digits or fewer get full alpha: ff0000 becomes ff0000ff, opaque red, while ff000080
        // keeps an alpha of 128/255.
        if (digits.Length <= 6) v = (v << 8) | 0xff;
        return new Color((v >> 24) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f);
    }
}
