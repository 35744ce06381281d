/*
 * Fills a UI Dropdown with localized game-mode names and passes each selection to the
 * RealmSelector, so the realm buttons follow that mode's progress. Start builds the options,
 * starts on Normal at index 0, then finds the RealmSelector that ChangeGameMode calls afterwards.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameModeDropdown : MonoBehaviour
{

    public Dropdown Dropdown { get; set; }
    public RectTransform itemRectTr;
    public GameMode CurrentSelectedGameMode { get; private set; }
    public RealmSelector RealmSelector;

    // Use this for initialization
    void Start ()
    {
        Dropdown = GetComponent<Dropdown>();
        Dropdown.onValueChanged.AddListener(ChangeGameMode);
        AddOptions();
        CurrentSelectedGameMode = GameMode.Normal;
        Dropdown.value = 0;
        UniversalInputModule module = FindObjectOfType<UniversalInputModule>();
        RealmSelector = FindObjectOfType<RealmSelector>();
    }

    void ChangeGameMode(int value)
    {
        // Option indices are shifted by one into enum values: option 0 becomes GameMode value 1.
        // This lines up only while None is the skipped value and the listed modes keep enum order.
        CurrentSelectedGameMode = (GameMode)(value + 1);
        RealmSelector.UpdateRealms(CurrentSelectedGameMode);
    }

    void NavigationBlocked()
    {

    }


    void AddOptions()
    {
        foreach (GameMode gm in Enum.GetValues(typeof(GameMode)))
        {
            if (gm == GameMode.None)
                continue;

            // The label key is built from the enum name; for example, Hardcore gives
            // "lblHardcoreGameMode".
            string localizationString = "lbl" + gm.ToString() + "GameMode";
            // Hardcore is offered only after the Punsylvania main path is complete.
            if(gm == GameMode.Hardcore && !DataManager.Instance.VerifyMainPathComplete(Realm.Punsylvania))
                continue;

            Dropdown.options.Add(new Dropdown.OptionData(LocalizationText.GetText(localizationString)));
        }

        float x = Dropdown.template.sizeDelta.x;
        float y = itemRectTr.sizeDelta.y;
        int realmCount = (Dropdown.options.Count);
        Dropdown.RefreshShownValue();
    }
}
