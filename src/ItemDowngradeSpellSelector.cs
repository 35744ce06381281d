/*
 * Krampus spell that hands its work to one item downgrade variant. GetRandomVariation must set
 * SelectedVariation before Precast or OnSpellCasted, which forward to it. The offline cast clears
 * the selection afterwards, so the next cast picks again, but the online path leaves it set. The
 * RPC handlers finish an online cast on each client, either downgrading the items sent by view id
 * or only firing the cast events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemDowngradeSpellSelector : KrampusSpell {
    
    [Header("Variações da spell")]
    public List<ItemDowngradeSpell> itemSpellVariations;

    public bool WasVariationSelected { get; set; }
    public ItemDowngradeSpell SelectedVariation { get; set; }

    #region Methods

    #region Public Methods

    public override void Precast() {
        base.Precast();
        SelectedVariation.Precast();
    }

    public override void PrecastOnline() {
        base.PrecastOnline();
    }

    
    public ItemDowngradeSpell GetRandomVariation() {
        // Takes the first entry of itemSpellVariations, so the list must hold at least one
        // variation.
        var randomVariation = itemSpellVariations[0];
        SelectedVariation = randomVariation;
        WasVariationSelected = true;
        return randomVariation;
    }

    public override void OnSpellCasted() {
        base.OnSpellCasted();
        SelectedVariation.OnSpellCasted();

        // means spell was casted
        SelectedVariation = null;
        WasVariationSelected = false;
    }

    public override void OnSpellCastedOnline() {
        base.OnSpellCastedOnline();
        SelectedVariation.OnSpellCastedOnline();
    }
    
    #endregion
    
    #region RPC Methods

    [PunRPC]
    public void DowngradeItemsOnline(object itemsArray) {
        base.OnSpellCastedOnline();
        
        var items = (int[]) itemsArray;
        // Each int is a PhotonView id, which the receiving client resolves to its UpgradableItem.
        var upgradableItems = items.Select(PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>).ToList();
        foreach (var item in upgradableItems) {
            item.DowngradeItem();
        }
        
        Cast.RpcSpellCastedEvents();
    }

    [PunRPC]
    public void NoItemsSpellCasted() {
        base.OnSpellCastedOnline();
        Cast.RpcSpellCastedEvents();
    }
    #endregion
    #endregion
}
