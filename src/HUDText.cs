/*
 * Plays a curve-driven animation on a UI object. Each update evaluates optional curves for
 * position offset, rotation offset, uniform scale and widget alpha at the seconds elapsed since
 * start, and applies them relative to the state that CacheAttr captured. Enabled instances
 * register in a static list and advance only when UpdateHudText is called, at most once per UI
 * panel frame each. After duration has passed, the instance stops and calls its Lua callback once.
 */
using UnityEngine;
using LuaInterface;

public class HUDText : MonoBehaviour
{
    [DoNotToLua]
    public int type = 1;
    public string animationName = string.Empty;
    [DoNotToLua]
    public LuaFunction luaCallBack;
    [DoNotToLua]
    public float duration = 3f;
    [DoNotToLua]
    public AnimationCurve xoffsetCurveList;
    [DoNotToLua]
    public AnimationCurve yoffsetCurveList;
    [DoNotToLua]
    public AnimationCurve zoffsetCurveList;
    [DoNotToLua]
    public AnimationCurve alphaCurveList;
    [DoNotToLua]
    public AnimationCurve scaleCurveList;
    [DoNotToLua]
    public AnimationCurve xrotCurveList;
    [DoNotToLua]
    public AnimationCurve yrotCurveList;
    [DoNotToLua]
    public AnimationCurve zrotCurveList;
    public float animationStartTime = 0f;
    float a = 1f;
    float s = 1f;
    Vector3 offset = Vector3.zero;
    Vector3 rot = Vector3.zero;

    float startTime;
    Vector3 oriPos;
    Vector3 oriScale;
    Vector3 oriRot;
    float oriAlpha;
    UIWidget widget;
    bool callBack = false;
    int frame = -1;
    Transform cacheTrans;

    bool stoped = false;
    float lastCurveTime = 0f;
    bool pause = false;
    bool cached = false;
    static BetterList<HUDText> sHUDTextList = new BetterList<HUDText>();
    static bool hasRemoved = false;

    /// <summary>
    /// Uses real time since startup, so the animation keeps running when Time.timeScale is 0.
    /// </summary>
    float GetTime()
    {
        return Time.realtimeSinceStartup;
    }
    public void Restart()
    {
        ResetToBegin();
        callBack = false;
    }

    void Start()
    {
        CacheAttr();
    }

    /// <summary>
    /// Captures the current local position, scale, rotation and widget alpha as the base the curves
    /// offset from, and restarts the clock. Start calls it once; begin forces it, so the base
    /// becomes the transform as it stands at that moment.
    /// </summary>
    [DoNotToLua]
    public void CacheAttr(bool force=false)
    {
        if (cached && !force)
        {
            return;
        }
        cached = true;
        startTime = GetTime();
        oriPos = transform.localPosition;
        oriScale = transform.localScale;
        oriRot = transform.localRotation.eulerAngles;

        widget = GetComponent<UIWidget>();
        cacheTrans = transform;

        if (widget != null)
            oriAlpha = widget.alpha;
    }

    /// <summary>
    /// Puts position, scale and alpha back to the captured values and restarts the clock; the
    /// closing OnUpdate does nothing if this instance already updated in the current panel frame.
    /// </summary>
    void ResetToBegin()
    {
        startTime = GetTime();
        stoped = false;
        callBack = false;
        transform.localPosition = oriPos;
        transform.localScale = oriScale;
        if (widget != null)
            widget.alpha = oriAlpha;

        OnUpdate();
    }

    /// <summary>
    /// When an instance is disabled during the loop, OnDisable removes it and shifts later entries,
    /// so the scan restarts at index 0. Instances already updated this frame then return at once
    /// from the frame check.
    /// </summary>
    public static void UpdateHudText()
    {
        hasRemoved = false;
        for (int i = 0; i < sHUDTextList.size; ++i)
        {
            HUDText hudtxt = sHUDTextList[i];
            hudtxt.OnUpdate();

            if (hasRemoved)
            {
                hasRemoved = false;
                i = -1;
            }
        }
    }

    void OnEnable()
    {
        // The Contains check keeps a re-enabled instance from being listed twice.
        if (!sHUDTextList.Contains(this))
        {
            sHUDTextList.Add(this);
        }
    }
    void OnDisable()
    {
        if(sHUDTextList.Contains(this))
        {
            sHUDTextList.Remove(this);
        }
        // Set even when the instance was not listed, which only makes UpdateHudText restart its
        // scan.
        hasRemoved = true;
    }

    void OnUpdate()
    {
        if (stoped)
        {
            return;
        }

        // Allows one update per UI panel frame, so a call from begin and one from UpdateHudText in
        // the same frame advance the animation once.
        if (frame == UIPanel.currentFrame)
            return;
        else
        {
            frame = UIPanel.currentFrame;
        }

        var time = GetTime();

        // Both the clock and the last evaluated time must be past duration, so one curve
        // evaluation beyond the end happens first. With duration 3, a frame at 3.05 s evaluates
        // the curves at 3.05, and the next frame stops.
        if (time - startTime > duration && lastCurveTime - startTime > duration)
        {
            // Stopped before the callback, so a callback that restarts this instance keeps it playing.
            stoped = true;
            if (!callBack && luaCallBack != null)
            {
                callBack = true;
                luaCallBack.Call();
            }
            return;
        }

        lastCurveTime = time;
        DoCurve();
       
    }

    /// <summary>
    /// Last evaluated values stay in fields, so an axis with no curve contributes 0, or whatever
    /// value it held before its curve was set to null.
    /// </summary>
    float tm = 0f;
    float xo = 0f;
    float yo = 0f;
    float zo = 0f;
    float xr = 0f;
    float yr = 0f;
    float zr = 0f;
    void DoCurve()
    {
        tm = lastCurveTime - startTime;

        if (xoffsetCurveList != null)
         {
             xo = xoffsetCurveList.Evaluate(tm);
         }
         if (yoffsetCurveList != null)
         {
             yo = yoffsetCurveList.Evaluate(tm);
         }
         if (zoffsetCurveList != null)
         {
             zo = zoffsetCurveList.Evaluate(tm);
         }
        // Position is rebuilt from the captured base each time; base (0, 50, 0) with a y curve
        // giving 20 puts the object at (0, 70, 0).
        if (xoffsetCurveList != null || yoffsetCurveList != null || zoffsetCurveList != null)
        {
            offset.Set(xo, yo, zo);
            cacheTrans.localPosition = oriPos + offset;
        }
         
        if (xrotCurveList != null)
        {
            xr = xrotCurveList.Evaluate(tm);
        }
        if (yrotCurveList != null)
        {
            yr = yrotCurveList.Evaluate(tm); 
        }
        if (zrotCurveList != null)
        {
            zr = zrotCurveList.Evaluate(tm);
        }
        if (xrotCurveList != null || yrotCurveList != null || zrotCurveList != null)
        {
            rot.x = oriRot.x + xr;
            rot.y = oriRot.y + yr;
            rot.z = oriRot.z + zr;
            cacheTrans.localRotation = Quaternion.Euler(rot);
        }
        // Alpha is clamped at 0 from below only.
        if (widget != null && alphaCurveList != null)
        {
            a = alphaCurveList.Evaluate(tm);
            widget.alpha = Mathf.Max(0f, a);
        }

        // Scale is set uniformly from the curve and replaces the captured scale rather than
        // multiplying it, so a value of 1.5 gives (1.5, 1.5, 1.5).
        if (scaleCurveList != null)
        {
            s = scaleCurveList.Evaluate(tm);
            cacheTrans.localScale = Vector3.one * s;
        }
    }

    /// <summary>
    /// Reuses an existing HUDText on obj or adds one, forces a fresh capture of the current state,
    /// and clears the stopped and callback flags. It then evaluates once near time 0, unless the
    /// instance already updated this panel frame.
    /// </summary>
    public static HUDText begin(
        GameObject obj, 
        float duration, 
        AnimationCurve xOffsetCur, 
        AnimationCurve yOffsetCur, 
        AnimationCurve zOffsetCur,
        AnimationCurve scaleCur, 
        AnimationCurve xRotationCur, 
        AnimationCurve yRotationCur, 
        AnimationCurve zRotationCur,
        AnimationCurve alphaCur,
        LuaFunction cal)
    {
        HUDText hudText = obj.GetComponent<HUDText>();
        if (hudText == null)
        {
            hudText = obj.AddComponent<HUDText>();
        }

        hudText.CacheAttr(true);

        hudText.callBack = false;
        hudText.stoped = false;
        hudText.luaCallBack = cal;
        hudText.duration = duration;
        hudText.xoffsetCurveList = xOffsetCur;
        hudText.yoffsetCurveList = yOffsetCur;
        hudText.zoffsetCurveList = zOffsetCur;
        hudText.xrotCurveList = xRotationCur;
        hudText.yrotCurveList = yRotationCur;
        hudText.zrotCurveList = zRotationCur;
        hudText.alphaCurveList = alphaCur;
        hudText.scaleCurveList = scaleCur;

        hudText.OnUpdate();

        return hudText;
    }

    /// <summary>
    /// Shorter form with no z offset and no rotation curves.
    /// </summary>
    public static HUDText begin(
      GameObject obj,
      float duration,
      AnimationCurve xCur,
      AnimationCurve yCur,
      AnimationCurve scaleCur,
      AnimationCurve alphaCur,
      LuaFunction cal)
    {

        return begin(
            obj,
            duration,
            xCur,
            yCur,
            null,
            scaleCur,
            null,
            null,
            null,
            alphaCur,
            cal);
    }

    /// <summary>
    /// Halts updates without running the callback; Restart or begin start it again.
    /// </summary>
    public void stop()
    {
        stoped = true;
    }
}
