using UnityEngine;

/// <summary>
/// Trivial script that changes the language to whatever's on the popup list when it's changed.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour {

	UIPopupList mList;

	/// <summary>
	/// Items are filled in Awake, so the popup already holds the languages when other components
	/// read it in Start.
	/// </summary>
	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
        Refresh();
	}

    /// <summary>
    /// The change handler is added in Start, after Refresh has set the value in Awake, so the
    /// initial fill does not set the language again.
    /// </summary>
    void Start()
    {
        EventDelegate.Add(mList.onChange, delegate() { Localization.language = UIPopupList.current.value; });
    }

    static EventDelegate.Callback cl;

	/// <summary>
	/// Refresh the language popup list.
	/// </summary>

	public void Refresh ()
	{
		// Skipped until Localization has known languages. The list is cleared first so that
		// calling it again does not duplicate entries.
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			mList.value = Localization.language;
		}
	}
}
