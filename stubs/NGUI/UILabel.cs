// Stand-in for NGUI's UILabel as this project's customised NGUI offers it. Nothing is printed: a label's
// size follows one rule, a fixed advance per character from fontSize (half of it for narrow characters,
// all of it for wide ones) and one line of fontSize, with NGUI's [b] [i] [u] [s] [/x] [-] [rrggbb]
// markup taking no room. The rich-text label measures with the same rule.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    static Regex sMarkup = new Regex(@"\G\[(?:[bius-]|/[bius]|[0-9a-fA-F]{6})\]");

    public static string DefaultFontName = "bbtimes";

    string mText = string.Empty;
    public string mFontName = DefaultFontName;
    public int fontSize = 16;
    public Color effectColor = Color.black;
    public Effect effectStyle = Effect.None;
    public Vector2 mEffectDistance = new Vector2(1f, 1f);
    public bool useShaderBold;
    public Overflow overflowMethod = Overflow.ShrinkContent;

    public string FontName { get { return mFontName; } set { mFontName = value; MarkAsChanged(); } }

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? string.Empty;
            MarkAsChanged();
        }
    }

    /// <summary>Sets the text without marking the label as changed.</summary>
    public void SilenceSetText(string value) { mText = value ?? string.Empty; }

    public static UILabel Create(GameObject parent)
    {
        GameObject go = new GameObject("Label");
        go.transform.parent = parent.transform;
        go.layer = parent.layer;
        return go.AddComponent<UILabel>();
    }

    public static UILabel CreateSilence(GameObject parent, string text, int fontSize, string fontName)
    {
        UILabel lb = Create(parent);
        lb.fontSize = fontSize;
        lb.mFontName = fontName;
        lb.SilenceSetText(text);
        return lb;
    }

    /// <summary>The advance of one character: half of fontSize for narrow ones, all of it for wide ones.</summary>
    public static int GlyphWidth(char ch, int fontSize) { return ch < '\u2E80' ? fontSize / 2 : fontSize; }

    /// <summary>The printed width of a text, its markup left out.</summary>
    public static int PrintedWidth(string text, int fontSize)
    {
        int w = 0;
        for (int i = 0; i < text.Length; ++i)
        {
            Match m = sMarkup.Match(text, i);
            if (m.Success) i += m.Length - 1;
            else w += GlyphWidth(text[i], fontSize);
        }
        return w;
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        width = PrintedWidth(mText, fontSize);
        height = fontSize;
    }
}
