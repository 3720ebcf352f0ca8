/*
 * Keeps a line's widgets and their node info in two parallel lists, then lays them out in one
 * pass. AddNode must be called for every widget before CreateNodeWidget, because the line's width,
 * height and alignment come from what was added. CreateNodeWidget also sets up backgrounds,
 * clicks, press scaling and drag-scroll on each widget's object, and it needs richLabel to be set
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One line of a rich label: its widgets from left to right, placed from the label's top-left corner
/// with the line's alignment, each standing on the line's bottom.
/// </summary>
public class UIRichLine
{
    public UIRichlabel richLabel;
    public UIHAlign algin = UIHAlign.left;

    /// <summary>
    /// Parallel lists: index i of mInfos describes the widget at index i of mWidgets.
    /// </summary>
    List<UIRichlabel.RichWidget> mWidgets = new List<UIRichlabel.RichWidget>();
    List<UIRichNodeInfo> mInfos = new List<UIRichNodeInfo>();

    /// <summary>
    /// Sum of the widget widths, so widths 40, 18 and 30 give 88.
    /// </summary>
    public int Width
    {
        get
        {
            int w = 0;
            foreach (UIRichlabel.RichWidget wt in mWidgets) w += wt.widget.width;
            return w;
        }
    }

    /// <summary>
    /// The tallest widget's height, so shorter widgets share the line's bottom edge.
    /// </summary>
    public int Height
    {
        get
        {
            int h = 0;
            foreach (UIRichlabel.RichWidget wt in mWidgets) h = System.Math.Max(h, wt.widget.height);
            return h;
        }
    }

    /// <summary>
    /// A node with an alignment of its own aligns its line.
    /// </summary>
    public void AddNode(UIRichlabel.RichWidget wt, UIRichNodeInfo info)
    {
        mWidgets.Add(wt);
        mInfos.Add(info);
        // The last node added with an alignment sets it for the whole line.
        if (info.align.HasValue) algin = info.align.Value;
    }

    /// <summary>
    /// Places the widgets, or puts a node at its own position, and gives each node its background,
    /// click, drag-scroll and press scale.
    /// </summary>
    public void CreateNodeWidget(float posX, float posY)
    {
        int lineWidth = Width;
        int lineHeight = Height;
        float x = posX;
        // Centring adds half the label's spare width: a label 300 wide with a line of 120 gives
        // posX + 90, and right alignment gives posX + 180.
        if (algin == UIHAlign.center) x += (richLabel.width - lineWidth) / 2;
        else if (algin == UIHAlign.right) x += richLabel.width - lineWidth;

        for (int i = 0; i < mWidgets.Count; ++i)
        {
            UIRichlabel.RichWidget wt = mWidgets[i];
            UIRichNodeInfo info = mInfos[i];
            UIWidget w = wt.widget;
            GameObject go = w.gameObject;
            // With a BottomLeft pivot, posY - lineHeight puts every widget's bottom on the line's
            // bottom, with posY as the line's top. A user-placed node ignores x and posY, yet x
            // still advances by its width.
            Vector3 pos = info.layoutByUser ? new Vector3(info.position.x, info.position.y) : new Vector3(x, posY - lineHeight);
            w.pivot = UIWidget.Pivot.BottomLeft;
            w.transform.localPosition = pos;
            x += w.width;

            if (!string.IsNullOrEmpty(info.bgAtlas) && !string.IsNullOrEmpty(info.bgSprite))
            {
                UIRichlabel.RichWidget bg = richLabel.getEmptyWidget(UIRichlabel.RichWidget.WidgetType.bgSprite);
                bg.sp.AtlasName = info.bgAtlas;
                bg.sp.SpriteName = info.bgSprite;
                bg.sp.PerfectAfterLoad = false;
                // A bg size of 0 or less, such as UIRichText's default of -1, takes the widget's
                // size.
                bg.sp.width = info.bgWidth > 0 ? info.bgWidth : w.width;
                bg.sp.height = info.bgHeight > 0 ? info.bgHeight : w.height;
                bg.sp.pivot = UIWidget.Pivot.BottomLeft;
                bg.sp.transform.localPosition = pos;
                // One below the node's depth, so the background draws under its widget.
                bg.depth = wt.depth - 1;
                bg.sp.depth = richLabel.depth + bg.depth;
            }

            // Only clickable or scaling nodes get a collider and listener.
            if (info.eventId >= 0 || info.canScale)
            {
                wt.collider = NGUITools.AddWidgetCollider(go);
                wt.listener = UIEventListener.Get(go);
                wt.listener.enabled = true;
            }
            if (wt.listener != null)
            {
                int id = info.eventId;
                string param = info.param;
                // Handlers are cleared first so that a listener already on the object keeps none
                // of its earlier ones.
                wt.listener.onClick = null;
                wt.listener.onPress = null;
                if (id >= 0)
                {
                    wt.listener.onClick = (GameObject o) => { richLabel.NodeClickCallback(id, o, param); };
                }
                if (info.canScale)
                {
                    if (wt.scale == null)
                    {
                        wt.scale = go.AddComponent<TweenScale>();
                        wt.scale.to = new Vector3(0.9f, 0.9f, 1f);
                        wt.scale.duration = 0.1f;
                    }
                    // Kept disabled until a press plays it: forward shrinks the widget to 0.9 in
                    // 0.1 s, and release plays it back to from.
                    wt.scale.enabled = false;
                    TweenScale scale = wt.scale;
                    wt.listener.onPress = (GameObject o, bool pressed) =>
                    {
                        if (pressed) scale.PlayForward();
                        else scale.PlayReverse();
                    };
                }
            }
            if (info.scroll)
            {
                // Added at most once per widget, then re-enabled.
                if (wt.dragScrollView == null) wt.dragScrollView = go.AddComponent<UIDragScrollView>();
                wt.dragScrollView.enabled = true;
            }
        }
    }
}
