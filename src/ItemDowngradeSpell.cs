/*
 * Base class for item downgrade spell variants. Awake caches the PhotonView and Start takes the
 * cast component from krampus. Subclasses override the empty virtual precast and cast hooks and
 * call through base.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ItemDowngradeSpell : MonoBehaviour {

    public Krampus krampus;
    
    [Header("Item Spell variables")]
    public SpriteRenderer spellDescription;
    public int probability;
    
    protected KrampusCast Cast;

    public PhotonView PhotonView { get; set; }

    public virtual void Awake() {
        PhotonView = GetComponent<PhotonView>();
    }

    public virtual void Start() {
        Cast = krampus.Cast;
    }

    public virtual void Precast() {
        
    }

    public virtual void PrecastOnline() {
        
    }

    public virtual void OnSpellCasted() {

    }

    public virtual void OnSpellCastedOnline() {

    }
}
