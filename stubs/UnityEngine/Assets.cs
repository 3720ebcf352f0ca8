// Stand-in for the Unity engine's assets, files and platform services (Material, Shader, Texture,
// TextAsset, Renderer, BoxCollider, Camera, Application, Resources, Debug, AndroidJavaObject) and its
// attributes. Nothing is drawn: materials and textures only carry what this project sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>Gives a shader of that name.</summary>
        public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
    }

    public class Texture : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class Material : Object
    {
        Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
        public Shader shader;
        public int renderQueue = -1;

        public Material(Shader shader) { this.shader = shader ?? throw new ArgumentNullException("shader"); }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            mTextures = new Dictionary<string, Texture>(source.mTextures);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string name, Texture tex) { mTextures[name] = tex; }
        public Texture GetTexture(string name) { Texture t; return mTextures.TryGetValue(name, out t) ? t : null; }
    }

    public class Renderer : Component
    {
        Material mShared;
        bool mOwnCopy;

        public Material sharedMaterial { get { return mShared; } set { mShared = value; mOwnCopy = false; } }

        /// <summary>The first read makes this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!mOwnCopy && mShared != null) { mShared = new Material(mShared); mOwnCopy = true; }
                return mShared;
            }
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size;
    }

    public class Camera : Behaviour { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public static class Application
    {
        public static string dataPath = string.Empty;
        public static string persistentDataPath = string.Empty;
        public static string streamingAssetsPath = string.Empty;
        public static bool isPlaying { get { return true; } }
    }

    public static class Resources
    {
        static Dictionary<string, Object> sAssets = new Dictionary<string, Object>();

        /// <summary>For the host: engine assets (atlases, fonts) are built in code and added under a path.</summary>
        public static void Add(string path, Object asset) { sAssets[path] = asset; }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>An asset added under that path, else a text file under dataPath/Resources.</summary>
        public static Object Load(string path)
        {
            Object asset;
            if (sAssets.TryGetValue(path, out asset)) return asset;
            foreach (string ext in new[] { ".txt", ".json", ".csv", ".bytes" })
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(file))
                {
                    TextAsset text = new TextAsset();
                    text.name = Path.GetFileName(path);
                    text.bytes = File.ReadAllBytes(file);
                    return text;
                }
            }
            return null;
        }

        /// <summary>A file at that path, relative to the folder above dataPath, as a Texture named after it.</summary>
        public static T LoadAssetAtPath<T>(string path) where T : Object
        {
            if (!File.Exists(Path.Combine(Application.dataPath, "..", path))) return null;
            Texture tex = new Texture();
            tex.name = Path.GetFileNameWithoutExtension(path);
            return tex as T;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    /// <summary>The game's Android activity: its assets are the files under streamingAssetsPath.</summary>
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName != "readBytesFromAssets") throw new NotSupportedException(methodName);
            string file = Path.Combine(Application.streamingAssetsPath, (string)args[0]);
            return (T)(object)(File.Exists(file) ? File.ReadAllBytes(file) : null);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject
        {
            if (fieldName != "currentActivity") throw new NotSupportedException(fieldName);
            return (T)new AndroidJavaObject();
        }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
