/*
 * Extends the NGUI button so that press, release and click are reported to bound Lua functions.
 * Pressing shrinks the object to 0.9 scale, and releasing springs it back. A click normally fires
 * when that reverse tween finishes, or at once on release when scaling is off. If the button is
 * pressed again before a pending click has fired, that click fires at the start of the new press.
 * A drag with a large enough step cancels the press, and state changes are ignored until OnInit
 * sees the sprite's atlas loaded.
 */
using UnityEngine;
using LuaInterface;

public class ExUIButton : UIButton
{
    LuaFunction onPress;
    LuaFunction onRelease;
    /// <summary>
    /// Set once the sprite's atlas is available, either in OnInit or in its load callback; until
    /// then SetState does nothing.
    /// </summary>
    bool mBLoaded = false;

    private UILabel mLabel;
    [SerializeField]
    private string mAtlasName;
    private UIExFrameASprite mFrameSprite;
    TweenScale mTweenScale;
    /// <summary>
    /// When false, OnPress skips the tween and fires the click directly on release.
    /// </summary>
    private bool mEnableScale = true;
    LuaFunction mClickCallBack;

    Vector3 startPoint = Vector3.zero;
    Vector3 endPoint = Vector3.zero;
    Vector2 distance = Vector2.zero;
    Vector3 nextPoint = Vector3.zero;

    public TweenScale tweenScale
    {
        get
        {
            // Looked up lazily on first use; Create(go) assigns the field directly, so buttons
            // built there skip the lookup.
            if(mTweenScale == null && gameObject != null)
            {
                mTweenScale = gameObject.GetComponent<TweenScale>();
            }

            return mTweenScale;
        }
    }

    public UIExFrameASprite sprite
    {
        get
        {
            if (mFrameSprite == null && gameObject != null)
                mFrameSprite = gameObject.GetComponent<UIExFrameASprite>();

            return mFrameSprite;
        }
        set
        {
            mFrameSprite = value;
        }
    }

    public string atlasName
    {
        get { return mAtlasName; }
        set
        {
            mAtlasName = value;
            // Keeps the frame sprite's atlas in step with the stored name; with no sprite, only
            // the field changes.
            if (sprite != null)
            {
                sprite.AtlasName = value;
            }
        }
    }

    public LuaFunction ClickEvent
    {
        get
        { return mClickCallBack; }
        set
        {
            mClickCallBack = value;
        }
    }

    public UILabel label
    {
        get
        {
            // Prefers a UILabel already under this object; a new one, with empty text, free
            // resizing and a depth above existing widgets, is made only when none is found.
            if (mLabel == null)
            {
                mLabel = transform.GetComponentInChildren<UILabel>();
                if (mLabel == null)
                {
                    mLabel = UILabel.Create(gameObject);
                    mLabel.mFontName = UILabel.DefaultFontName;
                    mLabel.SilenceSetText(string.Empty);
                    mLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
                    mLabel.depth = NGUITools.CalculateNextDepth(gameObject);
				}
            }
            return mLabel;
        }
        set
        {
            if (mLabel != value)
            {
                mLabel = value;
            }
        }
    }

    public override string normalSprite
    {
        get
        {
            return base.normalSprite;
        }
        set
        {
            // Hover takes the same sprite as normal, so hovering does not swap the image.
            hoverSprite = value;
            base.normalSprite = value;

            if (sprite != null)
            {
                sprite.SpriteName = value;
            }
        }
    }

    public Color color
    {
        get
        {
            return defaultColor;
        }
        set
        {
            // Normal, pressed and disabled all take the same colour, so those states never tint
            // the button differently; hover is left as it is.
            defaultColor = value;
            pressed = value;
            disabledColor = value;
        }
    }

    /// <summary>
    /// True between a press and its release; a large drag clears it so that the release fires no
    /// click.
    /// </summary>
    private bool mPressed = false;
    /// <summary>
    /// Guards against firing the click twice in one press cycle, since both the tween finish
    /// callback and the non-scaled release path check it.
    /// </summary>
    private bool mExcute = false;

    //multiClick
    bool multiClick = false;

    /// <summary>
    /// Press and release run Lua callbacks that may destroy the object, so after each such call a
    /// destroyed gameObject, which Unity compares equal to null, ends the method early.
    /// </summary>
    protected override void OnPress(bool isPressed)
    {
        if(!enabled)
        {
            return;
        }
        if (isPressed)
        {
            // multiClick still being true means the previous release's click has not fired yet,
            // for example because the reverse tween was still running. It fires now, and the
            // pending tween callback is dropped so it cannot fire a second time.
            if (multiClick)
            {
                if (mClickCallBack != null)
                {
                    CallClickFunc();
                    if (gameObject == null) return;
                    tweenScale.onfinishedCallBack = null;
                }
            }

            multiClick = true;
            mExcute = false;

            mPressed = true;

            // Shrinks linearly from scale 1 to (0.9, 0.9, 1) over 0.1 s.
            if (mEnableScale)
            {
                tweenScale.from = from;
                tweenScale.to = to;
                tweenScale.duration = 0.1f;
                tweenScale.method = TweenType.Linear;
                tweenScale.PlayForward();
            }
            if (onPress != null)
            {
                onPress.Call(gameObject);
            }
            if (gameObject == null) return;
        }
        else
        {
            if (mPressed)
            {
                if (mEnableScale)
                {
                    // The click waits for the tween to finish, and runs only when the finishing
                    // play was the reverse one, not a forward play.
                    tweenScale.onfinishedCallBack = (bool forward) =>
                    {
                        if (!forward && !mExcute)
                        {
                            mExcute = true;
                            if (mClickCallBack != null)
                            {
                                CallClickFunc();
                                if (gameObject == null) return;
                            }
                            multiClick = false;
                            tweenScale.onfinishedCallBack = null;
                        }
                    };
                }
                else
                {
                    if (!mExcute)
                    {
                        mExcute = true;
                        if (mClickCallBack != null)
                        {
                            CallClickFunc();
                            if (gameObject == null) return;
                            multiClick = false;
                        }
                    }
                }
            }

            // Cleared here so that a later release with no new press schedules no further click.
            mPressed = false;
            if (mEnableScale)
            {

                // The return uses the shared static curve with TweenType.None over 0.2 s, instead
                // of the linear press-in.
                tweenScale.duration = 0.2f;
                tweenScale.method = TweenType.None;
                tweenScale.animationCurve = animationCurve;
                tweenScale.PlayReverse();
            }
            if (onRelease != null)
            {
                onRelease.Call(gameObject);
                if (gameObject == null) return;
            }
        }

        base.OnPress(isPressed);
    }
     /// <summary>
     /// Runs the bound click function and, when UI event tracing is on, also passes the object and
     /// function to the Lua hook HookOnButtonClip; callers check the callback for null first.
     /// </summary>
     void CallClickFunc()
    {
        mClickCallBack.Call(gameObject);

        if (UIHelper.openUITraceEvent)
        {
            LuaScriptMgr.Instance.CallLuaFunction("HookOnButtonClip", gameObject, mClickCallBack);
        }
    }

    void OnDragStart()
    {
        startPoint = UICamera.currentTouch.pos;
    }
    void OnDrag(Vector2 delta)
    {
        // A squared step above 100 means a step longer than 10 units. For example, delta (8, 7)
        // gives 113 and cancels both this press's click and any pending click on the next press.
        if (delta.SqrMagnitude() > 100)
        {
            mPressed = false;
            multiClick = false;
        }
    }

    /// <summary>
    /// Keyframes for the curve that the release tween uses, shared by every button.
    /// </summary>
    static AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, -1.606284f, -1.606284f), new Keyframe(0.4998975f, -0.9955795f, -1.960803f, -1.960803f), new Keyframe(0.5030023f, -0.9954962f, 3.801933f, 3.801933f), new Keyframe(1, 1, 4.453877f, 4.453877f));

    #region static function

    /// <summary>
    /// Builds a new button on a centred frame sprite from UIExFrameASprite.Create. Its collider is
    /// added once the sprite's resources load, and it gets a disabled TweenScale that OnPress
    /// drives; hover, pressed and default colours start white.
    /// </summary>
    public static ExUIButton Create(GameObject go)
    {
        UIExFrameASprite wdt = UIExFrameASprite.Create("button", go);
        wdt.pivot = UIWidget.Pivot.Center;
        wdt.ResLoadCallback = () =>
        {
            NGUITools.AddWidgetCollider(wdt.gameObject);
        };
        ExUIButton button = wdt.gameObject.AddComponent<ExUIButton>();
        button.hover = Color.white;
        button.pressed = Color.white;

        button.mFrameSprite = wdt;

        button.defaultColor = Color.white;

        TweenScale scale = wdt.gameObject.AddComponent<TweenScale>();
        scale.enabled = false;
        scale.duration = 0.1f;
        button.mTweenScale = scale;
        return button;
    }
    /// <summary>
    /// Takes a button from ResCommon's pool when the pool returns one, otherwise builds one. It
    /// then reparents the button under go at unit scale and zero position, and applies atlas, size,
    /// label, sprites and scaling.
    /// </summary>
    public static ExUIButton Create(string name, GameObject go, string atlas, string spriteName, string pressedSprite,
                                    string disabledSprite, string labelString, int width, int height,bool enableScale)
    {

        ExUIButton goButton = ResCommon.instance.getButtonFromPool();

        if (goButton == null)
        {
            goButton = Create(go);
        }
        goButton.name = name;

        goButton.atlasName = atlas;
        goButton.transform.parent = go.transform;
        goButton.transform.localScale = Vector3.one;
        goButton.transform.localPosition = Vector3.zero;

        goButton.sprite.panel = null;
        goButton.sprite.depth = NGUITools.CalculateNextDepth(go);

        // Both sizes must be positive to be used; otherwise the sprite is sized 100×100 with
        // PerfectAfterLoad set. For example, width 0 with height 40 falls to this branch.
        if (height > 0 && width > 0)
        {
            goButton.sprite.height = height;
            goButton.sprite.width = width;
            goButton.sprite.PerfectAfterLoad = false;
        }
        else
        {
            goButton.sprite.height = 100;
            goButton.sprite.width = 100;
            goButton.sprite.PerfectAfterLoad = true;
        }

        if (!string.IsNullOrEmpty(labelString))
        {
            // Uses the field rather than the label property, so a missing label is created here
            // without searching children; no label is touched when labelString is empty.
            if (goButton.mLabel == null)
            {
                UILabel lb = UILabel.Create(goButton.gameObject);
                lb.mFontName = UILabel.DefaultFontName;
                lb.overflowMethod = UILabel.Overflow.ResizeFreely;
                goButton.mLabel = lb;
            }

            goButton.mLabel.text = labelString;
            goButton.mLabel.depth = NGUITools.CalculateNextDepth(go);

        }

        // Through the override, this also sets the hover sprite and the frame sprite's name.
        goButton.normalSprite = spriteName;
        goButton.disabledSprite = disabledSprite;
        goButton.pressedSprite = pressedSprite;
        if (enableScale)
        {
            // EnableScale has no effect when the object lacks a TweenScale, which Create(go) adds.
            goButton.EnableScale();
        }
        else
        {
            goButton.DisableScale();
        }
        return goButton;
    }
    /// <summary>
    /// EnableScale is ignored when there is no TweenScale; DisableScale always turns scaling off.
    /// </summary>
    public void EnableScale()
    {
        if(tweenScale == null)
        {
            return;
        }

        mEnableScale = true;
    }
    public void DisableScale()
    {
        mEnableScale = false;
    }
    #endregion
    public void BindClickEvent(LuaFunction func)
    {
        ClickEvent = func;
    }
    public void BindPressEvent(LuaFunction func)
    {
        onPress = func;
    }
    public void BindReleaseEvent(LuaFunction func)
    {
        onRelease = func;
    }
    /// <summary>
    /// Press scale endpoints, shared by all buttons: the tween runs from full size to 90% on x and
    /// y, leaving z at 1.
    /// </summary>
    static Vector3 from = Vector3.one;

	static Vector3 to = new Vector3(0.9f, 0.9f, 1f);

	/// <summary>
	/// If the atlas is already loaded, the collider and normal state are applied now; if not, they
	/// wait for the sprite's load callback, which replaces any callback set earlier. Without a
	/// UIExFrameASprite, mBLoaded stays false and SetState never applies.
	/// </summary>
	protected override void OnInit()
	{
	    UIExFrameASprite sp = gameObject.GetComponent<UIExFrameASprite>();

        if (sp != null && sp.atlas != null)
	    {
	        NGUITools.AddWidgetCollider(gameObject);
	        mBLoaded = true;
            if (enabled)
                SetState(State.Normal, true);
	    }
	    else if (sp != null)
	    {
            sp.ResLoadCallback = () =>
	        {
	            NGUITools.AddWidgetCollider(sp.gameObject);
	            mBLoaded = true;
	            if (enabled)
	                SetState(State.Normal, true);
	        };
	    }
	    base.OnInit();
	}

    /// <summary>
    /// Drops every state change until the atlas is loaded.
    /// </summary>
    public override void SetState(State state, bool immediate)
    {
        if (!mBLoaded)
            return;

        base.SetState(state, immediate);
    }
}
