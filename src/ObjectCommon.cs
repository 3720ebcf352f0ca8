/*
 * Static helpers that find objects and components by name under a root GameObject. Most child
 * lookups go through GetChild, which searches the whole hierarchy including inactive objects, then
 * read a component from the match. They return null when the root, the name, the object or the
 * component is missing. GetControl gathers several components in one call, and GetParentGameObject
 * searches upward instead. The path properties return fixed prefixes for object, character and
 * animation assets.
 */
using UnityEngine;
using LuaInterface;
using System.Collections.Generic;

public class ObjectCommon
{

    /// <summary>
    /// ObjectAssetPath and ObjectAnimationAssetPath return the same prefix, so object animations
    /// load from the same folder as objects.
    /// </summary>
    public static string ObjectAssetPath { get { return "Data/object/"; } }
    public static string PlayerAssetPath { get { return "Data/character/"; } }

    public static string ObjectAnimationAssetPath { get { return "Data/object/"; } }
    public static string PlayerAnimationAssetPath { get { return "Data/character/animation/"; } }	//人物animtion

    static List<object> resultList = new List<object>();

    /// <summary>
    /// Depth-first search that includes inactive objects and the root itself; the first name match
    /// wins. The includeSelf flag has no effect.
    /// </summary>
    public static GameObject GetChild(GameObject go, string name, bool includeSelf = false)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }
        Transform[] trans = go.GetComponentsInChildren<Transform>(true);
        Transform tran = null;
        for (int i = 0, imax = trans.Length; i < imax; ++i)
        {
            tran = trans[i];
            // The match is exact and case-sensitive, so "Btn" does not find a child named "btn".
            if (tran != null && tran.name.Equals(name))
            {
                return tran.gameObject;
            }
        }
        return null;
    }

    public static UIRichlabel GetChildRichLabel(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if (obj != null)
        {
            // The as-cast yields null when the named object exists but has no UIRichlabel, so
            // callers get the same result as for a missing child.
            return obj.GetComponent(typeof(UIRichlabel)) as UIRichlabel;
        }
        return null;
    }

    public static UIAnchor GetAnchor(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        // Reads UIAnchor from go itself; name is only checked for being non-empty.
        return go.GetComponent("UIAnchor") as UIAnchor;
    }

    public static UILabel GetChildUILabel(GameObject go, string name)
    {
        if(go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if(obj!=null)
        {
            return obj.GetComponent(typeof(UILabel)) as UILabel;
        }
        return null;
    }

    public static ExUIButton GetChildUIButton(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if (obj != null)
        {
            return obj.GetComponent(typeof(ExUIButton)) as ExUIButton;
        }
        return null;
    }

    public static UIExFrameASprite GetChildUISprite(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if (obj != null)
        {
            return obj.GetComponent(typeof(UIExFrameASprite)) as UIExFrameASprite;
        }
        return null;
    }
    /// <summary>
    /// Generic form of the typed getters above. The Component constraint is what lets it return
    /// null on the early exits.
    /// </summary>
    public static T GetChildComponent<T>(GameObject go, string name)
    where T : Component
    {

      

        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if (obj != null)
        {
            return obj.GetComponent<T>();
        }
        return null;
    }

    /// <summary>
    /// Finds an existing named child and never creates one. It returns the child's UISprite, adding
    /// a new UISprite only when the child has none. A missing child gives null.
    /// </summary>
    public static UISprite AddSlicedSpriteComponent(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject obj = GetChild(go, name);
        if (obj != null)
        {
            UISprite sp = obj.GetComponent<UISprite>();
            if (sp == null)
            {
                return obj.AddComponent<UISprite>();
            }
            else
            {
                return sp;
            }
        }
        return null;
    }

    /// <summary>
    /// A null object is ignored instead of throwing.
    /// </summary>
    public static void SetActive(GameObject gobj, bool active)
    {
        if (gobj == null)
        {
            return;
        }
        gobj.SetActive(active);
    }

    public static void SetObjectAndChildrenLayer(GameObject gObj, int layer)
    {
        if (gObj == null)
        {
            return;
        }
        // The search includes inactive objects and gObj itself, so hidden descendants and the root
        // also get the new layer.
        Transform[] tran = gObj.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < tran.Length; i++)
        {
            tran[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Arguments come in pairs: a child name, then a component type name. If any pair fails the
    /// result is empty, never partial. An odd count throws on the missing last item.
    /// </summary>
    public static object[] GetControl(GameObject obj, params object[] args)
    {
        // The list is shared across calls, so it is rebuilt each time and a copy is returned.
        resultList.Clear();
		GameObject tempGo = null;
        string tempName = string.Empty;
        string tempComponet = string.Empty;
        for (int i = 0; i < args.Length; i += 2)
        {
            // ToString is called on every argument, so a null entry throws instead of counting as
            // a failed lookup.
            tempName = args[i].ToString();
            tempComponet = args[i + 1].ToString();
            tempGo = GetChild(obj, tempName);
            if (tempGo == null)
            {
                resultList.Clear();
                UIHelper.Log("Can't find Obj:" + tempName);
                break;
            }
            
            // The type is resolved by its name, for example "UILabel". A name that matches no
            // component on the object gives null and empties the result, exactly like a missing
            // component.
            Component temp = tempGo.GetComponent(tempComponet);
            if (temp != null)
            {
                resultList.Add(temp);
            }
            else
            {
                resultList.Clear();
                UIHelper.Log("Can't find " + tempComponet + " int " + tempName);
                break;
            }
        }
        return resultList.ToArray();
    }

    /// <summary>
    /// Searches ancestors only, nearest first, and never the object itself.
    /// </summary>
    public static GameObject GetParentGameObject(GameObject childObj,string name)
    {
        if(childObj == null)
        {
            return null;
        }
        Transform parentTrans = childObj.transform.parent;
        while (parentTrans != null)
        {
            // The comparison is exact. A name matching no ancestor walks up to the scene root and
            // returns null.
            if(parentTrans.name == name)
            {
                return parentTrans.gameObject;
            }
            else
            {
                parentTrans = parentTrans.parent;
            }
        }
        return null;
    }
}
