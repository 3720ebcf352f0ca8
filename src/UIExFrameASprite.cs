/*
 * Plays a frame-by-frame animation from a list of sprite names in one atlas, and loads that atlas
 * by name. Setting AtlasName clears the old frames and marks the sprite dirty, and the next
 * OnUpdate runs OnStart. OnStart loads the atlas at once or queues the sprite with ResCommon. Once
 * the atlas arrives, InitAfterLoadAtlas applies gray mode, resizes to pixel-perfect if asked,
 * starts playback and fires the C# and Lua load callbacks. OnUpdate then accumulates frame time
 * and steps through mSprites every mIntervalSec, looping or stopping by play style.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class UIExFrameASprite : UISprite
{
    [DoNotToLua]
	public voidDelegate ResLoadCallback;
	public LuaInterface.LuaFunction resLoadCallback;

    public bool PerfectAfterLoad = false;
    /// <summary>
    /// 播放模式
    /// </summary>
    public enum PlayStyle
    {
        /// <summary>
        /// 只播一次
        /// </summary>
        Once,
        /// <summary>
        /// 循环播放
        /// </summary>
        Loop,
        /// <summary>
        /// 不播
        /// </summary>
        None
    }
    public delegate void ReduceAtlasCountDelegate(UIExFrameASprite sprite, string name);

    /// <summary>
    /// Called by Clear with this sprite and the atlas name before the atlas is dropped.
    /// </summary>
    public static ReduceAtlasCountDelegate ReduceAtlasCountHandler;

    // 当前帧
    int currentFrame = 0;
    //延迟时间
    int delTime = 0;

    /// <summary>
    /// 播放模式
    /// </summary>
    [SerializeField]
    PlayStyle mPlayStyle = PlayStyle.Loop;

    // 最短间隔
    public float mIntervalSec = 0.3333f;
    float mSecTime = 0f;    // 累计秒数 秒
    //是否在播放
    bool mStopPlaying = true;
    //帧数量
    int mSpriteCount = 0;

    // 当前帧图集
    public List<string> mSprites = new List<string>();
	bool mGray = false;

	public bool Gray
	{
		get
		{
			return mGray;
		}
		set
		{
			if (value == mGray)
				return;
			mGray = value;
			InitGray();
		}
	}

	void InitGray()
	{
		if (atlas == null || atlas.texture == null || atlas.spriteMaterial == null)
			return;
		if (atlas.grayMaterial == null)
		{
			// The gray shader is looked up by appending "_Gray" to the normal sprite shader's
			// name. The material is cached on the atlas and shared by every sprite using it.
			// No gray shader leaves the atlas without a gray material.
			Shader grayShader = ResCommon.instance.findShader(atlas.spriteMaterial.shader.name + "_Gray");
			atlas.grayMaterial = grayShader != null ? new Material(grayShader) : null;
			if (atlas.grayMaterial == null)
				return;
			atlas.grayMaterial.mainTexture = atlas.texture;
			// Only in play mode and for this shader, the alpha textures are copied from the normal
			// material so the gray material samples the same alpha.
			if (Application.isPlaying && atlas.grayMaterial.shader.name.Contains("Transparent_Colored_ETC_Alpha_using_R_channel"))
			{
				atlas.grayMaterial.SetTexture("_AlphaTex", atlas.spriteMaterial.GetTexture("_AlphaTex"));
				atlas.grayMaterial.SetTexture("_AlphaTex2", atlas.spriteMaterial.GetTexture("_AlphaTex2"));
			}
		}
		// Rebinding makes the panel pick up whichever material the material getter now returns,
		// for turning gray off as well as on.
		RebindPanel();
	}

	public override Material material
	{
		get
		{
			// In gray mode this is the atlas's gray material, which stays null when no gray shader
			// was found.
			if (mGray)
			{
				return atlas != null ? atlas.grayMaterial : null;
			}
			return atlas != null ? atlas.spriteMaterial : null;
		}
	}
	//播放模式
	public PlayStyle playStyle
	{
		set
		{
			mPlayStyle = value;
			Play();
		}
		get
		{
			return mPlayStyle;
		}
	}
	//帧数量
	public int spriteCount
	{
		get { return mSprites.Count; }
	}
    [SerializeField]
	private string mAtlasName = string.Empty;
	public string AtlasName
	{
		set
		{
			if (mAtlasName != value)
			{
				// Clear hands the old atlas name to ReduceAtlasCountHandler and empties the frame
				// list before the new name is stored.
				Clear();
				atlas = null;
				mAtlasName = value;
				spriteName = string.Empty;
                // dirty makes the next OnUpdate run OnStart, which loads the atlas for the new
                // name.
                dirty = true;
				MarkAsChanged();
			}
		}
		get
		{
			return mAtlasName;
		}
	}
	public string SpriteName
	{
		set
		{
			spriteName = value;
			// Only frame 0 is replaced; other frames and mSpriteCount stay as they were when the
			// list is not empty.
			if (mSprites.Count > 0)
			{
				this.mSprites[0] = value;
			}
			else
			{
				mSprites.Add(value);
				this.mSpriteCount = 1;
			}
		}
		get
		{
			return spriteName;
		}
	}

	public static UIExFrameASprite Create(string name, GameObject parent)
	{
		GameObject go = new GameObject();
		go.name = "Label";
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		UIExFrameASprite lb = go.AddComponent<UIExFrameASprite>();
		lb.name = name;
        lb.PerfectAfterLoad = true;
		return lb;
	}

	protected override void OnRelease()
	{
		Clear();
	}
    /// <summary>
    /// 使用MakePixelPerfect 会降低效率,PerfectAfterLoad 设为true 则会在加载图集返回之后执行一次(PerfectAfterLoad 默认为false)
    /// </summary>
	public static UIExFrameASprite Create(string name, GameObject parent, string atlas, string sprite)
	{
		if (parent == null)	
			return null;
		 UIExFrameASprite lb = ResCommon.instance.getSpriteFromPool();
		if (lb != null)
		{
			Transform t = lb.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			// AtlasName is set before SpriteName because a changed atlas name empties mSprites and
			// spriteName; in the other order the new sprite would be wiped.
			lb.AtlasName = atlas;
			lb.name = name;
			lb.SpriteName = sprite;
            lb.PerfectAfterLoad = true;
			lb.depth = NGUITools.CalculateNextDepth(parent);
			lb.panel = null;
			return lb;
		}
		lb = Create(name, parent);
		lb.AtlasName = atlas;
		lb.depth = NGUITools.CalculateNextDepth(parent);
		lb.AddSprite(sprite);
		return lb;
	}

    public void Clear()
    {
        if (ReduceAtlasCountHandler != null && atlas != null)
        {
            ReduceAtlasCountHandler(this, atlas.name);
        }

        atlas = null;
		if(resLoadCallback != null )
		{
			resLoadCallback.Dispose();
			resLoadCallback = null;
		}
        mSprites.Clear();
    }

    public void OnInit()
    {
        if (mSprites.Count > 0 && atlas != null)
        {
            if (type != Type.Sliced && PerfectAfterLoad)
            {
                // MakePixelPerfect resizes the widget; the four relative and four absolute anchor
                // values are saved first and written back afterward so the anchor setup is
                // unchanged by the resize.
                float[] rs = new float[4] { leftAnchor.relative, rightAnchor.relative, bottomAnchor.relative, topAnchor.relative };
                int[] absx = new int[4] { leftAnchor.absolute , rightAnchor.absolute, bottomAnchor.absolute, topAnchor.absolute };
                MakePixelPerfect();
                leftAnchor.relative = rs[0];
                rightAnchor.relative = rs[1];
                bottomAnchor.relative = rs[2];
                topAnchor.relative = rs[3];
                leftAnchor.absolute = absx[0];
                rightAnchor.absolute = absx[1];
                bottomAnchor.absolute = absx[2];
                topAnchor.absolute = absx[3];
            }
            

            Play();

        }
        
    }
    //修改图片名
    public void ChangeSprite(int index, string spriteName)
    {
        // Out-of-range indices are ignored. With one frame the shown sprite changes at once; with
        // more, the new name shows when playback reaches that index.
        if (index >= mSprites.Count || index < 0) return;
        mSprites[index] = spriteName;
        if (mSprites.Count == 1)
        {
            this.spriteName = spriteName;
        }
    }
    //添加名字
    public void AddSprite(string sp)
    {
        // The first added name keeps any sprite already shown: with spriteName "a", AddSprite("b")
        // gives ["a","b"]; with no spriteName it gives ["b"] and shows "b".
        if (mSprites.Count == 0)
        {
            if (!string.IsNullOrEmpty(spriteName))
            {
                mSprites.Add(spriteName);
            }
            else
            {
                spriteName = sp;
            }
        }
        mSprites.Add(sp);
        mSpriteCount = mSprites.Count;
    }

    public void RemoveSprite(string spriteName)
    {
        mSprites.Remove(spriteName);
        mSpriteCount = mSprites.Count;
        if (mSprites.Count == 0)
        {
            this.spriteName = string.Empty;
        }
    }
    //设置间隔时间
    public void SetIntervalSec(float sec)
    {
        mIntervalSec = sec;
    }
    //开始放动作
    public void Play()
    {
        mStopPlaying = false;
    }
    //停止
    public void Stop()
    {
        mStopPlaying = true;
    }

    override protected void Awake()
    {
        // The atlas is cleared before base initialization, leaving it to be loaded from mAtlasName
        // by InitAtlas.
        atlas = null;
        base.Awake();
    }

    void PlayNextFrame(int cnt)
    {
        // With cnt 3 and currentFrame 2, the index reaches 3: Loop wraps to 0 and shows frame 0,
        // while Once stops and the bounds check below keeps the last frame shown.
        currentFrame++;
        if (currentFrame >= cnt)
        {
            if (mPlayStyle == PlayStyle.Once)
            {
                Stop();
            }
            else
            {
                currentFrame = 0;
            }
        }

        if (mSprites.Count <= currentFrame)
        {
            return;
        }
        spriteName = mSprites[currentFrame];
    }
	void InitAfterLoadAtlas()
	{
		MarkAsChanged();

		// Gray is applied before OnInit so playback starts with the gray material in place, and
		// the callbacks run last, after size and playback are set.
		if (Gray)
			InitGray();

		OnInit();
		if (ResLoadCallback != null)
		{
			ResLoadCallback();
		}
		if (resLoadCallback != null)
		{
			resLoadCallback.Call();
		}
	}

	[DoNotToLua]
	public void InitAtlas()
	{
		if (!string.IsNullOrEmpty(mAtlasName) && (atlas == null || dirty))
		{
			UIAtlas tempAtlas = null;
			if (Application.isPlaying)
			{
				// getAtlas may return the atlas at once; the callback re-fetches it when loading
				// finishes, and the this == null check uses Unity's destroyed-object comparison to
				// skip sprites destroyed meanwhile.
				tempAtlas = ResCommon.instance.getAtlas(gameObject, mAtlasName, () =>
				{
					if (this == null || gameObject == null)
						return;
					atlas = ResCommon.instance.getAtlas(gameObject, mAtlasName, null);
					InitAfterLoadAtlas();
				});
			}
			else
			{
				// Outside play mode the atlas is read through UILoader, which loads it from
				// Resources under Atlas/.
				tempAtlas = UILoader.instance.GetResource<UIAtlas>(mAtlasName);
			}

			if (tempAtlas != null)
			{
				atlas = tempAtlas;
				InitAfterLoadAtlas();
			}
		}
	}

	protected override void OnStart()
    {
        // OnInit runs first so a sprite whose atlas is already set starts playing without a
        // reload.
        OnInit();
        if(!Application.isPlaying)
        {
            InitAtlas();
        }
       
		//不批量分帧加载图片
		if (ignoreBatch)
		{
			InitAtlas();
		}
		else if (dirty && !string.IsNullOrEmpty(AtlasName))
		{
			// A dirty sprite with an atlas name is handed to ResCommon instead of loading its
			// atlas here.
			ResCommon.instance.pushSpriteIntoCreateContentList(this);
		}
        mSpriteCount = mSprites.Count;
        // Clearing dirty stops OnUpdate from rerunning OnStart each frame.
        dirty = false;
		base.OnStart();
	}
    [NonSerialized]
    public bool dirty = true;
    [NonSerialized]
    public bool ignoreBatch = false;
    public void ResetToBegin()
    {
        currentFrame = 0;
    }

    protected override void OnUpdate()
    {
        if(dirty)
            OnStart();
        base.OnUpdate();
        if (mSprites == null) return;
        // Stepping needs playback on, a style other than None and at least two frames.
        if (!mStopPlaying && mPlayStyle != PlayStyle.None && mSpriteCount > 1)
        {
            mSecTime += Time.deltaTime;
            if (mSecTime > mIntervalSec)
            {
                // Resetting to zero rather than subtracting the interval drops the time overshoot,
                // so frames come slightly slower than mIntervalSec.
                mSecTime = 0f;
                PlayNextFrame(mSpriteCount);
            }
        }
    }
}
