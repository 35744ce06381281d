/*
 * Mode-select button that rewrites the title and description texts while highlighted. A Hardcore
 * button becomes interactable only once Punsylvania's Normal-mode main path is complete.
 */
using UnityEngine;

public class GameModeButton : MonoBehaviour
{
    CustomButton custom;
    public GameObject TitleText;
    public GameObject DescriptionText;
    public string TitleString;
    public string DescriptionString;
    public bool IsSelected;
    public GameMode GM;
    void OnEnable()
    {
        custom = GetComponent<CustomButton>();
        // Re-checks on every enable, so finishing the path later unlocks the button; nothing here
        // sets it back to false.
        if (GM == GameMode.Hardcore)
        {
            if (DataManager.Instance.VerifyMainPathComplete(Realm.Punsylvania, GameMode.Normal))
            {
                custom.interactable = true;
            }
        }
    }
    void Start()
    {
        custom = GetComponent<CustomButton>();
        if (GM == GameMode.Hardcore)
        {
            // Normal-mode level data is loaded first so that the completion check below reads it.
            DataManager.Instance.LoadLevelsData(GameMode.Normal);
            if (DataManager.Instance.VerifyMainPathComplete(Realm.Punsylvania, GameMode.Normal))
            {
                custom.interactable = true;
            }
        }
    }
    void Update()
    {
        if (custom.IsHighlighted())
        {
            if (!IsSelected)
            {
                UpdateInfo();
            }
        }
        else
        {
            // Cleared when the highlight ends so the next highlight refreshes the texts.
            IsSelected = false;
        }
    }
    public void UpdateInfo()
    {
        TitleText.GetComponent<TextLanguage>().LanguageKey = TitleString;
        TitleText.GetComponent<TextLanguage>().ChangeText();
        DescriptionText.GetComponent<TextLanguage>().LanguageKey = DescriptionString;
        DescriptionText.GetComponent<TextLanguage>().ChangeText();
    }
}
