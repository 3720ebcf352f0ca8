// Stand-in for NGUI's widget core as this project's customised NGUI offers it (BetterList, UIWidget,
// UIPanel, UIDrawCall, NGUITools). Written from this project's calls; nothing is drawn: a panel orders its
// widgets by depth and hands each a draw call whose render queue and vertices can be read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BetterList<T>
{
    List<T> mList = new List<T>();

    public int size { get { return mList.Count; } }
    public T this[int i] { get { return mList[i]; } set { mList[i] = value; } }
    public void Add(T item) { mList.Add(item); }
    public bool Remove(T item) { return mList.Remove(item); }
    public bool Contains(T item) { return mList.Contains(item); }
    public void Clear() { mList.Clear(); }
}

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum WidgetType { Widget, Particle }
    public class AnchorPoint
    {
        public float relative;
        public int absolute;
    }

    protected int mDepth;
    int mWidth = 100;
    int mHeight = 100;
    Color mColor = Color.white;
    UIPanel mPanel;
    internal bool mChanged = true;

    public Pivot pivot = Pivot.Center;
    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();
    /// <summary>Called when the panel gives this widget a new draw call.</summary>
    public Action<UIDrawCall> onDrawCallChanged;
    public UIDrawCall drawCall;

    public virtual int depth { get { return mDepth; } set { mDepth = value; MarkAsChanged(); } }
    public int width { get { return mWidth; } set { mWidth = value; MarkAsChanged(); } }
    public int height { get { return mHeight; } set { mHeight = value; MarkAsChanged(); } }
    public Color color { get { return mColor; } set { mColor = value; MarkAsChanged(); } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; MarkAsChanged(); } }
    public virtual Material material { get { return null; } }
    public virtual WidgetType widgetType { get { return WidgetType.Widget; } }

    /// <summary>The nearest panel on this object or above it, looked up again after being set to null.</summary>
    public UIPanel panel
    {
        get
        {
            for (Transform t = transform; mPanel == null && t != null; t = t.parent) mPanel = t.GetComponent<UIPanel>();
            return mPanel;
        }
        set { mPanel = value; }
    }

    public void MarkAsChanged() { mChanged = true; }

    /// <summary>The widget gets a new draw call at the panel's next rebuild.</summary>
    public void SetDirty()
    {
        mChanged = true;
        drawCall = null;
    }

    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
    }

    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

    protected virtual void Awake() { }
    protected virtual void OnEnable() { MarkAsChanged(); }
    void Start() { OnStart(); }
    void Update() { OnUpdate(); }
    void OnDestroy() { OnRelease(); }
    protected virtual void OnStart() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnRelease() { }
}

public class UIDrawCall
{
    int mRenderQueue;
    bool mRendererEnabled = true;

    public BetterList<Vector3> verts = new BetterList<Vector3>();
    public BetterList<Vector2> uvs = new BetterList<Vector2>();
    public BetterList<Color32> cols = new BetterList<Color32>();
    public Action<int> onRenderQueueChanged;

    public int renderQueue
    {
        get { return mRenderQueue; }
        set
        {
            mRenderQueue = value;
            if (onRenderQueueChanged != null) onRenderQueueChanged(value);
        }
    }

    public bool RendererEnable() { return mRendererEnabled; }
    public void DisableMeshRenderer() { mRendererEnabled = false; }
}

public class UIPanel : MonoBehaviour
{
    List<UIWidget> mWidgets = new List<UIWidget>();
    bool mSortPending;

    public static int currentFrame { get { return Time.frameCount; } }

    public void SortWidgets() { mSortPending = true; }
    public void RebuildAllDrawCalls() { Rebuild(Collect()); }

    /// <summary>The enabled widgets whose nearest panel is this one, in depth order.</summary>
    List<UIWidget> Collect()
    {
        return GetComponentsInChildren<UIWidget>().Where(w => w.enabled && w.panel == this).OrderBy(w => w.depth).ToList();
    }

    void LateUpdate()
    {
        List<UIWidget> list = Collect();
        if (mSortPending || !list.SequenceEqual(mWidgets) || list.Any(w => w.mChanged)) Rebuild(list);
    }

    /// <summary>Render queues count up from 3000 in depth order; each widget fills its own draw call.</summary>
    void Rebuild(List<UIWidget> list)
    {
        mSortPending = false;
        foreach (UIWidget w in mWidgets) if (!list.Contains(w)) w.drawCall = null;
        mWidgets = list;
        for (int i = 0; i < list.Count; ++i)
        {
            UIWidget w = list[i];
            w.mChanged = false;
            if (w.drawCall == null)
            {
                w.drawCall = new UIDrawCall();
                if (w.onDrawCallChanged != null) w.onDrawCallChanged(w.drawCall);
            }
            UIDrawCall dc = w.drawCall;
            dc.renderQueue = 3000 + i;
            dc.verts.Clear();
            dc.uvs.Clear();
            dc.cols.Clear();
            w.OnFill(dc.verts, dc.uvs, dc.cols);
        }
    }
}

public static class NGUITools
{
    /// <summary>The highest widget depth under go, plus one.</summary>
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Math.Max(depth, w.depth);
        return depth + 1;
    }

    /// <summary>A BoxCollider on go, sized to its widget.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null) box = go.AddComponent<BoxCollider>();
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) box.size = new Vector3(w.width, w.height, 0f);
        return box;
    }
}
