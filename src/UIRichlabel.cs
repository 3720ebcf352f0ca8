/*
 * Renders a markup string as NGUI labels and sprites arranged in lines inside this widget's width
 * and height. Setting text marks the label dirty, and the next OnUpdate runs Init, which parses
 * the string with a shared MiniHtmlParser into rich nodes, gathers the atlas names they need and
 * hands them to ResCommon.getAtlases with a callback that fills unset image sizes and requests a
 * relayout. ReLayout releases all pooled child widgets, GenerateLine distributes the nodes over
 * UIRichLine rows, wrapping text at word boundaries, and each row then places its widgets from a
 * start point derived from the pivot. Child widgets keep a depth offset relative to this widget's
 * depth, and Lua functions registered by id are run when NodeClickCallback is called.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LuaInterface;

public class UIRichlabel : UIWidget
{
    [DoNotToLua]
    public class RichWidget 
    {
        [DoNotToLua]
        public enum WidgetType
        {
            label,
            sprite,
            bgSprite,
        }
        [DoNotToLua]
        public UIWidget widget;
        [DoNotToLua]
        public UILabel lb;
        [DoNotToLua]
        public UIExFrameASprite sp;
        [DoNotToLua]
        public WidgetType widgetType;
        [DoNotToLua]
        public bool used;
        [DoNotToLua]
        public int depth;
        [DoNotToLua]
        public BoxCollider collider;
        [DoNotToLua]
        public UIDragScrollView dragScrollView;
        [DoNotToLua]
        public UIEventListener listener;
        [DoNotToLua]
        public TweenScale scale;
    }

    /// <summary>
    /// Set to this label in Init and again inside the atlas callback.
    /// </summary>
    [DoNotToLua]
    public static UIRichlabel currentRichLabel;

    /// <summary>
    /// Vertical gap in pixels that ReLayout leaves between consecutive lines; the setter requests a
    /// relayout.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected int mLineInterval = 2;

    public int lineInterval 
    {
        get { return mLineInterval; }
        set
        {
            mLineInterval = value;
            mNeedReLayout = true;
            forceRefresh();
        }
    }
    
    
    [SerializeField]
    [HideInInspector]
	protected string mText = string.Empty;
    /// <summary>
    /// Nodes produced by parsing, in document order; Init clears it before each parse and
    /// GenerateLine walks it.
    /// </summary>
    protected BetterList<UIRichNode> mRichNodeList = new BetterList<UIRichNode>();

    [DoNotToLua]
    public RichWidget getEmptyWidget(RichWidget.WidgetType t)
    {
        for (int i = 0, imax = mWidgetList.Count; i < imax; i++)
        {
            RichWidget wt = mWidgetList[i];
            if (wt.widgetType == t && !wt.used)
            {
                wt.used = true;
                return wt;
            }
        }

        if (t == RichWidget.WidgetType.label)
        {
            UILabel lb = UILabel.CreateSilence(gameObject, string.Empty, 18, "bbtimes");
            RichWidget wt = new RichWidget();
            wt.used = true;
            wt.widgetType = RichWidget.WidgetType.label;
            wt.lb = lb;
            wt.widget = lb;
            mWidgetList.Add(wt);
            return wt;
        }
        else if (t == RichWidget.WidgetType.bgSprite)
        {
            UIExFrameASprite sp = UIExFrameASprite.Create("img", gameObject, string.Empty, string.Empty);
            RichWidget wt = new RichWidget();
            wt.used = true;
            wt.widgetType = RichWidget.WidgetType.bgSprite;
            wt.sp = sp;
            wt.widget = sp;
            mWidgetList.Add(wt);
            return wt;
        }
        else
        {
            UIExFrameASprite sp = UIExFrameASprite.Create("img", gameObject, string.Empty, string.Empty);
            RichWidget wt = new RichWidget();
            wt.used = true;
            wt.widgetType = RichWidget.WidgetType.sprite;
            wt.sp = sp;
            wt.widget = sp;
            mWidgetList.Add(wt);
            return wt;
        }
    }
        
    /// <summary>
    /// Set by the text setter and consumed by Init on the next OnUpdate.
    /// </summary>
    private bool mDirty = false;
    /// <summary>
    /// Set by the lineInterval and align setters and by the atlas callback, consumed by ReLayout.
    /// </summary>
    private bool mNeedReLayout = false;

    /// <summary>
    /// Atlas names, without duplicates, for image nodes and text backgrounds; Init does not clear
    /// it, so names from earlier texts stay listed.
    /// </summary>
    private List<string> mAtlasList = new List<string>();
    private List<RichWidget> mWidgetList = new List<RichWidget>();

    /// <summary>
    /// Rows built by GenerateLine during one layout; ClearWidget empties it before each rebuild.
    /// </summary>
    private List<UIRichLine> mLineList = new List<UIRichLine>();


    private void forceRefresh()
    {
    }

    [SerializeField]
    [HideInInspector]
    UIHAlign mAlign = UIHAlign.left;

    /// <summary>
    /// Copied into each line when NewLine creates it, so a change only takes effect through the
    /// relayout the setter requests.
    /// </summary>
    public UIHAlign align
    {
        get
        {
            return mAlign;
        }
        set
        {
            mAlign = value;
            mNeedReLayout = true;
            forceRefresh();
        }
    }

    /// <summary>
    /// Returns null when no line exists yet; callers then create the first one with NewLine.
    /// </summary>
    private UIRichLine GetLastRichLine()
    {
        if (mLineList.Count == 0)
        {
            return null;
        }

        return mLineList[mLineList.Count - 1];
    }

    /// <summary>
    /// Appends the line, which makes it the one GetLastRichLine returns, so every following node
    /// lands on it.
    /// </summary>
    private UIRichLine NewLine()
    {
        UIRichLine newLine = new UIRichLine();
        mLineList.Add(newLine);
        newLine.richLabel = this;
        newLine.algin = mAlign;
        return newLine;
    }

    /// <summary>
    /// Runs only when a relayout was requested; an empty node list leaves every pooled widget
    /// released and skips layoutCallback.
    /// </summary>
    private void ReLayout()
    {
        if (mNeedReLayout == false)
        {
            return;
        }

        mNeedReLayout = false;
        ClearWidget();
        
        if (mRichNodeList.size == 0)
        {
            return;
        }

        GenerateLine();

        // Computes the top-left corner in local coordinates from the pivot. For width 200 and
        // height 100, Center gives (-100, 50), BottomRight gives (-200, 100) and TopLeft keeps (0,
        // 0).
        float posY = 0f;
        float posX = 0f;
        if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.Bottom)
        {
            posX = width * -0.5f;
        }
        else if (pivot == UIWidget.Pivot.BottomRight || pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.TopRight)
        {
            posX = width * -1f;
        }

        if (pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.Right)
        {
            posY = height * 0.5f;
        }
        else if (pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomLeft || pivot == UIWidget.Pivot.BottomRight)
        {
            posY = height;
        }

        float topY = posY;
        // Each line is placed at the current posY, which then drops by the line's height plus the
        // interval; a line of height 0 counts as 18. With heights 20 and 0 and interval 2, lines
        // sit at 0 and -22 and posY ends at -44.
        for (int i = 0; i < mLineList.Count; ++i)
        {
            mLineList[i].CreateNodeWidget(posX, posY);
            int curLineHeight = mLineList[i].Height;
            if (curLineHeight == 0)
            {
                curLineHeight = 18;
            }
            posY -= curLineHeight + mLineInterval;
        }
        if (layoutCallback != null)
        {
            // The reported width is the width of the widest line. The reported height is the
            // height the lines take as placed above, without the interval after the last line.
            if (mLineList.Count > 0)
            {
                float maxLineWidth = 0;
                // Continuing that example, topY 0 minus posY -44 minus interval 2 gives a reported
                // height of 42.
                float lineHeight = topY - posY - mLineInterval;
                for (int i = 0; i < mLineList.Count; ++i)
                {
                    maxLineWidth = Mathf.Max(maxLineWidth, mLineList[i].Width);
                }
                layoutCallback.Call(this, maxLineWidth, lineHeight, mLineList.Count);
            }
            else
            {
                layoutCallback.Call(this, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Only ASCII letters count, so digits and non-Latin characters are never kept together as a
    /// word.
    /// </summary>
    private bool isAlphet(char ch)
    {
        if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns how many characters from startIndex fit into leftWidth pixels, summing per-character
    /// widths from textSizeList, whose positions it also uses to index text. With widths of 10,
    /// "hello world" and leftWidth 80, the first eight characters fit, but 'o' and 'r' are both
    /// letters, so it backs up to the space and returns 6.
    /// </summary>
    private int GetValidTextCount( UIRichText txtNode, int startIndex, int leftWidth)
    {
        int validCount = 0;
        float validWidth = 0;
        int length = txtNode.textSizeList.Count;
        int realValidCount = 0;


        for (int i = startIndex; i < length; ++i)
        {
            validWidth += txtNode.textSizeList[i];

            if (validWidth > leftWidth)
            {
                break;
            }

            realValidCount = i;

            ++validCount;
        }

        int tmpValidCount = validCount;

        if (validCount > 0)
        {
            // The word is cut only when both the last fitting character and the next one are
            // letters; trailing letters are dropped until a non-letter is reached.
            if (isAlphet(txtNode.text[realValidCount]))
            {
                if (realValidCount + 1 < length)
                {
                    if (isAlphet(txtNode.text[realValidCount + 1]))
                    {
                        while (validCount > 0)
                        {
                            if (isAlphet(txtNode.text[realValidCount]))
                            {
                                realValidCount--;
                                validCount--;
                            }
                            else
                            {
                                break;
                            }

                        }
                    }                    
                }                
            }


            // A following space is taken as well even if it exceeds leftWidth. With leftWidth 50,
            // "hello" fits and the space after it is added, returning 6.
            if (realValidCount + 1 < length && txtNode.text[realValidCount + 1] == ' ' )
            {
                validCount++;
            }

            // If a single word is longer than an empty full-width line, backing up would leave
            // nothing, so the raw fitting count is restored and the word is split.
            if (validCount == 0 && leftWidth == width)
            {
                validCount = tmpValidCount;
            }
        }				

        return validCount;
    }

    /// <summary>
    /// Fills a pooled sprite from an image node, appends it to the last line and returns that line;
    /// deciding whether a new line is needed is left to GenerateLine.
    /// </summary>
    private UIRichLine CreateSpriteNode(  UIRichImage imgNode)
    {
        RichWidget richWidget = getEmptyWidget(RichWidget.WidgetType.sprite);
        UIExFrameASprite sprite = richWidget.sp;


        sprite.AtlasName = imgNode.atlasName;
        // TypeSetImage keeps only nodes with at least one sprite name; further names become extra
        // frames shown at the node's interval.
        sprite.SpriteName = imgNode.spriteList[0];
        if (imgNode.spriteList.Count > 1)
        {
            for (int i = 1; i < imgNode.spriteList.Count; i++)
            {
                sprite.AddSprite(imgNode.spriteList[i]);
            }
        }
        sprite.PerfectAfterLoad = false;
        
        sprite.width = imgNode.width;
        sprite.height = imgNode.height;
        sprite.mIntervalSec = imgNode.interval;
        sprite.type = imgNode.fillType;
        sprite.transform.parent = this.transform;
        sprite.ignoreBatch = imgNode.ignoreBatch;
		// A node depth of -1 gives offset 1, otherwise depth plus 1, keeping an image one step
		// below text of the same node depth, which uses plus 2.
		richWidget.depth = imgNode.depth == -1 ? 1 : imgNode.depth + 1;
        int spDepth = richWidget.depth + depth;
        if(sprite.depth != spDepth)
            sprite.depth = spDepth;

        UIRichNodeInfo info;
        info.align = imgNode.align;
        info.eventId = imgNode.eventID;
        info.param = imgNode.param;
        info.scroll = imgNode.canScroll;
        info.canScale = imgNode.scale;
        info.layoutByUser = imgNode.hasPosition;
        info.position = imgNode.position;
        info.depth = imgNode.depth;
        // Images carry no background, so the background fields are blanked.
        info.bgAtlas = "";
        info.bgSprite = "";
        info.bgWidth = -1;
        info.bgHeight = -1;

        UIRichLine line = GetLastRichLine();

        if(line == null)
        {
            line = NewLine();
        }

        line.AddNode(richWidget, info);

        return line;
    }

    /// <summary>
    /// Wraps txt in NGUI inline tags, closing them in reverse order; a bold, underlined "hi"
    /// becomes "[u][b]hi[/b][/u]". The shared builder is reset here, so callers must already have
    /// turned any builder contents into a string.
    /// </summary>
    private UIRichLine CreateLabelNode(  UIRichText txtNode, string txt)
    {
        tmpStringBuilder.Length = 0;
        tmpStringBuilder.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                (txtNode.stroke ? "[s]" : ""),
                (txtNode.underLine ? "[u]" : ""),

                (txtNode.fontStyle == FontStyle.Bold || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[b]" : ""),
                (txtNode.fontStyle == FontStyle.Italic || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[i]" : ""),
                txt,
                (txtNode.fontStyle == FontStyle.Italic || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[/i]" : ""),
                (txtNode.fontStyle == FontStyle.Bold || txtNode.fontStyle == FontStyle.BoldAndItalic ? "[/b]" : ""),
                (txtNode.underLine ? "[/u]" : ""),
                (txtNode.stroke ? "[/s]" : "")
                );
        
        RichWidget richWidget = getEmptyWidget(RichWidget.WidgetType.label);
        UILabel label = richWidget.lb;
        // Bitmap and dynamic fonts come from separate node fields, and shader bold applies only
        // with a bitmap font.
        label.FontName = txtNode.useBitmap ? txtNode.bitmapFontName : txtNode.dynamicFontName;
        label.fontSize = txtNode.fontSize;
        label.SilenceSetText(tmpStringBuilder.ToString());
        label.color = txtNode.color;
        label.effectColor = txtNode.effectColor;
        label.useShaderBold = txtNode.useBitmap && txtNode.useShaderBold;
        label.effectStyle = txtNode.effectStyle;
        label.mEffectDistance.x = txtNode.effectSize;
        label.mEffectDistance.y = txtNode.effectSize;
        label.fontSize = txtNode.fontSize;
        // Offset 2, or node depth plus 2, so the label draws above a sprite of the same node
        // depth.
        richWidget.depth = txtNode.depth == -1 ? 2 : txtNode.depth + 2;
        int lbDepth = richWidget.depth + depth;
        if(label.depth != lbDepth)
            label.depth = lbDepth;
        label.transform.parent = this.transform;
        label.MakePixelPerfect();
        if (label.width == 0)
        {
            label.MakePixelPerfect();
        }

        UIRichNodeInfo info;
        info.align = txtNode.align;
        info.eventId = txtNode.eventID;
        info.param = txtNode.param;
        info.scroll = txtNode.canScroll;
        info.canScale = txtNode.scale;
        info.position = txtNode.position;
        info.layoutByUser = txtNode.hasPosition;
        info.depth = txtNode.depth;
        info.bgAtlas = txtNode.bgAtlas;
        info.bgSprite = txtNode.bgSprite;
        info.bgWidth = txtNode.bgWidth;
        info.bgHeight = txtNode.bgHeight;

        UIRichLine line = GetLastRichLine();

        if (line == null)
        {
            line = NewLine();
        }

        line.AddNode(richWidget, info);

        return line;
        
    }
    
    /// <summary>
    /// Walks the nodes in order, always adding to the last line. Wrapping is skipped once any node
    /// has a user position.
    /// </summary>
    private void GenerateLine()
    {
        for (int i = 0; i < mRichNodeList.size; i++)
        {
            UIRichLine line = GetLastRichLine();
            if (line == null)
            {
                line = NewLine();
            }

            UIRichNode node = mRichNodeList[i];
            if (node.richType == UIRichNode.UIRichType.RichTypeText)
            {
                UIRichText txtNode = node as UIRichText;
                // A text node that does not fit the remaining width is cut into pieces, each piece
                // becoming its own label.
                if (line.Width + node.width > width && mRelayoutByUser == false)
                {
                    int leftWidth = 0;
                    int startIndex = 0;
                    int validCount = 0;
                    while (true)
                    {
                        // Recomputed on every pass because the current line changes as pieces are
                        // added or new lines are started.
                        leftWidth = width - line.Width;

                        validCount = this.GetValidTextCount(txtNode, startIndex, leftWidth);

                        if (validCount == 0)
                        {
                            // Nothing fitting on an empty line cannot improve on another line, so
                            // layout stops and the remaining nodes are not placed.
                            if (line.Width == 0)
                            {
                                UIHelper.Log("[key path] parse rich text error text: {0}", this.text);
                                return;
                            }
                            line = NewLine();

                            // A character wider than the whole label could never fit, so layout
                            // stops here instead of opening empty lines endlessly.
                            if (txtNode.textSizeList[startIndex] > this.width)
                            {
                                return;
                            }
                            continue;
                        }

                        tmpStringBuilder.Length = 0;
                        // The piece becomes a string before CreateLabelNode resets the same shared
                        // builder.
                        line = CreateLabelNode(txtNode, tmpStringBuilder.Append(txtNode.text, startIndex, validCount).ToString());

                        startIndex += validCount;

                        if (startIndex >= txtNode.text.Length)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    line = CreateLabelNode(txtNode, txtNode.text);
                }
            }
            else if (node.richType == UIRichNode.UIRichType.RichTypeImage)
            {
                UIRichImage imgNode = node as UIRichImage;
                // An image that does not fit starts a new line; one wider than the whole label is
                // then skipped, leaving that new line empty.
                if (line.Width + node.width > width && mRelayoutByUser == false)
                {
                    line = NewLine();
                    if (width < imgNode.width)
                    {
                        continue;
                    }
                }

                line = CreateSpriteNode(imgNode);
            }
            else if (node.richType == UIRichNode.UIRichType.RichTypeNewLine)
            {
                line = NewLine();
            }
        }
    }
    
    /// <summary>
    /// A change moves each used child to the new depth plus its stored offset; unused children get
    /// their depth when they are reused. Outside play mode the panel is re-sorted and rebuilt.
    /// </summary>
    public override int depth
    {
        get
        {
            return mDepth;
        }
        set
        {
            if (mDepth != value)
            {
                for (int i = 0, imax = mWidgetList.Count; i < imax; i++)
                {
                    RichWidget wt = mWidgetList[i];
                    if (wt.used)
                    {
                        wt.widget.depth = value + wt.depth;
                    }
                }
                if (!Application.isPlaying)
                {
					panel.SortWidgets();
					panel.RebuildAllDrawCalls();
                }
                base.depth = value;
            }
        }
    }
    /// <summary>
    /// Shared by every rich label, so each user resets Length before appending.
    /// </summary>
    private static  StringBuilder tmpStringBuilder = new StringBuilder();

    /// <summary>
    /// Released widgets are parked at this far-off local position instead of being destroyed.
    /// </summary>
    private static Vector3 garbagePosition = new Vector3(-10000, -1000, 0);
    /// <summary>
    /// Drops all lines and releases every pooled widget: it is unmarked, moved away, emptied of
    /// text or sprite, and has its optional listener, drag and scale components disabled.
    /// </summary>
    private void ClearWidget()
    {
        mLineList.Clear();

        for (int i = 0, imax = mWidgetList.Count; i < imax; i++)
        {
            RichWidget wt = mWidgetList[i];
            wt.used = false;
            wt.widget.transform.localPosition = garbagePosition;
			if(wt.widgetType == RichWidget.WidgetType.label)
                wt.lb.text = string.Empty;
			else
				wt.sp.SpriteName = string.Empty;
            if (wt.listener != null)
                wt.listener.enabled = false;
            if (wt.dragScrollView != null)
                wt.dragScrollView.enabled = false;
            if (wt.scale != null)
                wt.scale.enabled = false;
        }
    }

    /// <summary>
    /// Called after each layout with this label, the widest line's width, the total height and the
    /// line count.
    /// </summary>
    public LuaFunction layoutCallback;
    /// <summary>
    /// Created on first AddCallback.
    /// </summary>
    Dictionary<int, LuaFunction> mCallbackList;
    public void RemoveCallback(int id)
    {
        if (mCallbackList != null && mCallbackList.ContainsKey(id))
            mCallbackList.Remove(id);
    }
    /// <summary>
    /// Registering an id that already exists replaces its function.
    /// </summary>
    public void AddCallback(int id, LuaFunction func)
    {
        if (mCallbackList == null)
            mCallbackList = new Dictionary<int, LuaFunction>();

        if (!mCallbackList.ContainsKey(id))
            mCallbackList.Add(id, func);
        else mCallbackList[id] = func;
    }
    [DoNotToLua]
    public void NodeClickCallback(int id, GameObject o, string param)
    {
        if (mCallbackList != null && mCallbackList.ContainsKey(id) && mCallbackList[id] != null)
            mCallbackList[id].Call(o, param);
    }

    /// <summary>
    /// Builds a child GameObject with identity local transform and the parent's layer; when parent
    /// is null it stays unparented. Setting text only marks it dirty, so parsing happens on the
    /// first OnUpdate.
    /// </summary>
    public static UIRichlabel Create(GameObject parent, string text, int width, int height)
    {
        GameObject go = new GameObject();
        go.name = "Richlabel";
        if (parent != null)
        {
            Transform trans = go.transform;
            trans.parent = parent.transform;

            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;

            go.layer = parent.layer;
        }

        UIRichlabel ret = go.AddComponent<UIRichlabel>();
        ret.depth = NGUITools.CalculateNextDepth(parent);
        ret.width = width;
        ret.height = height;
        ret.text = text;

        return ret;
    }

    /// <summary>
    /// Runs only when dirty; clears the nodes and the user-position flag before parsing so none of
    /// the previous text's state carries over.
    /// </summary>
    private void Init()
    {
        if (mDirty == false)
        {
            return;
        }
		 
		currentRichLabel = this;
        mRichNodeList.Clear();
        mRelayoutByUser = false;

        mDirty = false;
        if (!string.IsNullOrEmpty(mText))
        {        
            BetterList<MiniHtmlParser.Data> dataList = mRichParser.Parse(text);

            for (int i = 0, imax = dataList.size; i < imax; ++i)
            {
                // Entries without data are taken as images, all others as text.
                MiniHtmlParser.Data data = dataList[i];
                if (string.IsNullOrEmpty(data.data))
                {
                    TypeSetImage(data);
                }
                else
                {
                    TypeSetText(data.data, data);
                }
            }
        }

		// The relayout is requested only from this callback, so layout waits until it runs; it is
		// requested even when the text is empty.
		ResCommon.instance.getAtlases (mAtlasList, delegate() {			
				currentRichLabel = this;
				for (int i = 0, imax = mRichNodeList.size; i < imax; ++i) {
					if (mRichNodeList [i].richType == UIRichNode.UIRichType.RichTypeImage) {
						UIRichImage img = mRichNodeList [i] as UIRichImage;
						if (img.width == 0 || img.height == 0) {
							UIAtlas atlas = ResCommon.instance.getAtlas (null, img.atlasName, null);
			                if (atlas != null)
			                {
				                UISpriteData sprite = atlas.GetSprite (img.spriteList [0]);
				                if (sprite != null) {
					                // Images with a zero width or height take both sizes from
					                // their first sprite: pixelSize times size plus padding,
					                // rounded, then raised to an even number. A 31 by 20 sprite at
					                // pixelSize 1 gives 32 by 20.
					                int atlasWidth = Mathf.RoundToInt (atlas.pixelSize * (sprite.width + sprite.paddingLeft + sprite.paddingRight));
					                int atlasHeight = Mathf.RoundToInt (atlas.pixelSize * (sprite.height + sprite.paddingTop + sprite.paddingBottom));
					                // make sure we round to an even number.
					                if ((atlasWidth & 1) == 1) { atlasWidth++; }
					                if ((atlasHeight & 1) == 1) { atlasHeight++; }
					                img.width = atlasWidth;
					                img.height = atlasHeight;
				                }
			                }
						}
					}
				}
				mNeedReLayout = true;
			});
    }

    public string text
    {
        get
        {
            return mText;
        }
        set
        {
            // Null and unchanged values are ignored; otherwise each "<br>" becomes a newline
            // before storing.
            if (value == null || mText == value)
                return;

            if (value.Contains("<br>"))
            {
                tmpStringBuilder.Length = 0;
                tmpStringBuilder.Append(value);
                mText = tmpStringBuilder.Replace("<br>", "\n").ToString();
            }
            else
            {
                mText = value;
            }
            mDirty = true;
            forceRefresh();
        }
    }

    /// <summary>
    /// Once any node has a position, this stays true until Init parses a new text.
    /// </summary>
    private bool mRelayoutByUser = false;

    /// <summary>
    /// Builds an image node from the tag attributes and keeps it only if it names a sprite,
    /// recording its atlas once and flagging user layout when it has a position.
    /// </summary>
    private void TypeSetImage( MiniHtmlParser.Data d)
    {
        UIRichImage imgNode = new UIRichImage();
        imgNode.InitAttr(d.atom_list);
        if (imgNode.spriteList.Count > 0)
        {
            mRichNodeList.Add(imgNode);
            if (!mAtlasList.Contains(imgNode.atlasName))
            {
                mAtlasList.Add(imgNode.atlasName);
            }
            if (imgNode.hasPosition)
            {
                mRelayoutByUser = true;
            }
        }
        else
        {
            imgNode = null;
        }        
    }

    /// <summary>
    /// A background atlas is recorded only when both its atlas and sprite names are given.
    /// </summary>
    private void CheckTxtNodeAtlas(UIRichText txtNode)
    {
        if (string.IsNullOrEmpty(txtNode.bgAtlas) == false && string.IsNullOrEmpty(txtNode.bgSprite) == false)
        {
            if (mAtlasList.Contains(txtNode.bgAtlas) == false)
            {
                mAtlasList.Add(txtNode.bgAtlas);
            }
        }
    }

    [DoNotToLua]
    public void AddNewTextNode(UIRichText textNode)
    {
        mRichNodeList.Add(textNode);
    }

    /// <summary>
    /// Turns literal backslash-n sequences into newlines and splits on them; each non-empty piece
    /// gets a UIRichText with the same attributes, and a UIRichNewLine node goes between pieces.
    /// "a\n\nb" yields two newline nodes between "a" and "b".
    /// </summary>
    private void TypeSetText(string text, MiniHtmlParser.Data d)
    {
        if (text.Contains("\\n") || text.Contains("\n"))
        {
            string tmp = text.Replace("\\n", "\n");
            string[] arrayText = tmp.Split('\n');
            for (int i = 0; i < arrayText.Length; ++i)
            {
                if (string.IsNullOrEmpty(arrayText[i]) == false)
                {
                    UIRichText txtNode = new UIRichText();
                    txtNode.text = arrayText[i];
                    txtNode.richLabel = this;
                    txtNode.InitAttr(d.atom_list);
                    CheckTxtNodeAtlas(txtNode);

                    if (txtNode.hasPosition)
                    {
                        mRelayoutByUser = true;
                    }
                }
                if (i < arrayText.Length - 1)
                {
                    UIRichNewLine newLine = new UIRichNewLine();
                    newLine.InitAttr(d.atom_list);
                    mRichNodeList.Add(newLine);
                }
            }
        }
        else
        {
            UIRichText txtNode = new UIRichText();
            txtNode.text = text;
            txtNode.richLabel = this;
            txtNode.InitAttr(d.atom_list);
            CheckTxtNodeAtlas(txtNode);
            if (txtNode.hasPosition)
            {
                mRelayoutByUser = true;
            }
        }
    }

    /// <summary>
    /// One parser instance serves every rich label.
    /// </summary>
    private static MiniHtmlParser mRichParser = new MiniHtmlParser();

    /// <summary>
    /// Parsing runs before layout within the same update, so a pending relayout uses the freshly
    /// parsed nodes.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (mDirty == true)
        {          
            Init();
        }

        if (mNeedReLayout == true)
        {
            ReLayout();
        }
    }
}
