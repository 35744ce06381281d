/*
 * Shows a speech balloon whose icon matches the item in ItemRequest. Awake sets one layering of
 * the icon, balloon and label renderers, and each OnEnable raises them to a higher set so the
 * balloon draws over the scene, then picks the icon sprite for the requested item. ItemRequest has
 * to be set before the object is activated, because the sprite is chosen only in OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommunicationBalloon : MonoBehaviour
{
    public ItemID ItemRequest { get; set; }

    public SpriteRenderer spriteHolder;
    /// <summary>
    /// The SpriteRenderer on this object itself, fetched in Awake; Unity runs Awake before the
    /// first OnEnable, so it is set by the time OnEnable uses it.
    /// </summary>
    private SpriteRenderer _balloonSprite;

    private float timer;
    private bool timerEnabled;

    public Sprite oreSprite;
    public Sprite oreBarSprite;
    public Sprite cannonBallSprite;
    public Sprite rawPowderSprite;
    public Sprite powderSprite;
    public Sprite honeycombSprite;
    public Sprite honeyFlaskSprite;
    public Sprite WaterballoonSprite;

    public Sprite eggSprite;
    public Sprite chickenSprite;
    public Sprite batterySprite;
    public Sprite torchSprite;

    public SpriteRenderer NeedText;
    public SpriteRenderer GetText;

    public GameObject NeedGO;
    public GameObject GetGO;

    private void Awake()
    {
        _balloonSprite=GetComponent<SpriteRenderer>();

        // Inactive layering: icon (100) above balloon (90) above the labels (80).
        spriteHolder.sortingOrder=100;
        _balloonSprite.sortingOrder=90;
        NeedText.sortingOrder=80;
        GetText.sortingOrder=80;
    }

    void OnDisable()
    {
        timerEnabled=false;
        timer=0;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // Active layering puts the labels (280) above the icon (260), which is above the balloon
        // (250). This is the reverse of Awake for the labels.
        spriteHolder.sortingOrder=260;
        _balloonSprite.sortingOrder=250;
        NeedText.sortingOrder=280;
        GetText.sortingOrder=280;

        timerEnabled=true;
        // An ItemRequest with no case below leaves spriteHolder showing whatever sprite it already
        // had.
        switch (ItemRequest) {
            case ItemID.Ore:
                spriteHolder.sprite=oreSprite;
                break;

            case ItemID.MeltedOre:
                spriteHolder.sprite=oreBarSprite;
                break;

            case ItemID.CannonBall:
                spriteHolder.sprite=cannonBallSprite;
                break;

            case ItemID.RawBlackPowder:
                spriteHolder.sprite=rawPowderSprite;
                break;

            case ItemID.BlackPowder:
                spriteHolder.sprite=powderSprite;
                break;

            case ItemID.Honeycomb:
                spriteHolder.sprite=honeycombSprite;
                break;

            case ItemID.Honeyflask:
                spriteHolder.sprite=honeyFlaskSprite;
                break;

            case ItemID.WaterBalloon:
                spriteHolder.sprite=WaterballoonSprite;
                break;

            case ItemID.Egg:
                spriteHolder.sprite=eggSprite;
                break;

            case ItemID.Chicken:
                spriteHolder.sprite=chickenSprite;
                break;

            case ItemID.Battery:
                spriteHolder.sprite=batterySprite;
                break;

            case ItemID.Torch:
                spriteHolder.sprite=torchSprite;
                break;
        }
    }

}
