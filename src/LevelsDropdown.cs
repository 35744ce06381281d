/*
 * Builds a dropdown of the unlocked levels, and their unlocked branches, for the realm chosen in
 * RealmSelector. A parallel Levels list lets an option index map straight to its LevelBase.
 * ResetOptions clears and rebuilds both lists when the realm changes, then returns the selection
 * to index 0. ChangeLevel stores the picked entry as CurrentSelectedLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelsDropdown : MonoBehaviour
{
    public Dropdown Dropdown { get; set; }
	public RectTransform itemRectTr;
    public LevelBase CurrentSelectedLevel { get; private set; } //The currente selected level.
    /// <summary>
    /// Must match Dropdown.options in order and length, because ChangeLevel indexes it with the
    /// option index.
    /// </summary>
    private List<LevelBase> Levels; //All the levels on the current realm.

    public RealmSelector RealmSelector;

    void Start ()
    {
        Dropdown = GetComponent<Dropdown>();
        Dropdown.onValueChanged.AddListener(ChangeLevel);
        Levels = new List<LevelBase>();
        AddOptions();
    }

    void ChangeLevel(int value)
    {
        CurrentSelectedLevel = Levels[value];
        print(CurrentSelectedLevel.name);
       
    }

    public void ResetOptions()
    {
        Dropdown.ClearOptions();
        Levels.Clear();
        AddOptions();
        Dropdown.value = 0;
    }
    
    void AddOptions()
    {
        LevelData[] data = DataManager.Instance.GetRealmData(RealmSelector.CurrentSelectedRealm);
        foreach (LevelData l in data)
        {
            if (l.isUnlocked)
            {
                Dropdown.options.Add(new Dropdown.OptionData(l.name)); //Add the level to the dropdown's display.
                Levels.Add(l);  //Add the level to the dropdown's data list, this list is what we really need.

                // Unlocked branches follow their parent; level A with branches B1 and B2 gives A,
                // B1, B2. Branches of a locked level are skipped even when unlocked.
                if (l.branches != null)
                {
                    foreach(LevelBase b in l.branches)
                    {
                        if(b.isUnlocked)
                        {
                            Dropdown.options.Add(new Dropdown.OptionData(b.name)); 
                            Levels.Add(b);
                        }
                    }
                }
            }
        }

        float x = Dropdown.template.sizeDelta.x;
        float y = itemRectTr.sizeDelta.y;
        // Template height is item height times (options + 1); for example, 4 options with 30-unit
        // items give 150.
        int realmCount = (Dropdown.options.Count + 1);
        Dropdown.template.sizeDelta = new Vector2(x, y * realmCount);
        Dropdown.RefreshShownValue();
        // The initial selection is data[0] from the realm data, not the first listed option, and
        // needs data to hold at least one entry.
        CurrentSelectedLevel = data[0];
    }
}
