/*
 * Lets particle or other renderer-based effects placed under an NGUI widget take their draw order
 * from the widget's panel. Init gathers every Renderer on the object and its children, then hooks
 * the widget's draw-call change. When that fires, the draw call's own mesh renderer is turned off,
 * and each render queue the draw call later reports is written into the gathered renderers'
 * materials. OnFill supplies an invisible quad so the widget has geometry in its draw call. Begin
 * attaches or reuses the component and sets whether shared or per-renderer materials are changed,
 * and End removes it.
 */
using UnityEngine;
using System.Collections.Generic;

//特效管理类，目前对粒子和动画系统是通用的，尽量用于特效管理控制
[ExecuteInEditMode]
public class UIDepthHelper : UIWidget
{
    #region Variables

    /// <summary>
    /// When true, sharedMaterial is changed, which affects every renderer using that material; when
    /// false, Unity's material property gives each renderer its own instance to change.
    /// </summary>
    private bool isShareMaterial = false;
    List<Renderer> renderList = new List<Renderer>();

    bool mBDirty = true;
    public bool isRefreshDrawCall = true;

    /// <summary>
    /// Last queue written to the renderers; starting at -1 means the first queue the draw call
    /// reports is applied.
    /// </summary>
    int renderQueue = -1;
    #endregion
    [DoNotToLua]
    public override WidgetType widgetType { get { return WidgetType.Particle; } }
    #region Properties

    public override Material material
    {
        get
        {
            if (renderList.Count > 0)
            {
                if (isShareMaterial) return renderList[0].sharedMaterial;
                else return renderList[0].material;
            }
            else
            {
                return null;
            }
        }
    }

    #endregion

    #region OnFill

    void OnEnable()
    {
        base.OnEnable();
        mBDirty = true;
        Init();
    }

    void Init()
    {
        mBDirty = false;
        Transform traParent = transform;
        Renderer[] ry = traParent.GetComponentsInChildren<Renderer>();
        for (int i = 0, imax = ry.Length; i < imax; ++i)
        {
            renderList.Add(ry[i]);
        }
        onDrawCallChanged = (UIDrawCall dc) =>
        {
            if(null  == dc) return;
            if (dc.RendererEnable())
            {
                // The draw call's quad is hidden so only the gathered renderers draw at this
                // widget's slot.
                dc.DisableMeshRenderer();
            }
            dc.onRenderQueueChanged = (int rq) =>
                {
                    if (rq != renderQueue)
                    {
                        renderQueue = rq;
                        for (int i = 0; i < renderList.Count; ++i)
                        {
                            if (renderList[i] == null) continue;
                            if (isShareMaterial) renderList[i].sharedMaterial.renderQueue = rq;
                            else renderList[i].material.renderQueue = rq;
                        }
                    }
                };
        };
        SetDirty();
    }
    protected override void OnUpdate()
    {
        if (mBDirty == true)
        {
            Init();
        }
    }
    public void SetEnable(bool isEnable)
    {
        Transform traParent = transform;
        int iCount = traParent.childCount;
        for (int i = 0; i < iCount; ++i)
        {
            traParent.GetChild(i).gameObject.SetActive(isEnable);
        }
    }
    public void SetRefreshDrawCall(bool isRefresh)
    {
        isRefreshDrawCall = isRefresh;
    }
    public static UIDepthHelper Begin(GameObject obj, bool isShareMaterial = false)
    {
        // isShareMaterial is read only by the material getter and the render-queue callback, so
        // setting it after AddComponent still applies.
        UIDepthHelper di = obj.GetComponent<UIDepthHelper>();
        if (di == null) di = obj.AddComponent<UIDepthHelper>();

        if (di != null)
        {
            di.isShareMaterial = isShareMaterial;
        }
        return di;
    }

    public static void End(GameObject obj)
    {
        UIDepthHelper di = obj.GetComponent<UIDepthHelper>();
        if (di != null)
        {
            Destroy(di);
        }
    }
    [DoNotToLua]
    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        // White with zero alpha: the four corners of a unit square are added with no visible
        // colour.
        Color32 c = new Color32(255, 255, 255, 0);
        verts.Add(new Vector3(0f, 0f));
        verts.Add(new Vector3(0f, 1f));
        verts.Add(new Vector3(1f, 1f));
        verts.Add(new Vector3(1f, 0f));
        uvs.Add(new Vector2(0f, 0f));
        uvs.Add(new Vector2(0f, 1f));
        uvs.Add(new Vector2(1f, 1f));
        uvs.Add(new Vector2(1f, 0f));
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
    }
    #endregion
}
