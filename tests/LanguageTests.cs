/*
 * Checks that LanguageSelection fills a popup list on the first frame with the known languages and
 * the current language. Choosing an item in the popup sets Localization.language.
 */
using UnityEngine;
using Xunit;

/// <summary>LanguageSelection and the Localization CSV.</summary>
public class LanguageTests : HostTest
{
    [Fact]
    public void Popup_ListsTheKnownLanguagesAndChoosingOneSetsTheLanguage()
    {
        GameObject go = new GameObject("language");
        go.transform.parent = root.transform;
        LanguageSelection selection = go.AddComponent<LanguageSelection>();
        Frames(1);
        UIPopupList popup = go.GetComponent<UIPopupList>();
        Assert.Equal(new[] { "English", "Chinese" }, popup.items);
        Assert.Equal(Localization.language, popup.value);
        popup.value = "Chinese";
        Assert.Equal("Chinese", Localization.language);
        popup.value = "English";
        Assert.Equal("English", Localization.language);

        selection.Refresh();
        // Calling Refresh twice must not add duplicate items.
        selection.Refresh();
        Assert.Equal(2, popup.items.Count);
    }
}
