/*
 * Runs a cannon as a four-state machine. In normal it waits for black powder and a projectile. It
 * becomes ready once both are loaded. Interacting fires it, which leaves it dirty. Interacting
 * again starts reloading, a timed cleaning driven by Update, after which it returns to normal.
 * Offline, Interact acts directly. Online, every interaction goes through the buffered
 * OnPlayerInteract RPC, and only the master client spawns the bullet, telling every client through
 * OnBulletFired. Trigger callbacks decide whether a nearby player may interact and switch the
 * trajectory preview on.
 */
using System.Collections.Generic;
using UnityEngine;
using Dormera.Assets.Scripts.Gameplay.Cannon.Physics;

/// <summary>
/// Classe que gerencia o canhão. Possui os estados normal, pronto, recarregando e sujo; no estado normal o canhão está esperando por balas e pólvora.
/// </summary>
public class Weapon : InteractableObject
{
    /// <summary>
    /// Interact and OnPlayerInteract ignore reloading, so a cannon being cleaned cannot be used.
    /// </summary>
    public enum CannonStatesOldEnum
    {
        normal,
        ready,
        reloading,
        dirty
    }

    /// <summary>
    /// Starts as normal, the first enum member.
    /// </summary>
    public CannonStatesOldEnum CannonStateOldEnum { get; set; }

    public GameObject bar;
    public GameObject barBackground; 
    /// <summary>
    /// Cleaning time in seconds: Update fills the bar until _reloadTimer reaches this value.
    /// </summary>
    public float reloadSpeed;
    float _reloadTimer;

    public bool isSlowedReload;
    [Range(0,100)]
    public int slowPercentage;

    /// <summary>
    /// The Bullet component of the loaded projectile. ReceiveItem sets it, firing nulls it, and
    /// PlayFireSound, Fire and FireOnline read it.
    /// </summary>
    Bullet bullet;
    public PlayerInteractions CurrentUser { get; set; }

    public Transform muzzle;
    public float bulletForce;
    public ItemBullet cannonBallBullet;
    public List<ItemID> itemsID = new List<ItemID>();

    TrajectoryPredictor _trajectoryPredictor;
    public AreaOfEffect areaOfEffect;


    #region Particles

    public ParticleSystem firingParticle;

    GameObject dirtyCannonParticle;

    #endregion

    #region Sprites
    Sprite _normalCannonSprite;
    #endregion

    public bool showTrajectory { get; set; }

    public GameObject reloadIcon;

    #region Bullet and Powder
    bool _bulletReady;
    bool _blackPowderReady;
    public Color deactiveIconsColor;
    Color activeIconsColor = Color.white;
    public SpriteRenderer blackPowderIconBG;
    public SpriteRenderer blackPowderIcon;
    public SpriteRenderer bulletIconBG;
    public SpriteRenderer bulletIcon;

    public Sprite hudFrameReadySprite;
    public Sprite hudFrameNormalSprite;
    /// <summary>
    /// Kept after bullet is cleared so PlayCleanSound can choose the cleaning sound.
    /// </summary>
    ItemID LastFiredBullet { get; set; }
    #endregion


    Color _readyColor = new Color(0, 0.9f, 0, 0.8f);
    Color _reloadColor = new Color(0.9f, 0f, 0f, .8f);


    /// <summary>
    /// Assigning the property also updates the HUD icons, so code changes the flag through it
    /// rather than through _bulletReady.
    /// </summary>
    private bool BulletReady
    {
        get { return _bulletReady; }
        set
        {
            _bulletReady = value;

            if (value == true)
            {
                bulletIcon.gameObject.SetActive(true);
                bulletIconBG.color = activeIconsColor;

            }
            else
            {
                bulletIcon.gameObject.SetActive(false);
                bulletIconBG.color = deactiveIconsColor;
            }
        }
    }
    private bool BlackPowderReady
    {
        get { return _blackPowderReady; }
        set
        {
            _blackPowderReady = value;

            if (value == true)
            {
                blackPowderIcon.color = Color.white;
                blackPowderIconBG.color = activeIconsColor;
            }
            else
            {
                blackPowderIcon.color = new Color(1,1,1, 0.5f);
                blackPowderIconBG.color = deactiveIconsColor;
            }
        }
    }

    /// <summary>
    /// Método roda sempre que o jogo é iniciado
    /// </summary>
    public override void Awake()
    {
        Spr = GetComponent<SpriteRenderer>();
        PhotonView = GetComponent<PhotonView>();
        _trajectoryPredictor = GetComponent<TrajectoryPredictor>();

        // Marks the cannon's target area as targeted as soon as the object exists.
        areaOfEffect.isBeingTargeted = true;
    }
    //Use this for initialization
    public override void Start()
    {
        reloadIcon.SetActive(false);

        Deselect();
        // Captured after Deselect so Reloaded can restore it after a shot swaps in the dirty
        // sprite.
        _normalCannonSprite = Spr.sprite;
    }

    /// <summary>
    /// Roda a cada frame
    /// </summary>
    private void Update()
    {
        if (CannonStateOldEnum == CannonStatesOldEnum.reloading)
        {
            if (isSlowedReload)
            {
                // With slowPercentage 25 the timer advances at 0.75× speed, so a reloadSpeed of 4
                // takes about 5.33 s; at 100 it never advances.
                _reloadTimer += Time.deltaTime * ((100 - slowPercentage) / 100.0f);
            }
            else
            {
                _reloadTimer += Time.deltaTime;
            }

            float reloadPercentage;
            reloadPercentage = bar.transform.localScale.x;
            // The bar's x scale is the completed fraction: a timer of 2 with reloadSpeed 4 gives
            // 0.5.
            reloadPercentage = _reloadTimer / reloadSpeed;
            bar.transform.localScale = new Vector3(reloadPercentage, bar.transform.localScale.y, bar.transform.localScale.z);

            // The timer and bar are zeroed before Reloaded so the next cleaning starts empty.
            if (_reloadTimer >= reloadSpeed)
            {
                reloadPercentage = 0f;
                _reloadTimer = 0f;
                bar.transform.localScale = new Vector3(reloadPercentage, bar.transform.localScale.y, bar.transform.localScale.z);
                Reloaded();
            }
        }

        if (showTrajectory)
            ShowTrajectory();

        // The F key loads powder and the cannonball bullet without any items and makes the cannon
        // ready in one step.
        if (Input.GetKeyDown(KeyCode.F))
        {
            BlackPowderReady = true;
            BulletReady = true;
            bullet = cannonBallBullet.GetComponent<ItemBullet>().bullet;
            bulletIcon.sprite = bullet.iconSprite;
            WeaponReady();

            CannonStateOldEnum = CannonStatesOldEnum.ready;
        }
    }

    /// <summary>
    /// Método da interação do jogador com o objeto
    /// </summary>
    /// <param name="player">Variável com informações do jogador necessárias para a interação</param>
    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled)
            return;

        // Normal accepts the held item, dirty starts cleaning with this player as CurrentUser, and
        // ready fires; reloading falls through to default and does nothing.
        switch (CannonStateOldEnum)
        {
            case CannonStatesOldEnum.normal:
                if (player.Item != null)
                {
                    ReceiveItem(player.Item, player);
                }
                break;
            case CannonStatesOldEnum.dirty:
                CurrentUser = player;
                Reload();
                break;
            case CannonStatesOldEnum.ready:
                Fire();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Método da interação do jogador com o objeto quando é em multiplayer
    /// </summary>
    /// <param name="playerId">ID do jogador necessário para a interação</param>
    /// <param name="itemId">Variável com informações do item necessário para a interação</param>
    public override void Interact(int playerId,int itemId)
    {
        // AllBuffered makes every client, including later joiners, replay the interaction, so each
        // copy of the cannon walks through the same states.
        this.PhotonView.RPC("OnPlayerInteract",PhotonTargets.AllBuffered,playerId,itemId); 
    }

    [PunRPC]
    public void OnPlayerInteract(int playerId,int itemId)
    {
        // Each client resolves the player and item from Photon view ids, because object references
        // cannot be sent over the network.
        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);

        if (IsDisabled)
            return;

        switch (CannonStateOldEnum)
        {
            case CannonStatesOldEnum.normal:
                Item item = PUN_PhotonObjectFinder.FindViewWithComponent<Item>(itemId);
                    ReceiveItem(item, player);
                break;
            case CannonStatesOldEnum.dirty:
                    CurrentUser = player;
                    Reload();
                break;
            case CannonStatesOldEnum.ready:
                // Only the master spawns the networked bullet, which keeps to a single projectile;
                // other clients update their state when OnBulletFired arrives.
                if (PhotonNetwork.isMasterClient)
                    FireOnline();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Método para selecionar o objeto, deixando ele na cor de selecionado
    /// </summary>
    public override void Select()
    {
        if (IsDisabled)
            return;

        // The highlight colour shows the state; reloading keeps whatever colour is already
        // applied.
        switch (CannonStateOldEnum)
        {
            case CannonStatesOldEnum.normal:
                Spr.material.color = selectedColor;
                break;
            case CannonStatesOldEnum.dirty:
                Spr.material.color = _reloadColor;
                break;
            case CannonStatesOldEnum.ready:
                Spr.material.color = _readyColor;
                break;
            case CannonStatesOldEnum.reloading:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Método para deselecionar o objeto. Reseta para a cor de normal
    /// </summary>
    public override void Deselect()
    {
        base.Deselect();
        // Deselecting also disables the area of effect and stops the per-frame trajectory preview.
        HideTrajectory();
    }

    /// <summary>
    /// Checa se o item pode ser adicionado ao canhão
    /// </summary>
    /// <param name="_itemID">ID do item a ser checado</param>
    /// <returns>Verdadeiro caso o item não está adicionado, falso caso esteja</returns>
    public bool CheckMaterial(ItemID _itemID)
    {
        // Returns true only when the item is in itemsID, the cannon is not dirty, and the matching
        // slot is empty. For example, BlackPowder returns false once powder is loaded, and a
        // cannonball returns false once any projectile is loaded.
        int count = itemsID.Count;

        if (CannonStateOldEnum == CannonStatesOldEnum.dirty)
            return false;

        for (int i = 0; i < count; i++)
        {
            if (_itemID == itemsID[i])
            {
                if(_itemID == ItemID.BlackPowder)
                {
                   if(BlackPowderReady)
                        return false;
                }
                else
                    if (BulletReady)
                    return false;
                
                return true;
            }
        }
        return false;
    }

    public void FireOnline()
    {
        // Looks up the networked prefab name from the loaded item id and active scene;
        // PhotonNetwork.Instantiate creates the bullet on all clients.
        string prefab = PUN_PrefabFinder.FindPrefab(bullet.itemId, SceneManagerHelper.ActiveSceneName);
        GameObject gb = PhotonNetwork.Instantiate(prefab, muzzle.position, transform.rotation, 0);
        Bullet firedBullet = gb.GetComponent<Bullet>();

        // Sends the bullet's view id so every client can find the spawned object and set its
        // velocity itself.
        this.PhotonView.RPC("OnBulletFired", PhotonTargets.AllBuffered, firedBullet.BulletViewId);
       
    }

    [PunRPC]
    public void OnBulletFired(int bulletId)
    {
        // PlayFireSound and LastFiredBullet read bullet, so they must come before bullet is set to
        // null below.
        PlayFireSound();

        showTrajectory = false;
        reloadIcon.SetActive(true);
        LastFiredBullet = bullet.itemId;

        if (bullet.cannonDirtyParticle != null)
        {
            GameObject tempDirtyParticle = Instantiate(bullet.cannonDirtyParticle, transform.position, transform.rotation, this.transform);
            dirtyCannonParticle = tempDirtyParticle;
        }

        Spr.sprite = bullet.cannonDirtySprite;

        GameObject gb = PUN_PhotonObjectFinder.FindView(bulletId).gameObject;

        // A y rotation of exactly 180 means the cannon faces left; any other value fires right at
        // bulletForce.
        if (transform.eulerAngles.y == 180)
        {
            gb.GetComponent<Rigidbody2D>().velocity = Vector2.left * bulletForce;
        }
        else
        {
            gb.GetComponent<Rigidbody2D>().velocity = Vector2.right * bulletForce;
        }

        firingParticle.Play();
        // Hides the aiming area while the cannon cannot fire.
        areaOfEffect.Disable();

        BulletReady = false;
        BlackPowderReady = false;
        // Both slots and the projectile are cleared, so the next shot needs fresh powder and a
        // fresh projectile.
        bullet = null;

        bulletIconBG.gameObject.SetActive(false);
        blackPowderIconBG.gameObject.SetActive(false);

        bulletIconBG.sprite = hudFrameNormalSprite;
        blackPowderIconBG.sprite = hudFrameNormalSprite;

        // Dirty makes the next interaction call Reload.
        CannonStateOldEnum = CannonStatesOldEnum.dirty;
    }


    /// <summary>
    /// Método para atirar
    /// </summary>
    public void Fire()
    {
        showTrajectory = false;
        reloadIcon.SetActive(true);
        // The analytics counters are keyed by the parent object's name.
        if (bullet.GetType() == typeof(CannonBallBullet))
            EndScreenAnalytics.Instance.AddCannonBall($"{transform.parent.name}");
        else if (bullet.itemId == ItemID.Honeyflask)
            EndScreenAnalytics.Instance.AddHoneyFlask($"{transform.parent.name}");
        
        // Offline firing clones the loaded bullet object directly instead of going through Photon.
        GameObject gb = Instantiate(bullet.gameObject, muzzle.position, transform.rotation);

        LastFiredBullet = gb.GetComponent<Bullet>().itemId;

        PlayFireSound();

        if (bullet.cannonDirtyParticle != null)
        {
            GameObject tempDirtyParticle = Instantiate(bullet.cannonDirtyParticle, transform.position, transform.rotation, this.transform);
            dirtyCannonParticle = tempDirtyParticle;
        }

        Spr.sprite = bullet.cannonDirtySprite;

        if (transform.eulerAngles.y == 180)
        {
            gb.GetComponent<Rigidbody2D>().velocity = Vector2.left * bulletForce;
        }
        else
        {
            gb.GetComponent<Rigidbody2D>().velocity = Vector2.right * bulletForce;
        }

        firingParticle.Play();
        areaOfEffect.Disable();

        BulletReady = false;
        BlackPowderReady = false;
        bullet = null;

        bulletIconBG.gameObject.SetActive(false);
        blackPowderIconBG.gameObject.SetActive(false);

        bulletIconBG.sprite = hudFrameNormalSprite;
        blackPowderIconBG.sprite = hudFrameNormalSprite;

        CannonStateOldEnum = CannonStatesOldEnum.dirty;
    }


    /// <summary>
    /// Método para iniciar a limpeza do canhão, exibindo a barra de reload
    /// </summary>
    public void Reload()
    {
        PlayCleanSound();

        barBackground.SetActive(true);
        reloadIcon.SetActive(false);
        // CurrentUser must already be set, which the dirty branch of Interact does. Reloaded later
        // re-enables this player's movement and clears the reference.
        CurrentUser.CleanCannon();
        CannonStateOldEnum = CannonStatesOldEnum.reloading;
    }

    //Método auxiliar, rodado quando o cannon termina de ser carregado
    void Reloaded()
    {
        // Shows the ammo slots again, which the shot had hidden.
        bulletIconBG.gameObject.SetActive(true);
        blackPowderIconBG.gameObject.SetActive(true);

        barBackground.SetActive(false);
        Deselect();

        Spr.sprite = _normalCannonSprite;

        CurrentUser.PlayerController.EnableMovement();
        CurrentUser = null;

        // Removes the residue particle created at firing before the cannon is usable again.
        DestroyImmediate(dirtyCannonParticle);
        BlackPowderReady = false;
        BulletReady = false;

        // Back to normal, so the cannon accepts powder and a projectile again.
        CannonStateOldEnum = CannonStatesOldEnum.normal;
    }

    /// <summary>
    /// Método para aceitar um item e recarregar o cannon, caso os requisitos sejam válidos
    /// </summary>
    /// <param name="item">Item a ser inserido</param>
    /// <param name="playerInteraction">Informações do player necessárias para a interação</param>
    public void ReceiveItem(Item item, PlayerInteractions playerInteraction)
    {
        // The load sound plays for any item listed in itemsID, before the slot check. The item is
        // consumed and the player's hands are cleared only when its slot is empty.
        var size = itemsID.Count;

        for (int i = 0; i < size; i++)
        {
            if (item.itemID == itemsID[i])
            {
                PlayLoadSound(item);

                // BlackPowder fills the powder slot; any other listed id fills the projectile slot
                // and takes its Bullet from ItemBullet.
                if (item.itemID == ItemID.BlackPowder && !BlackPowderReady)
                {
                    BlackPowderReady = true;
                    DestroyItem(item.gameObject);
                    playerInteraction.Item = null; playerInteraction.IsCarrying = false;
                    playerInteraction.ObjectSelected = null;
                }
                else if (item.itemID != ItemID.BlackPowder && !BulletReady)
                {
                        BulletReady = true;
                        bullet = item.GetComponent<ItemBullet>().bullet;
                        bulletIcon.sprite = bullet.iconSprite;
                        DestroyItem(item.gameObject);
                        playerInteraction.Item = null; playerInteraction.IsCarrying = false;
                        playerInteraction.ObjectSelected = null;
                }
            }
        }
        // Powder and projectile can be loaded in either order; the cannon becomes ready once both
        // are present.
        if (BlackPowderReady && BulletReady)
        {
            WeaponReady();
        }
    }

    public void PlayLoadSound(Item item)
    {
        // Item ids without a case play no sound.
        switch (item.itemID)
        {
            case ItemID.BlackPowder:
                AudioManager.Instance.PlayEvent("Load_Gunpowder", this.gameObject);
                break;
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Load_Cannonball", this.gameObject);
                break;
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Load_Honey_Flask", this.gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Load_Ice_Cube", this.gameObject);
                break;
        }
    }

    public void PlayFireSound()
    {
        Debug.LogWarning("Firing a bullet");
        switch (bullet.itemId)
        {
            
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Fire_Cannonball", this.gameObject);
                break;
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Fire_Honey_Flask", this.gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Fire_Ice_Cube", this.gameObject);
                break;
        }
    }


    /// <summary>
    /// Uses LastFiredBullet because bullet has already been cleared by the time cleaning starts.
    /// </summary>
    public void PlayCleanSound()
    {
        switch (LastFiredBullet)
        {
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Clean_Cannonball", this.gameObject);
                break;
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Clean_Honey_Flask", this.gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Clean_Ice_Cube", this.gameObject);
                break;
        }
    }
    /// <summary>
    /// Método auxiliar que destroi o item com o qual está interagindo
    /// </summary>
    /// <param name="item"></param>
    public void DestroyItem(GameObject item)
    {
        Destroy(item);
    }

    /// <summary>
    /// Método auxiliar que prepara o canhão para disparar
    /// </summary>
    public void WeaponReady()
    {
        // Does not check the load flags itself; callers make sure both are set first.
        CannonStateOldEnum = CannonStatesOldEnum.ready;
        blackPowderIconBG.sprite = hudFrameReadySprite;
        bulletIconBG.sprite = hudFrameReadySprite;
    }

    /// <summary>
    /// Desabilita o canhão e libera o jogador que o estava usando
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        // A non-null CurrentUser means someone is cleaning. That player is freed and the cannon
        // drops back to dirty, so cleaning must be restarted; _reloadTimer keeps the time already
        // accumulated.
        if (CurrentUser != null)
        {
            CurrentUser.PlayerController.EnableMovement();
            CurrentUser = null;
            CannonStateOldEnum = CannonStatesOldEnum.dirty;
        }
    }

    /// <summary>
    /// Habilita o canhão
    /// </summary>
    public override void Enable()
    {
        base.Enable();
    }



    #region Trajectory

    /// <summary>
    /// Mostra a trajetória de disparo do canhão.
    /// </summary>
    public void ShowTrajectory()
    {
        // No preview while the cannon is dirty or being cleaned.
        if (CannonStateOldEnum == CannonStatesOldEnum.dirty ||CannonStateOldEnum == CannonStatesOldEnum.reloading)
            return;

        // Each line lasts one frame, because Update calls this again every frame while
        // showTrajectory is true.
        _trajectoryPredictor.debugLineDuration = Time.unscaledDeltaTime;

        if(transform.eulerAngles.y == 180)
        {
            // Uses the same muzzle position and launch velocity as firing, so the predicted arc
            // matches the real shot.
            _trajectoryPredictor.Predict2D(muzzle.position, Vector2.left * bulletForce, Physics2D.gravity, 0);
        }
        else
        {
            _trajectoryPredictor.Predict2D(muzzle.position, Vector2.right * bulletForce, Physics2D.gravity, 0);
        }
        // Re-enabled on every frame of preview; HideTrajectory and firing switch it off.
        areaOfEffect.Enable();
    }


    /// <summary>
    /// Esconde a trajetória de disparo
    /// </summary>
    public void HideTrajectory()
    {
        areaOfEffect.Disable();
        showTrajectory = false;
    }
    #endregion


    /// <summary>
    /// Runs every physics step while a player overlaps the cannon. A player carrying something is
    /// offered interaction only when CheckMaterial accepts the item. An empty-handed player is
    /// always offered interaction and turns on the trajectory preview.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();

            if (player.IsCarrying)
            {
                //Se o Player só estiver carregando o black powder e o black powder já foi colocado no cannon, remove a interatividade
                if (player.Item.itemID == ItemID.BlackPowder && BlackPowderReady)
                {
                    player.RemoveInteractivity(this);
                    return;
                }

                //Checa o material sendo carregado pelo player, remove a interatividade caso ele não possa ser colocado no Cannon.
                if (CheckMaterial(player.Item.itemID))
                {
                    player.CheckInteractivity(this);
                    return;
                }

                // The carried item is not accepted by this cannon or its slot is full, so
                // interaction is withdrawn.
                player.RemoveInteractivity(this);
            }
            else
            {
                player.CheckInteractivity(this);
                showTrajectory = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();
            // A leaving player loses interaction, and Deselect also turns off the preview and the
            // area of effect.
            player.RemoveInteractivity(this);
            Deselect();
        }
    }
}
