/*
 * Singleton that loads UI assets from Unity's Resources folders. Atlases and fonts come from
 * Atlas/<name> and Font/<name>, and every other type gives null. iconData lazily parses the
 * UIAtlasSetting text asset as JSON into the nested data classes, and Awake lists the entries
 * whose panel data is a texture. GetSprite parses a symbol of atlas:sprite pairs into sprite names
 * and an atlas.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class UILoader
{
   

    public class SpriteSet
    {
        public string atlas;
        public string sprite;

        public SpriteSet(string atl, string spr)
        {
            atlas = atl;
            sprite = spr;
        }
    }
    //资源描述
    public class LResourceData
    {
        public string mPath;
        public int mSize;
        public LResourceType mType;
        public static LResourceData Create(string path, int size)
        {
            // mType is left at its default, eResource_Unknown.
            return new LResourceData { mPath = path, mSize = size };
        }
    }
    //特效描述
    public class LUIResourceData
    {
        public string mName;
        public LResourceData mPanelData;
        public List<LResourceData> mDependence = new List<LResourceData>();
        public List<LResourceData> mDependencePrefabs = new List<LResourceData>();
    }
    //图标资源文件描述文件
    public class LUIIconData
    {
        public Dictionary<string, LUIResourceData> mIconDatas = new Dictionary<string, LUIResourceData>();

        public void Clear()
        {
            mIconDatas.Clear();
        }
        //是否包含此名字的集合
        public bool Contains(string name)
        {
            return mIconDatas.ContainsKey(name);
        }
		//获取一个资源描述文件
		public LUIResourceData GetData(string name)
		{
			// Null, empty or unknown names give null rather than throwing.
			if(string.IsNullOrEmpty(name) )
			{
				return null;
			}
			if( mIconDatas.ContainsKey(name) )
			{
				return mIconDatas[name];
			}
			return null;
		}
    }

    public enum LResourceType
    {
        eResource_Unknown,
        eResource_Texture,
        eResource_Font,
        eResource_Audio,
    }

    static UILoader mLoader = null;

    LUIIconData mIconData = null;

    private List<string> mAtlasList = new List<string>();

    public List<string> Atlas
    {
        get { return mAtlasList; }
    }

    public static void CreateInstance()
    {
        if (mLoader != null) return;
        mLoader = new UILoader();
		
    }

	public UIAtlas GetAtlas(GameObject sprite, string name, voidDelegate fun)
	{
        return GetResource<UIAtlas>(name);
	}
    public static UILoader instance
    {
        get
        {
            // Created lazily on first access; CreateInstance returns early once an instance
            // exists.
            if (mLoader == null)
            {
                CreateInstance();
            }
            return mLoader;
        }
    }
    //ui 资源引用描述文件
    public LUIIconData iconData
    {
        get
        {
            if (mIconData == null)
            {
               TextAsset textAsset  = Resources.Load("UIAtlasSetting")as TextAsset;
               string str = Encoding.Default.GetString(textAsset.bytes);
               // LitJson fills LUIIconData by its public field names, so the JSON's keys match
               // mIconDatas, mName, mPanelData and the other fields.
               mIconData = LitJson.JsonMapper.ToObject<LUIIconData>(str);
            }
            return mIconData;
        }
    }
    //从UIDataTable里面获取 
    public T GetResource<T>(string name) where T : UnityEngine.Object
    {
       return ResourceInstantiate<T>(name);
    }

	public UIAtlas GetResource_Ex(string name, voidDelegate fun)
	{
		UIAtlas atlas = null;
		// With a callback, the callback runs at once and null is returned without loading; only a
		// null callback loads the atlas.
		if(fun == null)
		{
			atlas = GetResource<UIAtlas>(name);
		}
		else
		{
			fun();
		}
		return atlas;
	}
    /// <summary>
    /// 获取
    /// </summary>
    /// <param name="iconPath">key</param>
    public void GetIcon(UITexture t, string name, string iconPath, voidDelegate fun)
    {
       
        // Keeps the directory part of iconPath with its slash, for example "a/b/c" gives "a/b/". A
        // path without '/' gives no directory.
        string strPath = iconPath.Substring(0,iconPath.LastIndexOf('/') + 1);
        // The icon is looked up by a fixed asset path, the directory of iconPath plus name and
        // .png; fun runs whether or not the texture was found.
        Texture te = Resources.LoadAssetAtPath<Texture>("Assets/_Resource/Textures/UI/Icon/"+strPath + name + ".png");
        if (te != null)
        {
            t.mainTexture = te;
        }
        if (fun != null)
            fun();
    }
    //从asset初始化资源数据,initAssetDataCommand
    private T ResourceInstantiate<T>(string name) where T : UnityEngine.Object
    {
        string tname = string.Empty;
        if(typeof(T) == typeof(UIAtlas))
        {
            tname = "Atlas";
        }
        else if(typeof(T) == typeof(UIFont))
        {
            tname = "Font";
        }
        // Types other than atlas or font give null at once; atlases and fonts load from
        // Resources under Atlas/ or Font/.
        if (string.IsNullOrEmpty(tname)) return null;
       
        return Resources.Load<T>(tname + "/" + name);
    }
    //从UIDataTable里面获取一组资源
    public List<T> GetResources<T>(List<string> names) where T : UnityEngine.Object
    {
        List<T> lis = new List<T>();
        foreach (string name in names)
        {
            // Names that fail to load are skipped, so result positions can differ from those in
            // names.
            T tex = GetResource<T>(name);
            if (tex != null)
            {
                lis.Add(tex);
            }
        }
        return lis;
    }

	public UIFont GetFont_Ex(string name, voidDelegate fun)
	{
		UIFont font = GetResource<UIFont>(name);
		// The font is loaded before fun runs.
		if(fun != null)
		{
			fun();
		}
		return font;
	}
    ~UILoader()
    {

    }


    public void GetSprite(string symbol, ref UIAtlas atlas,ref List<string> Sprites, UISprite sprite, voidDelegate fun)
    {
        if (!string.IsNullOrEmpty(symbol))
        {
            List<SpriteSet> spriteSets = null;
            string[] parts = symbol.Split('|');
            foreach (string s in parts)
            {
                // Each part splits at its first colon: "A:x" gives atlas A and sprite x, "A:b:c"
                // gives sprite "b:c", and a part without a colon is ignored.
                int index = s.IndexOf(':');

                if (index != -1)
                {
                    SpriteSet sprSet = new SpriteSet(s.Substring(0, index), s.Substring(index + 1));

                    if (spriteSets == null) spriteSets = new List<SpriteSet>();
                    spriteSets.Add(sprSet);
                    // Sprite names are appended to the caller's list, not replacing its contents.
                    Sprites.Add(sprSet.sprite);
                }
            }

            //所有的图集
            List<string> allAtlas = new List<string>();
            if (spriteSets != null)
            {
                foreach (SpriteSet SF in spriteSets)
                {
                    allAtlas.Add(SF.atlas);
                }
            }

            List<UIAtlas> tAtlas = GetResources<UIAtlas>(allAtlas);
            if (tAtlas != null && tAtlas.Count > 0)
            {
                // For "A:x|B:y", both atlases are loaded and the first one that loads becomes
                // atlas; if none loads, atlas is left as passed in.
                atlas = tAtlas[0];
            }
            // fun runs only when symbol is non-empty.
            if (fun != null)
            {
                fun();
            }
        }
    }

    public Shader FindShader(string shaderName)
    {
        return Shader.Find(shaderName);

    }
	public UIFont GetFont(string fontName)
	{
		return GetResource<UIFont>(fontName);
	}
    //加载全部的图集

    public void Awake()
    {
        //需要在加载界面就加载全部的图集

        foreach (var it in iconData.mIconDatas)
        {
            // Only entries whose panel data type is Texture are added, keyed by their dictionary
            // name.
            if (it.Value.mPanelData.mType == LResourceType.eResource_Texture)
            {
                mAtlasList.Add(it.Key);
            }
        }
    }

}
