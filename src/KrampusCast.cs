/*
 * Krampus's spell caster, run by Krampus each frame while he is Casting up in the sky. On the first frame it picks
 * one of the spells (weighted by their probability; the item-downgrade spell also picks its variation) and shows it
 * on the spinning IconsRotation. After the spell's precastTime it precasts it (hands and areas mark the targets,
 * WasSpellPrecasted turns true); castTime seconds later it casts it. RpcSpellCastedEvents ends the cast on every
 * client: the icons go, Krampus ends his cast animation and teleports back to a lane.
 * Offline it calls the spell's Precast/OnSpellCasted and ends the cast itself. Online the master decides: the others
 * learn the spell and the precast through RPCs, and the spell's own online RPC calls RpcSpellCastedEvents everywhere.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KrampusCast : MonoBehaviour
{
    [Header("Spells Krampus can cast")]
    public List<KrampusSpell> spells;
    public IconsRotation iconsRotation;

    public bool WasSpellPrecasted { get; set; }
    public KrampusSpell CurrentSpell { get; set; }

    private Krampus _krampus;

    private float _castTimer;
    private bool _hasSelectedSpell;
    private bool _hasCasted;

    private void Awake()
    {
        _krampus = GetComponent<Krampus>();
    }

    public void Casting()
    {
        if (PhotonNetwork.connectionState != ConnectionState.Disconnected && !PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (_hasCasted)
        {
            return;
        }

        if (!_hasSelectedSpell)
        {
            SelectSpell();
            return;
        }

        _castTimer += Time.deltaTime;

        if (!WasSpellPrecasted && _castTimer >= CurrentSpell.precastTime)
        {
            PrecastSpell();
        }
        else if (WasSpellPrecasted && _castTimer >= CurrentSpell.precastTime + CurrentSpell.castTime)
        {
            CastSpell();
        }
    }

    private void SelectSpell()
    {
        _hasSelectedSpell = true;
        int spellIndex = GetRandomSpellIndex();

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnSpellSelected(spellIndex);
        }
        else
        {
            _krampus.PhotonView.RPC("OnSpellSelected", PhotonTargets.All, spellIndex);
        }
    }

    private int GetRandomSpellIndex()
    {
        return RandomGenerator.WeightedIndex(spells, spell => spell.probability);
    }

    [PunRPC]
    public void OnSpellSelected(int spellIndex)
    {
        CurrentSpell = spells[spellIndex];

        var description = CurrentSpell.spellDescription;
        var itemSpell = CurrentSpell as ItemDowngradeSpellSelector;

        if (itemSpell != null)
        {
            description = itemSpell.GetRandomVariation().spellDescription;
        }

        iconsRotation.Enable();
        iconsRotation.SpellIconAngle(CurrentSpell.spellId, description);
    }

    private void PrecastSpell()
    {
        CurrentSpell.Precast();

        if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            _krampus.PhotonView.RPC("OnSpellPrecastedOnline", PhotonTargets.Others);
        }
    }

    [PunRPC]
    public void OnSpellPrecastedOnline()
    {
        CurrentSpell.PrecastOnline();
    }

    private void CastSpell()
    {
        _hasCasted = true;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            CurrentSpell.OnSpellCasted();
            RpcSpellCastedEvents();
            return;
        }

        var itemSpell = CurrentSpell as ItemDowngradeSpellSelector;

        if (itemSpell == null)
        {
            CurrentSpell.OnSpellCastedOnline();
            return;
        }

        // the items the variation cursed are downgraded on every client
        int[] items = FindObjectsOfType<UpgradableItem>().Where(i => i.IsUnderSpell).Select(i => i.PhotonView.viewID).ToArray();

        if (items.Any())
        {
            itemSpell.PhotonView.RPC("DowngradeItemsOnline", PhotonTargets.All, (object) items);
        }
        else
        {
            itemSpell.PhotonView.RPC("NoItemsSpellCasted", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Ends the cast; called once the spell has been cast, on every client.
    /// </summary>
    public void RpcSpellCastedEvents()
    {
        _castTimer = 0f;
        _hasSelectedSpell = false;
        _hasCasted = false;
        CurrentSpell = null;

        iconsRotation.Disable();
        _krampus.Anim.SetBool("spellCastEnd", true);
        _krampus.CurrentState = KrampusState.TeleportingToLane;
    }
}
