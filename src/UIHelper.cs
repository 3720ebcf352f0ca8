/*
 * Static hub for the UI code's logging, Lua access and debug switches. Host code assigns the log
 * delegates and the Lua delegates. Log falls back to Unity's console when no delegate is set,
 * while the other log methods drop the message. It also exposes the UI camera's debug flag, the
 * last touch position and a caller chain built from the managed stack trace.
 */
using UnityEngine;
using System;
using System.Diagnostics;


public class UIHelper{
    public delegate void QLog(string log,params object[] args);
    public static DoLuaString doLuaString;

    public delegate object[] CallLuaFunction(object lf, params object[] args);

    public delegate object[] DoLuaString(string str);

    public static CallLuaFunction callLuaFunction;

    public static bool createContent = false;

    public static QLog log = null;

    public static QLog logError = null;

    public static QLog logWarning = null;

    public delegate void QIfLog(string log, params object[] args);

    public static QLog logDebug = null;
    [DoNotToLua]
    public static Camera uiCamera = null;
    [DoNotToLua]
    public static QIfLog ifLog = null;

    public static bool openInterceptChar = false;

    public static bool openUIProfiler = false;

    public static bool openDetailProfiler = false;

    public static bool openPanelProfiler = false;

    public static bool openUIRectProfiler = false;

    public static bool openUIRichLabelProfiler = false;

    public static bool closeBitmap = false;

    public static bool openUITraceEvent = false;
    [DoNotToLua]
    public static int version = 38074;
    public static void Log(string log, params object[] args)
    {
        if (UIHelper.log != null)
        {
            UIHelper.log(log, args);
        }
        else
        {
            // The message goes through string.Format only when args are given, so a message with
            // a literal brace and no args is shown as it is.
            UnityEngine.Debug.Log(args.Length > 0 ? string.Format(log, args) : log);
        }
    }

    public static bool debugCamera
    {
        // Without a camera or a UICamera on it, the getter gives false and the setter does
        // nothing.
        get
        {
            if (uiCamera != null && uiCamera.GetComponent<UICamera>() != null)
            {
                return uiCamera.GetComponent<UICamera>().debug;
            }
            return false;
        }
        set
        {
            if (uiCamera != null && uiCamera.GetComponent<UICamera>() != null)
            {
                uiCamera.GetComponent<UICamera>().debug = value;
            }
        }

    }

    public static void IfLog(string log, params object[] args)
    {
        // Unlike Log, these methods have no fallback: a null delegate discards the message.
        if (ifLog != null)
        {
            ifLog(log, args);
        }
    }

    public static void LogWarning(string log, params object[] args)
    {
        if (logWarning != null)
        {
            logWarning(log, args);
        }
    }

    public static void LogError(string log, params object[] args)
    {
        if (logError != null)
        {
            logError(log, args);
        }
    }

    public static void LogDebug(string log, params object[] args)
    {
        if (logDebug != null)
        {
            logDebug(log, args);
        }
    }
    public static Vector2 GetLastTouchPosition()
    {
        return UICamera.lastEventPosition;
    }

    public static string GetStackTraceModelName()
    {
        StackTrace st = new StackTrace();
        StackFrame[] sfs = st.GetFrames();
        string ignoreFunc = "ResponseWrite,ResponseWriteError,";
        string head = string.Empty;
        string name = string.Empty;
        // Starting at 1 skips this method's own frame, and the loop stops at the first frame
        // without an IL offset.
        for (int i = 1; i < sfs.Length; ++i)
        {
            if (sfs[i].GetILOffset() == -1) break;
            name = sfs[i].GetMethod().Name;
            // Contains is a substring test on the list, so a method whose name is part of either
            // listed name is skipped too.
            if (ignoreFunc.Contains(name)) continue;
            // Each name is prepended, so the outermost caller ends up first: frames B then A give
            // "A()->B()->".
            head = name + "()->" + head;
        }
        st = null;
        sfs = null;
        name  = null;
        ignoreFunc = null;
        // Trailing dashes and angle brackets are trimmed: "A()->B()->" becomes "A()->B()".
        return head.TrimEnd(new char[] {'-','>'});
    }

    public static void PrintLuaStack()
    {
        // Runs a Lua chunk that passes debug.traceback() to a Lua function named loginfo.
        LuaScriptMgr.Instance.DoString("loginfo(debug.traceback())");

    }

    public static void ErrorShowWindow(string errString)
    {
        Log(errString);
    }

    public static void BeginSample(string content, string name = "")
    {
        if (UIHelper.openUIProfiler)
        {
        }
    }
    public static void EndSample()
    {
        if (UIHelper.openUIProfiler)
        {
        }
    }
	private static GameObject uiRoot = null;
}
