/*
 * Item downgrade variant that marks one randomly chosen upgraded item with a circular spell area,
 * then on cast downgrades every upgradable item within specificAreaRadius of it. Offline, Precast
 * picks the item locally. Online, only the master client picks an index and sends it by RPC, so
 * each client builds the area from that index. selectedItemTr, set during precast, is the state
 * the cast step reads, and a null value makes the cast do nothing. SpellCenter holds the area
 * centre between the two steps and goes back to zero after casting.
 */
using System.Collections.Generic;
using System.Linq;
using Photon;
using UnityEngine;

public class CircularAreaItemSpell : ItemDowngradeSpell {

    public GameObject spellAreaPrefab;
    [Header("Raio da área circular que afetará os itens")]
    public float specificAreaRadius;
    
    /// <summary>
    /// Transform of the item picked at precast. The downgrade circle is centred on its position at
    /// cast time, so the circle follows the item if it moves between precast and cast.
    /// </summary>
    private Transform selectedItemTr;
    public Vector2 SpellCenter { get; set; }
    
    public override void Start () {
        base.Start();
        SpellCenter = Vector2.zero;
    }
    
    public override void Precast() {
        base.Precast();
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            CreateRandomArea();
        }
        else if (PhotonNetwork.isMasterClient) {
            // The index only picks the same item on every client if each client's GetUpgradedItems
            // list comes back in the same order.
            var items = GetUpgradedItems();
            if (items == null || !items.Any()) {
                return;
            }
            int selectedItemIndex = RandomGenerator.Range(0, items.Count - 1);
            PhotonView.RPC("CreateRandomAreaOnline", PhotonTargets.All, selectedItemIndex);
        }
    }

    public override void OnSpellCasted() {
        base.OnSpellCasted();
        DowngradeItems();
    }

    public override void OnSpellCastedOnline() {
        base.OnSpellCastedOnline();
        PhotonView.RPC("DowngradeItemsOnline", PhotonTargets.All);
    }

    /// <summary>
    /// Returns null rather than an empty list when no item has UpgradesIndex above zero, so callers
    /// test for null.
    /// </summary>
    public List<UpgradableItem> GetUpgradedItems() {
        // get all upgraded items
        var items = FindObjectsOfType<UpgradableItem>().Where(i => i.UpgradesIndex > 0).ToList();
        if (!items.Any()) {
            return null;
        }
        return items;
    }

    public void CreateRandomArea() {
        // get all upgraded items
        var items = GetUpgradedItems();
        if (items == null) {
            return;
        }

        // random select 1 upgraded item
        int randomItemIndex = RandomGenerator.Range(0, items.Count - 1);
        var selectedItem = items[randomItemIndex];
        selectedItemTr = selectedItem.transform;
        
        // instantiate area under that item
        var itemPos = (Vector2) selectedItem.transform.position;
        SpellCenter = itemPos;
        var instantiatedSpellArea = Instantiate(spellAreaPrefab, SpellCenter, Quaternion.identity);
        // Parenting the area to the item keeps the visual attached to it while it moves.
        instantiatedSpellArea.transform.SetParent(selectedItem.transform);
        selectedItem.IsUnderSpell = true;
        AudioManager.Instance.PlayEvent("Krampus_Spell_Reverse_Item", gameObject);
    }

    [PunRPC]
    public void CreateRandomAreaOnline(int randomIndex) {
        var items = GetUpgradedItems();
        // A missing list or an index outside this client's list clears selectedItemTr, so the
        // later downgrade RPC returns early on this client.
        if (items == null || randomIndex < 0 || randomIndex >= items.Count) {
            selectedItemTr = null;
            return;
        }
        var selectedItem = items[randomIndex];
        selectedItemTr = selectedItem.transform;
        
        // instantiate area under that item
        var itemPos = (Vector2) selectedItem.transform.position;
        SpellCenter = itemPos;
        var instantiatedSpellArea = Instantiate(spellAreaPrefab, SpellCenter, Quaternion.identity);
        instantiatedSpellArea.transform.SetParent(selectedItem.transform);
        selectedItem.IsUnderSpell = true;
        AudioManager.Instance.PlayEvent("Krampus_Spell_Reverse_Item", gameObject);

    }

    public void DowngradeItems() {
        if (selectedItemTr == null) {
            return;
        }
        
        // OverlapCircleAll returns each 2D collider overlapping the circle. For example, radius 2
        // around an item at (3,0) also catches an item whose collider reaches (4.5,0).
        var colliders = Physics2D.OverlapCircleAll(selectedItemTr.position, specificAreaRadius);
        var collidingItems = new List<UpgradableItem>();
        foreach (var col in colliders) {
            if (col.GetComponent<UpgradableItem>() != null || col.GetComponent<ItemBullet>() != null) {
                // The Contains check keeps an item that has several colliders in the circle from
                // being downgraded more than once.
                if (!collidingItems.Contains(col.GetComponent<UpgradableItem>())) {
                    collidingItems.Add(col.GetComponent<UpgradableItem>());
                }
            }
        }
        collidingItems.ForEach(item => item.DowngradeItem());
        // Resets to the zero default set in Start, so the next precast starts fresh.
        SpellCenter = Vector2.zero;
    }
    
    [PunRPC]
    public void DowngradeItemsOnline() {
        if (selectedItemTr == null) {
            return;
        }
        var colliders = Physics2D.OverlapCircleAll(selectedItemTr.position, specificAreaRadius);
        var collidingItems = new List<UpgradableItem>();
        foreach (var col in colliders) {
            if (col.GetComponent<UpgradableItem>() != null || col.GetComponent<ItemBullet>() != null) {
                if (!collidingItems.Contains(col.GetComponent<UpgradableItem>())) {
                    collidingItems.Add(col.GetComponent<UpgradableItem>());
                }
            }
        }
        collidingItems.ForEach(item => item.DowngradeItem());

        for (int i = 0; i < collidingItems.Count; i++) {
            print(collidingItems[i].name);
        }
        
        SpellCenter = Vector2.zero;
        
    }
}
