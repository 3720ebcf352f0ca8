// Stand-in for NGUI's input and interaction parts as this project's customised NGUI offers them
// (UICamera, UIEventListener, UIDragScrollView, UIAnchor, UIPopupList, EventDelegate, Localization).
// There is no input device: a host delivers events with UICamera.Notify.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static Vector2 lastEventPosition;
    public bool debug;

    /// <summary>Sends the event (OnPress, OnClick, OnDragStart, OnDrag) to the components of an active object.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj);
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

/// <summary>Marks a widget whose drags scroll the view around it.</summary>
public class UIDragScrollView : MonoBehaviour { }

public class UIAnchor : MonoBehaviour { }

public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;

    public EventDelegate(Callback callback) { mCallback = callback; }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        EventDelegate d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.mCallback();
    }
}

public class UIPopupList : MonoBehaviour
{
    string mSelected;

    /// <summary>The list whose onChange is running.</summary>
    public static UIPopupList current;
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public string value
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            mSelected = value;
            UIPopupList old = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = old;
        }
    }
}

public static class Localization
{
    static string[] mLanguages;
    static string mLanguage;

    /// <summary>The columns after KEY in the header row of the Localization text resource.</summary>
    public static string[] knownLanguages
    {
        get
        {
            if (mLanguages == null)
            {
                TextAsset csv = Resources.Load<TextAsset>("Localization");
                string[] header = csv != null ? csv.text.Split('\n')[0].Trim().Split(',') : new string[0];
                if (header.Length > 1 && header[0] == "KEY") mLanguages = header.Skip(1).Select(s => s.Trim()).ToArray();
            }
            return mLanguages;
        }
    }

    /// <summary>The first known language until one is set.</summary>
    public static string language
    {
        get
        {
            if (mLanguage == null && knownLanguages != null) mLanguage = knownLanguages[0];
            return mLanguage;
        }
        set { mLanguage = value; }
    }
}
