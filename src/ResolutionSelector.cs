/*
 * Fills a resolution dropdown with the preset sizes up to the largest the display reports. It
 * preselects the saved or detected entry, and applies the player's pick with Screen.SetResolution
 * while saving its height to Prefs. Option indices equal the indices of the width, height and
 * label tables, which is how a choice maps back to a size. Each frame it compares its child count
 * with the count taken in Awake, and while there are extra children it turns off navigation on
 * whichever menu manager is in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResolutionSelector : MonoBehaviour, ISubmitHandler
{
    public Dropdown dropdown;
    public bool IsDropdownOpen { get; set; }
    int children;
    MenuManager menuManager;
    LevelMenuManager levelMenuManager;

    /// <summary>
    /// The three tables are parallel: entry i of widths, heights and labels is the same size, and
    /// heights ascend, which the searches in Awake rely on.
    /// </summary>
    readonly int[] resolutionsWidth = { 1024, 1152, 1280, 1366, 1600, 1920, 2560, 3840 };
    readonly int[] resolutionsHeight = { 576, 648, 720, 768, 900, 1080, 1440, 2160 };

    readonly string[] resolutionsString =
        {"1024×576", "1152×648", "1280×720", "1366×768", "1600×900", "1920×1080", "2560×1440", "3840×2160"};

    void Awake()
    {
        var index = 0;
        // Taken from the last reported mode. Example: if that height is 1080, the exact-match
        // branch lists six options, 1024×576 through 1920×1080.
        var currentScreenHeight = Screen.resolutions.Last().height;
        if (resolutionsHeight.ToList().Exists(x => x == currentScreenHeight))
        {
            var indexHeight = resolutionsHeight.ToList().FindIndex(x => x == currentScreenHeight);
            var options = new List<string>();
            for (var i = 0; i < resolutionsHeight.Count(); i++)
            {
                if (i <= indexHeight)
                {
                    options.Add(resolutionsString[i]);
                }
            }

            // AddOptions appends, so option indices line up with the tables only if the dropdown
            // starts with no options.
            dropdown.AddOptions(options);
        }
        else
        {
            // The height is not a preset, so the nearest smaller preset is used, or the smallest
            // preset when none is smaller. Example: a
            // 1200-high display stops at 1440 (index 6) and takes 1080 instead.
            for (var i = 0; i < resolutionsHeight.Length; i++)
            {
                if (resolutionsHeight[i] >= currentScreenHeight)
                {
                    currentScreenHeight = resolutionsHeight[Math.Max(i - 1, 0)];
                    break;
                }
            }
            if (currentScreenHeight > resolutionsHeight.Last())
                currentScreenHeight = resolutionsHeight.Last();
            var indexHeight = resolutionsHeight.ToList().FindIndex(x => x == currentScreenHeight);
            var options = new List<string>();
            for (var i = 0; i < resolutionsHeight.Count(); i++)
            {
                if (i <= indexHeight)
                {
                    options.Add(resolutionsString[i]);
                }
            }

            dropdown.AddOptions(options);
        }

        // Zero means no height has been saved, so the detected preset is preselected. Otherwise
        // the saved height is looked up, e.g. 720 gives index 2.
        if (Prefs.Instance.ResolutionHeight == 0)
        {
            index = resolutionsHeight.ToList().FindIndex(h => h == currentScreenHeight);
        }
        else
        {
            var screenHeight = Prefs.Instance.ResolutionHeight;
            index = resolutionsHeight.ToList().FindIndex(h => h == screenHeight);
        }

        // Set here, before OnEnable adds the listener, so preselecting neither calls
        // SelectResolution nor changes the screen.
        dropdown.value = index;
        // Baseline child count while closed; Update treats any extra child as the cue to block
        // menu navigation.
        children = transform.childCount;
        menuManager = FindObjectOfType<MenuManager>();
        levelMenuManager = FindObjectOfType<LevelMenuManager>();
    }

    void Update()
    {
        // The main menu path uses MenuManager; when none is found, the scene's LevelMenuManager is
        // used instead.
        if (menuManager != null)
        {
            if (transform.childCount > children)
            {
                if (menuManager.CanNavigate)
                    menuManager.CanNavigate = false;
            }

            if (transform.childCount <= children)
            {
                if (!menuManager.CanNavigate)
                    menuManager.CanNavigate = true;
            }
        }
        else
        {
            if (transform.childCount > children)
            {
                if (levelMenuManager.CanNavigate)
                    levelMenuManager.CanNavigate = false;
            }

            if (transform.childCount <= children)
            {
                if (!levelMenuManager.CanNavigate)
                    levelMenuManager.CanNavigate = true;
            }
        }
    }

    void OnEnable()
    {
        dropdown.onValueChanged.AddListener(SelectResolution);
    }

    void OnDisable()
    {
        dropdown.onValueChanged.RemoveAllListeners();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        IsDropdownOpen = true;
    }

    /// <summary>
    /// While enabled, and when the value was not already 0, this goes through onValueChanged and so
    /// also applies 1024×576.
    /// </summary>
    public void HighlightFirstOption()
    {
        dropdown.value = 0;
    }
    public void SelectResolution(int index)
    {
        var height = resolutionsHeight[index];
        var width = resolutionsWidth[index];
        IsDropdownOpen = false;
        Prefs.Instance.ResolutionHeight = height;
        // Keeps the current full-screen mode. Only the height is saved, and Awake maps it back to
        // an index.
        Screen.SetResolution(width, height, Screen.fullScreen);
    }
}
