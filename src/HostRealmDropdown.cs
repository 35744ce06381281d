/*
 * Lists the realms the player has unlocked in a host dropdown and records the chosen realm plus
 * the highest level number allowed in it. AddOptions adds every realm up to FurthestUnlockedRealm
 * and grows the template to fit. ChangeRealm maps the chosen index back to a Realm and, for
 * indices above 0, fetches the main path's max unlocked level. LevelInputField reads RealmMaxLevel
 * and the dropdown value to clamp its entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class HostRealmDropdown : MonoBehaviour
{	
    public Dropdown Dropdown { get; set; }
	public RectTransform itemRectTr;
	public Realm CurrentSelectedRealm { get; private set; }
    public int RealmMaxLevel { get; private set; } //Max level the player can access of selected realm.

    // Use this for initialization
    void Start ()
    {
        Dropdown = GetComponent<Dropdown>();
		Dropdown.onValueChanged.AddListener (ChangeRealm);
		AddOptions ();
        CurrentSelectedRealm = Realm.None;
	}

	void ChangeRealm(int value){
        // Index 0 is read as no realm and index n as Realm value n-1; for example, index 2 gives
        // Realm value 1.
        CurrentSelectedRealm = value == 0 ? Realm.None : (Realm)(value - 1);
        // RealmMaxLevel is refreshed only for indices above 0; at index 0 the old value stays, and
        // LevelInputField returns 1 instead.
        if (value > 0)
            RealmMaxLevel = DataManager.Instance.LevelProperties.GetRealmMainPathMaxUnlockedLevel(CurrentSelectedRealm) + 1; // ids count from 0, the level field from 1
	}

	void AddOptions(){
		Realm currentRealm = DataManager.Instance.LevelProperties.FurthestUnlockedRealm;

        // Each case adds all realms up to and including the furthest one; None or any other value
        // adds nothing.
        switch (currentRealm)
        {
            case Realm.Noobland:
                Dropdown.options.Add (new Dropdown.OptionData ("Noobland"));
                break;
            case Realm.Trollmeria:
                Dropdown.options.Add(new Dropdown.OptionData("Noobland"));
                Dropdown.options.Add(new Dropdown.OptionData("Trollmeria"));
                break;
            case Realm.Punsylvania:
                Dropdown.options.Add(new Dropdown.OptionData("Noobland"));
                Dropdown.options.Add(new Dropdown.OptionData("Trollmeria"));
                Dropdown.options.Add(new Dropdown.OptionData("Punsylvania"));
                break;
        }

		float x = Dropdown.template.sizeDelta.x;
		float y = itemRectTr.sizeDelta.y;
		// One item height per option plus one spare; for example, three realms with 30-unit items
		// give 120.
		int realmCount = (Dropdown.options.Count + 1);
		Dropdown.template.sizeDelta = new Vector2(x,y * realmCount);
	}
}
