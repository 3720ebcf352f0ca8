// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform, MonoBehaviour)
// and its player loop. Written from this project's calls; nothing is drawn. A host calls
// PlayerLoop.RunFrame once per frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A small object model and player loop: each GameObject holds its Transform as component zero,
    /// Behaviours get Awake and OnEnable when they become active, and RunFrame sends Start, Update
    /// and LateUpdate to them. Unlike Unity, where Destroy waits until the end of the current
    /// frame, Destroy here runs OnDisable and OnDestroy and detaches the object at once, so it
    /// compares equal to null straight after the call.
    /// </summary>
    public class Object
    {
        string mName = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return mName; } set { mName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                for (int i = go.components.Count - 1; i >= 1; --i) Destroy(go.components[i]);
                go.transform.parent = null;
                GameObject.sAll.Remove(go);
                go.transform.destroyed = true;
            }
            Component c = obj as Component;
            if (c != null && !(c is Transform))
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.awoken)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) b.Send("OnDisable");
                    b.Send("OnDestroy");
                }
                c.gameObject.components.Remove(c);
                PlayerLoop.sBehaviours.Remove(b);
            }
            obj.destroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> sAll = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool mActive = true;

        public int layer;
        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActive; } }
        public bool activeInHierarchy
        {
            get { Transform p = transform.parent; return mActive && (p == null || p.gameObject.activeInHierarchy); }
        }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            sAll.Add(this);
        }

        public static GameObject Find(string name)
        {
            return sAll.Find(go => go.name == name && go.activeInHierarchy);
        }

        public void SetActive(bool value)
        {
            if (mActive == value) return;
            List<KeyValuePair<GameObject, bool>> before = new List<KeyValuePair<GameObject, bool>>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                before.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy));
            mActive = value;
            foreach (KeyValuePair<GameObject, bool> it in before)
            {
                bool now = it.Key.activeInHierarchy;
                if (now == it.Value) continue;
                foreach (Component c in it.Key.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null) continue;
                    if (now) b.Wake();
                    else if (b.enabled && b.awoken) b.Send("OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                PlayerLoop.sBehaviours.Add(b);
                if (activeInHierarchy) b.Wake();
            }
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }
        public Component GetComponent(string type)
        {
            return components.Find(c =>
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType) if (t.Name == type) return true;
                return false;
            });
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T) list.Add(c as T);
            foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        /// <summary>Calls the named method, with or without the argument, on every component that has it.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // If no component has the method, nothing is called and nothing is logged here, unlike
            // Unity's default SendMessage, which logs an error when there is no receiver.
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                MethodInfo m = PlayerLoop.FindMethod(c.GetType(), methodName);
                if (m != null) PlayerLoop.Invoke(m, c, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        Transform mParent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set
            {
                // Unity's parent setter keeps the world position by adjusting the local values;
                // this stub only relinks the child lists and leaves localPosition, localRotation
                // and localScale as they were.
                if (mParent != null) mParent.children.Remove(this);
                mParent = value;
                if (value != null) value.children.Add(this);
            }
        }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (awoken && gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Wake()
        {
            if (!awoken) { awoken = true; Send("Awake"); }
            if (enabled) Send("OnEnable");
        }

        internal void Send(string message)
        {
            MethodInfo m = PlayerLoop.FindMethod(GetType(), message);
            if (m != null && m.GetParameters().Length == 0) PlayerLoop.Invoke(m, this, null);
        }
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>The host's frame: Start for new components, then Update, then LateUpdate.</summary>
    public static class PlayerLoop
    {
        internal static List<Behaviour> sBehaviours = new List<Behaviour>();
        static Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The method of that name on the most derived class that declares it, private or not.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo m;
            if (sMethods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
            }
            sMethods[key] = m;
            return m;
        }

        /// <summary>Calls a message, letting the callee's own exception through unwrapped.</summary>
        internal static void Invoke(MethodInfo m, object target, object[] args)
        {
            // An exception from one behaviour's message reaches the caller and ends the rest of
            // that frame's loop, whereas Unity logs it and goes on to the next script.
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            // This is the sum of the deltaTime values passed in, not wall-clock time as in Unity.
            Time.realtimeSinceStartup += deltaTime;
            Run(null);
            Run("Update");
            Run("LateUpdate");
        }

        static void Run(string message)
        {
            foreach (Behaviour b in sBehaviours.ToArray())
            {
                if (b.destroyed || !b.enabled || !b.awoken || !b.gameObject.activeInHierarchy) continue;
                if (message != null) { if (b.started) b.Send(message); }
                else if (!b.started) { b.started = true; b.Send("Start"); }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static int frameCount;
        public static float realtimeSinceStartup;
    }
}
