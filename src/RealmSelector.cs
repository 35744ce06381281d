/*
 * Manages the realm selection panel: which realm buttons can be pressed, which one is marked
 * selected and which preview sprite is shown. Awake and OnEnable both reset to Noobland, make
 * every button interactable, then call UpdateRealms for Normal mode. UpdateRealms reloads progress
 * from DataManager, selects realms[0] and enables buttons only up to the furthest unlocked realm.
 * SetRealm shows the chosen realm's marker and hides the rest. SwitchPreview changes the sprite
 * only while realmSelected is false, so once SetRealm has run, previews requested by
 * RealmSelectButton have no effect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RealmSelector : MonoBehaviour
{
	
    public Realm CurrentSelectedRealm;
    public GameObject RealmPreview;
    public Sprite NooblandPreview;
    public Sprite TrollmeriaPreview;
    public Sprite PunsylvaniaPreview;
    public List<RealmValue> realms;
    public CustomButton Button;
    bool realmSelected; //Is false when the player is navigating through the UI and doesn't select any but the cursor is over it.
    DataManager Data;
  
    // Use this for initialization
    void Awake ()
    {
        CurrentSelectedRealm = Realm.Noobland;
        Data = FindObjectOfType<DataManager>();
        foreach (RealmValue g in realms)
        {
            g.GetComponent<RealmSelectButton>().interactable = true;
        }

        UpdateRealms(GameMode.Normal);
    }

    /// <summary>
    /// Runs on every re-enable, and also after Awake on first activation, so the panel returns to
    /// Noobland and Normal progress each time it is shown.
    /// </summary>
    void OnEnable()
    {
        CurrentSelectedRealm = Realm.Noobland;
        Data = FindObjectOfType<DataManager>();
        foreach (RealmValue g in realms)
        {
            g.GetComponent<RealmSelectButton>().interactable = true;
        }

        UpdateRealms(GameMode.Normal);
    }

    //Checks the realm furthest unlocked by the player and update UI.
    public void UpdateRealms(GameMode gm)
    {
        // ReadData must run before FurthestUnlockedRealm is read, so the value reflects the given
        // mode's progress.
        Data.LevelProperties.ReadData(gm);
        Realm furthest = Data.LevelProperties.FurthestUnlockedRealm;
        // Selecting realms[0] resets CurrentSelectedRealm, marker and preview on each mode change;
        // the list order decides which realm that is.
        SetRealm(realms[0]);
        switch (furthest)
        {
            // With nothing unlocked, the interactable flags keep their previous values, such as
            // all true right after Awake or OnEnable.
            case Realm.None:
            
                break;
            case Realm.Noobland:
                // Buttons are found by ThisRealm, not list position, so each of the three realms
                // needs an entry in realms.
                realms.Find(x => x.ThisRealm == Realm.Noobland).GetComponent<RealmSelectButton>().interactable = true;
                realms.Find(x => x.ThisRealm == Realm.Trollmeria).GetComponent<RealmSelectButton>().interactable = false;
                realms.Find(x => x.ThisRealm == Realm.Punsylvania).GetComponent<RealmSelectButton>().interactable = false;
                break;
            case Realm.Trollmeria:
                realms.Find(x => x.ThisRealm == Realm.Noobland).GetComponent<RealmSelectButton>().interactable = true;
                realms.Find(x => x.ThisRealm == Realm.Trollmeria).GetComponent<RealmSelectButton>().interactable = true;
                realms.Find(x => x.ThisRealm == Realm.Punsylvania).GetComponent<RealmSelectButton>().interactable = false;
                break;
            case Realm.Punsylvania:
                realms.Find(x => x.ThisRealm == Realm.Noobland).GetComponent<RealmSelectButton>().interactable = true;
                realms.Find(x => x.ThisRealm == Realm.Trollmeria).GetComponent<RealmSelectButton>().interactable = true;
                realms.Find(x => x.ThisRealm == Realm.Punsylvania).GetComponent<RealmSelectButton>().interactable = true;
                break;
        }
    }

    //Set the current realm and disable the others.
    public void SetRealm(RealmValue realm)
    {
        CurrentSelectedRealm = realm.ThisRealm;
        // Cleared so the SwitchPreview call below always updates the sprite, then set afterwards
        // so later preview requests are ignored.
        realmSelected = false;
        realm.SelectedGO.SetActive(true);
        // Entries are compared by reference; every other entry's marker is hidden, leaving only
        // the chosen one visible.
        var toDisable = realms.ToList().Where(r => r != realm);
        foreach (RealmValue r in toDisable)
        {
            r.SelectedGO.SetActive(false);
        }
        SwitchPreview(realm);
        realmSelected = true;
        // The confirm button becomes usable once any realm has been set.
        Button.interactable = true;
    }

    public void SwitchPreview(RealmValue realm)
    {
        if (realmSelected)
            return;

        switch (realm.ThisRealm)
        {
            case Realm.Noobland:
                RealmPreview.GetComponent<Image>().sprite = NooblandPreview;
                break;
            case Realm.Trollmeria:
                RealmPreview.GetComponent<Image>().sprite = TrollmeriaPreview;
                break;
            case Realm.Punsylvania:
                RealmPreview.GetComponent<Image>().sprite = PunsylvaniaPreview;
                break;
            case Realm.None:
                break;
        }
    }
}
