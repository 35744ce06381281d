/*
 * Item downgrade variant that targets only upgraded items that players are currently carrying.
 * Precast plays the spell sound, attaches a spell area to each such item, curses it, and records
 * it in ItemsUnderSpell. OnSpellCasted then downgrades the recorded items whose IsUnderSpell is
 * still true and empties the list. The online cast hook only calls the base.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerItemsSpell : ItemDowngradeSpell {
    
    public GameObject spellAreaPrefab;
    public List<UpgradableItem> ItemsUnderSpell { get; set; }

    public override void Awake() {
        base.Awake();
        // Created in Awake so the list exists before any precast adds to it.
        ItemsUnderSpell = new List<UpgradableItem>();
    }

    public override void Precast() {
        base.Precast();
        CreateItemAreas();
    }

    public override void OnSpellCasted() {
        base.OnSpellCasted();
        DowngradeItems();
    }

    public override void OnSpellCastedOnline() {
        base.OnSpellCastedOnline();
        
    }

    public void CreateItemAreas() {
        AudioManager.Instance.PlayEvent("Krampus_Spell_Reverse_Item", gameObject);
        
        // get all players which carries any item
        foreach (var p in GameManager.Instance.players) {
            if (p.PlayerInteractions.Item != null) {
                print("Player ok");
                var item = p.PlayerInteractions.Item;
                // check if item is upgradable
                if (item.GetComponent<UpgradableItem>() != null) {
                    print("Item ok");
                    var upgradableItem = item.GetComponent<UpgradableItem>();
                    // check if item is upgraded
                    if (upgradableItem.UpgradesIndex > 0) {
                        print("UpgradableItem ok");
                        ItemsUnderSpell.Add(upgradableItem);
                        var instantiatedAreaGo = Instantiate(spellAreaPrefab, item.transform.position, Quaternion.identity);
                        instantiatedAreaGo.transform.SetParent(item.transform);
                        
                        upgradableItem.CurseItem(instantiatedAreaGo);
                    }
                }
            }
        }
    }

    public void DowngradeItems() {
        foreach (var item in ItemsUnderSpell) {
            // Items whose IsUnderSpell was cleared between precast and cast are skipped, but the
            // Clear below still drops them.
            if (item.IsUnderSpell) {
                item.DowngradeItem();
            }
        }
        // Emptying the list keeps the next precast from adding to this cast's items, so a recorded
        // item is not downgraded again by a later cast.
        ItemsUnderSpell.Clear();
        print("Item Downgraded");
    }
}
