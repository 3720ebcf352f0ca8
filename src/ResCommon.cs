/*
 * Holds a single shared set of delegates through which UI code fetches sprites, atlases, shaders,
 * icons, pooled objects and StreamingAssets bytes, so suppliers can be swapped without changing
 * callers. The instance property creates the object on first use. When no UI_Resource object
 * exists at that point, it also creates the UILoader and binds the default suppliers. In the
 * editor outside play mode, it rebinds them on each access while no GUI object exists.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class ResCommon
{
    #region 存放资源用委托
    /// <summary>
    /// Results come back through the ref atlas and sprite-list parameters.
    /// </summary>
    public delegate void GetSprite(string symbol, ref UIAtlas atlas, ref  List<string> Sprites, UISprite sprite, voidDelegate fun);
    public delegate UIAtlas GetAtlas(GameObject sprite, string name, voidDelegate fun);
    public delegate void GetAtlases(List<string> atlasList, voidDelegate fun);
    public delegate void GetIcon(UITexture tex, string textureName, string path, voidDelegate fun);

    public GetSprite getsprite;
    public GetAtlas getAtlas;
    public FindShader findShader;

    public GetAtlases getAtlases;

    public GetIcon getIcon;
    #endregion

    public delegate Shader FindShader(string shaderName);

    #region 从资源池里查找对象
    public delegate ExUIButton GetButtonFromPool();
    public delegate UIExFrameASprite GetSpriteFromPool();
    public delegate UILabel GetLabelFromPool();

    public GetButtonFromPool getButtonFromPool;
    public GetSpriteFromPool getSpriteFromPool;
    public GetLabelFromPool getLabelFromPool;
    #endregion

    #region 加入到创建列表里

    public delegate void PushSpriteIntoCreateContentList(UIExFrameASprite sp);
    public delegate void PushTextureIntoCreateContentList(UITexture sp);
    public delegate void PushLabelIntoCreateContentList(UILabel lb);

    public PushSpriteIntoCreateContentList pushSpriteIntoCreateContentList;
    public PushTextureIntoCreateContentList pushTextureIntoCreateContentList;
    public PushLabelIntoCreateContentList pushLabelIntoCreateContentList;

    #endregion

    #region 资源委托
    public delegate void DestroyLuaObject(object obj);

    public DestroyLuaObject destroyLuaObj;
    #endregion

    #region 读取本地资源相关委托
    public delegate byte[] ReadtesInStreamingAsset(string path);			//读取在streamAsset的assetbundle

    public ReadtesInStreamingAsset readtesInStreamingAsset;				//读取StreamingAssets文件夹里文件
    #endregion

    static ResCommon mInstance = null;

    public static string m_platform_ = string.Empty;

    /// <summary>
    /// Writes straight into mInstance, so the instance must already exist; the instance getter
    /// calls this right after creating it.
    /// </summary>
    public static void BindResDelegate()
    {
        mInstance.getsprite = UILoader.instance.GetSprite;
        mInstance.getAtlas = UILoader.instance.GetAtlas;
        mInstance.findShader = UILoader.instance.FindShader;

        // By default no atlases are loaded and the callback runs immediately.
        mInstance.getAtlases = delegate(List<string> l, voidDelegate d)
        {
            d();
        };

        // The default pools are empty, so callers such as ExUIButton.Create build new objects
        // instead.
        mInstance.getButtonFromPool = delegate()
        {					//从资源池取Button
            return null;
        };
        mInstance.getSpriteFromPool = delegate()
        {					//从资源池取Sprite
            return null;
        };
        mInstance.getLabelFromPool = delegate()
        {					//从资源池取Label
            return null;
        };

        // Default handling loads content at once: sprites initialise their atlas, textures fetch
        // their texture, and labels need nothing.
        mInstance.pushSpriteIntoCreateContentList = delegate(UIExFrameASprite sp)
        {
            sp.InitAtlas();
        };
        mInstance.pushTextureIntoCreateContentList = delegate(UITexture tex)
        {
            tex.GetTexture();
        };
        mInstance.pushLabelIntoCreateContentList = delegate(UILabel lb)
        {
        };

        mInstance.readtesInStreamingAsset = delegate(string path)		//读取StreamingAssets文件夹里文件
        {
            // Resolves under the streaming-assets folder and returns null when the file is missing.
            string p = Application.streamingAssetsPath + "/" + path;
            return File.Exists(p) ? File.ReadAllBytes(p) : null;
        };
        mInstance.getIcon = UILoader.instance.GetIcon;

    }

    public static string GetOsType()
    {
        // A non-empty m_platform_ overrides the result; while it is empty, the answer is android.
        if (!string.IsNullOrEmpty(m_platform_))
        {
            return m_platform_;
        }
        return "android";
    }

    public static ResCommon instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new ResCommon();
				// 最开始instance为空的时候一定绑定一下UILoader，不然使用NGUITexture的时候纹理没办法正确的解析。
                if (GameObject.Find("UI_Resource") == null)
                {
					UILoader.CreateInstance();
                    BindResDelegate();
                }
            }
            // Outside play mode, every access rebinds the defaults while no GUI object is found.
            if (!Application.isPlaying)
            {
                if (GameObject.Find("GUI") == null)
                {
                    BindResDelegate();
                }
            }
            return mInstance;
        }
    }
}
