// Stand-in for NGUI's UIButton and TweenScale as this project's customised NGUI offers them.
using System;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    string mNormalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    public Color defaultColor = Color.white;
    public Color hover = Color.white;
    public Color pressed = Color.white;
    public Color disabledColor = Color.white;

    public virtual string normalSprite { get { return mNormalSprite; } set { mNormalSprite = value; } }

    void Start() { OnInit(); }

    /// <summary>Runs once from Start; a derived button sets itself up here.</summary>
    protected virtual void OnInit() { }

    protected virtual void OnPress(bool isPressed)
    {
        if (enabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }

    /// <summary>Shows that state's sprite on this object's UISprite, and its colour on the widget.</summary>
    public virtual void SetState(State state, bool immediate)
    {
        UISprite sp = GetComponent<UISprite>();
        if (sp == null) return;
        string[] sprites = { normalSprite, hoverSprite, pressedSprite, disabledSprite };
        Color[] colors = { defaultColor, hover, pressed, disabledColor };
        if (!string.IsNullOrEmpty(sprites[(int)state])) sp.spriteName = sprites[(int)state];
        sp.color = colors[(int)state];
    }
}

public enum TweenType
{
    Linear,
    /// <summary>Follows animationCurve.</summary>
    None,
}

public class TweenScale : MonoBehaviour
{
    float mFactor;
    float mDirection = 1f;

    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    public float duration = 1f;
    public TweenType method = TweenType.Linear;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    /// <summary>Called with the direction when a run ends.</summary>
    public Action<bool> onfinishedCallBack;

    public void PlayForward() { Play(1f); }
    public void PlayReverse() { Play(-1f); }

    void Play(float direction)
    {
        mDirection = direction;
        enabled = true;
    }

    /// <summary>Moves the played fraction by deltaTime/duration and sets localScale between from and to.</summary>
    void Update()
    {
        mFactor += duration > 0f ? mDirection * Time.deltaTime / duration : mDirection;
        bool forward = mDirection > 0f;
        bool done = forward ? mFactor >= 1f : mFactor <= 0f;
        if (done) mFactor = forward ? 1f : 0f;
        float v = method == TweenType.None ? animationCurve.Evaluate(mFactor) : mFactor;
        transform.localScale = from + (to - from) * v;
        if (done)
        {
            enabled = false;
            if (onfinishedCallBack != null) onfinishedCallBack(forward);
        }
    }
}
