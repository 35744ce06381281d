/*
 * Item downgrade variant that hits every upgradable item in the scene. Precast runs a scan for
 * upgraded items, and OnSpellCasted calls DowngradeItem on each UpgradableItem, whether it is
 * upgraded or not.
 */
using System.Linq;
using UnityEngine;

public class AllItemsSpell : ItemDowngradeSpell {

    public GameObject spellAreaPrefab;
    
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
        // get all upgraded items
        var items = FindObjectsOfType<UpgradableItem>().Where(i => i.UpgradesIndex > 0).ToList();
        if (!items.Any()) {
            return;
        }
    }

    public void DowngradeItems() {
        // The scene is scanned again at cast time, so items that appear between precast and cast
        // are included.
        var items = FindObjectsOfType<UpgradableItem>().ToList();
        items.ForEach(item => item.DowngradeItem());
    }
}
