/*
 * Boots the game by loading two encrypted, compressed assemblies at Start and attaching the
 * xClientProxy type from the second one as a component on this GameObject. loadBuffer picks
 * between a downloaded .new file in persistent data and the copy packaged in Android assets,
 * guided by the flags in dll_status.txt, and then decrypts and inflates it. If anything in that
 * path throws, StartLogic retries with the buffers from loadOriginBuffer. Log writes to debug.log
 * only in debug builds, and only after Start has set m_log_path.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.IO;
using System.Text;
using LitJson;

public class MainStart : MonoBehaviour {
	const uint ENCRYPT_SEED = 2093057; 
	private DataEncrypt m_data_encrypt = new DataEncrypt ();
	private DllStatus _dllStatus;
	public class DllStatus
	{
		public bool Replace;
		public bool Update;
	}
	/// <summary>
	/// The flags are read lazily once; a missing file gives both flags false. SetDllStatus rewrites
	/// the file but not this cached object, so the second loadBuffer call in the same run still
	/// sees the old flags.
	/// </summary>
	DllStatus dllStatus
	{
		get{
			if(_dllStatus == null )
			{
				string donwloadPath = GetWritablePath("dll_status.txt");
				if (File.Exists (donwloadPath)) {
					_dllStatus = JsonMapper.ToObject<DllStatus> (File.ReadAllText (GetWritablePath("dll_status.txt")));
				} else {
					_dllStatus = new DllStatus();
				}
			}
			return _dllStatus;
		}
	}
	/// <summary>
	/// Overwrites dll_status.txt with the given flags as LitJson JSON.
	/// </summary>
	void SetDllStatus(bool replace , bool update)
	{
		DllStatus status = new DllStatus ();
		status.Replace = replace;
		status.Update = update;
		StringBuilder sb = new StringBuilder ();
		JsonWriter writer = new JsonWriter (sb);
		JsonMapper.ToJson (status , writer);
		File.WriteAllText (GetWritablePath("dll_status.txt") , sb.ToString());
	}
	void Start ()
	{
		// Set before StartLogic so that Log knows where to create debug.log. An empty name yields
		// the persistent data folder with a trailing slash.
		m_log_path = GetWritablePath (string.Empty);

		StartLogic ();
	}

	/// <summary>
	/// Prefers a downloaded copy in persistent data and falls back to the streamingAssets path when
	/// none exists.
	/// </summary>
	public static string GetDownStreamPath(string url)
	{
		string destpath = GetWritablePath (url);
		
		if (File.Exists (destpath)) {
			return destpath;
		}
		
		return GetReadOnlyPath (url);
	}
	public static string GetWritablePath (string url)
	{
		StringBuilder path = new StringBuilder ();
		path.Append (Application.persistentDataPath);
		path.Append ("/");
		path.Append (url);
		return path.ToString ();
	}
	public static string GetReadOnlyPath (string url)
	{
		StringBuilder path = new StringBuilder ();
		path.Append (Application.streamingAssetsPath);
		path.Append ("/");
		path.Append (url);
		return path.ToString ();
	}
	/// <summary>
	/// Calls a readBytesFromAssets Java method on the current Unity Android activity.
	/// </summary>
	public static byte[] readBytesFromAssets(string path)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
		byte[] retbyte = jo.Call<byte[]>("readBytesFromAssets",new object[]{path});
		return retbyte;
	}
	public void StartLogic()
	{
		try
		{		
			// The base assembly is loaded before the exe assembly, and only the exe assembly is
			// searched for xClientProxy.
			byte[] assbuf = loadBuffer("x3dLogic_base.bytes");
			Assembly ass = Assembly.Load(assbuf);

			assbuf = loadBuffer("x3dLogic_exe.bytes");
			ass = Assembly.Load(assbuf);

			Type type = ass.GetType("xClientProxy");
			gameObject.AddComponent(type);
			Log("StartLogic clientproxy addcomponent");
			assbuf = null;
			ass = null;
		}
		catch(Exception ex)
		{
			// This retry reads both files through loadOriginBuffer, bypassing the downloaded .new
			// files and dll_status.
			Debug.LogError(string.Format("Load assembly failed; error: {0}", ex));
			try
			{
				byte[] assbuf = loadOriginBuffer("x3dLogic_base.bytes");
				Assembly ass = Assembly.Load(assbuf);
				
				assbuf = loadOriginBuffer("x3dLogic_exe.bytes");
				ass = Assembly.Load(assbuf);
				
				Type type = ass.GetType("xClientProxy");
				gameObject.AddComponent(type);
				Log("StartLogic clientproxy addcomponent");
				assbuf = null;
				ass = null;
			}
			catch(Exception ex1)
			{
				Debug.LogError(string.Format("Load assembly failed; error: {0}", ex1));
				Log(string.Format("Load assembly failed; error: {0}", ex1));
			}
		}
	}
	
	byte[] loadBuffer(string dll_name = "")
	{
		string donwloadPath = GetWritablePath("misc/android/" + dll_name + ".new");
		
		byte[] buffer;
		// The downloaded file is used only when exactly one flag is set. For example, Replace=true
		// and Update=false with the file present loads it, then resets both flags, so the next
		// launch uses the packaged copy. Update=true alone keeps using the download on every
		// launch.
		if((dllStatus.Replace && !dllStatus.Update) || (!dllStatus.Replace && dllStatus.Update))
		{
			if(File.Exists(donwloadPath) )
			{
				buffer = File.ReadAllBytes(donwloadPath);
				if(dllStatus.Replace)
				{
					SetDllStatus(false , false);
				}
			}
			else{
				buffer = loadOriginBuffer (dll_name);
			}
		}
		else
		{
			buffer = loadOriginBuffer(dll_name);
		}
		// The buffer is decrypted in place with the fixed seed before inflating.
		m_data_encrypt.DecryptHashTableData (ref buffer, ENCRYPT_SEED);
		byte[] buffer1 = new byte[buffer.Length * 10]; // 在这里使用10倍生成临时dll.bytes的大小,根据不同的dll进行调整
		int len = DataDeflate.Inflate (buffer, buffer.Length, buffer1, buffer1.Length);
		if(len == -1) // NOTE: inflate dll file error
		{
			Debug.LogError ("Inflate dll error");
			Log ("Inflate dll error ");
		}

		return buffer1;
	}
	byte[] loadOriginBuffer(string dll_name = "")
	{
		string androiddllpath = "misc/android/" + dll_name;

		byte[] buffer = readBytesFromAssets (androiddllpath);
		if (buffer == null)
			Log ("loadOriginBuffer buffer is null");
		
		return buffer;
	}
	/// <summary>
	/// The first call that passes both early returns deletes any old debug.log and opens a new one
	/// that others can read while it is being written. Each line is flushed immediately.
	/// </summary>
	static void Log(string log)
	{
		if (!Debug.isDebugBuild)
			return;
		
		if (string.IsNullOrEmpty (m_game_log_path)) {
			if (string.IsNullOrEmpty (m_log_path))
				return;
			m_game_log_path = Path.Combine (m_log_path, "debug.log"); 
			m_game_log_path =  m_game_log_path.Replace ('\\', '/');
			
			if (File.Exists (m_game_log_path)) {
				try {
					File.Delete (m_game_log_path);
				} catch (System.Exception exc) {
					Debug.LogError (exc);
				}
			}
			
			m_fileStream = new FileStream (m_game_log_path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			m_streamWriter = new StreamWriter (m_fileStream);
		}
		
		if (m_streamWriter != null) {
			m_streamWriter.WriteLine (log);
			m_streamWriter.Flush ();
		}
	}
	private static string m_log_path;
	private static string m_game_log_path;
	private static FileStream m_fileStream;
	private static StreamWriter m_streamWriter;
	
}
