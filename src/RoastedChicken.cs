/*
 * Roasted chicken whose health depends on the player count. Its sprite changes as damage takes it
 * below 80, 60, 40 and 20 percent, and it can be lifted and dropped. Lift, Drop and DestroyThis
 * run their handler directly offline; online, only the master client sends the handler as an RPC.
 * Destroying it records a stat, fades it, drops it, and after half a second removes it from its
 * Area and the scene.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class RoastedChicken : MonoBehaviour
{
    private SpriteRenderer Spr;
    public float health;
    private float fullHealth;
    public ParticleSystem chickenBitsLight, chickenBitsHeavy;
    public SpriteRenderer timerSpr, timerBgSpr;
    public Sprite[] roastedChickenSprites, timerSprites;
    public ParticleSystem hotSteamPart;
    public bool IsBeingLifted { get; set; }
    public RoastedChickenArea Area { get; set; }
    public PhotonView PhotonView { get; set; }

    private float initialPosY;

    private float health4;
    private float health3;
    private float health2;
    private float health1;
    
    private void Awake()
    {
        Spr = GetComponent<SpriteRenderer>();
        this.PhotonView = GetComponent<PhotonView>();
        IsBeingLifted = false;
        initialPosY = transform.position.y;

        // Offline, the count of selected characters is used; online, the room's maximum players.
        // Counts of 1 to 4 set health to 90, 30, 25 or 20, and any other count keeps the inspector
        // value.
        var pLength = (PhotonNetwork.connectionState == ConnectionState.Disconnected) ? GameManager.Instance.selectedCharacters.Count : PhotonNetwork.room.MaxPlayers;

        if (pLength == 4)
        {
            health = 20;
        }
        else if (pLength == 3)
        {
            health = 25;
        }
        else if (pLength == 2)
        {
            health = 30;
        }
        else if (pLength == 1)
        {
            health = 90;
        }

        fullHealth = health;

        // Example: with 2 players health is 30, so the stages start at 24, 18, 12 and 6.
        health4 = fullHealth * 0.80f;
        health3 = fullHealth * 0.60f;
        health2 = fullHealth * 0.40f;
        health1 = fullHealth * 0.20f;
    }

    public void DestroyThis()
    {
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnChickenDestroyed();
            return;
        }

        if(PhotonNetwork.isMasterClient)
        {
            this.PhotonView.RPC("OnChickenDestroyed", PhotonTargets.AllViaServer);
        }   
    }

    [PunRPC]
    public void OnChickenDestroyed()
    {
        FindObjectOfType<AchievementController>().StoreStat(StatsConstants.CHICKEN_FEED.ToString(), 1);

        // This schedules removal after 2 seconds, while the coroutines below remove the chicken
        // from its Area after 0.5 seconds.
        Destroy(gameObject, 2f);
        timerBgSpr.DOFade(0, 0.2f);
        timerSpr.DOFade(0, 0.2f);
        Spr.DOFade(0, 0.2f);
        Drop();
        hotSteamPart.Stop();

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(DestroyLocal(0.5f));
            return;
        }

        if(PhotonNetwork.isMasterClient)
        {
            StartCoroutine(DestroyOnline(0.5f));
        }
    }
    
    [PunRPC]
    public void UpdateChickenList(int viewId)
    {
        Area.RemoveChicken(viewId);
    }


    /// <summary>
    /// Area must be set, which OnChickenAddedToList does when the chicken enters an area.
    /// </summary>
    private IEnumerator DestroyLocal(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        Area.RemoveChicken(this);
        Destroy(gameObject);
    }

    [PunRPC]
    private IEnumerator DestroyOnline(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        // Every client drops this chicken from its area list by view id before the networked
        // object is destroyed.
        this.PhotonView.RPC("UpdateChickenList", PhotonTargets.All , this.PhotonView.viewID);
        PhotonNetwork.Destroy(gameObject);
    }

    private void Update()
    {
        // Sorts by height. Example: y = -1.2 gives -118.8, which rounds to -119 and becomes 119.
        Spr.sortingOrder = Mathf.Abs(Mathf.RoundToInt(transform.position.y * 99));
    }

    public void Lift()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnChickenLifted();
            return;
        }

        if(PhotonNetwork.isMasterClient)
        {
            this.PhotonView.RPC("OnChickenLifted", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnChickenLifted()
    {
        IsBeingLifted = true;

        // If any chicken in the area is still on the ground, enemies keep being lured to it;
        // otherwise they go back to normal.
        if(Area.Chickens.Any(c => c.GetComponent<RoastedChicken>().IsBeingLifted == false))
        {
            Area.LureEnemies();
        }
        else
        {
            Area.ReturnEnemiesToNormal();
        }

        timerSpr.DOFade(0, 0.2f);
        timerBgSpr.DOFade(0, 0.2f);
        Spr.sortingLayerName = "HUD";
    }

    public void Drop()
    {
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnChickenDropped();
            return;
        }

        if (PhotonNetwork.isMasterClient)
        {
            this.PhotonView.RPC("OnChickenDropped", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnChickenDropped()
    {
        // The chicken is unparented and falls back to the height it had when spawned. The timer
        // and sorting layer come back only while health is above zero.
        transform.SetParent(null);
        IsBeingLifted = false;
        Area.LureEnemies();
        transform.DOMoveY(initialPosY, 0.5f).SetEase(Ease.InQuad);
        if (health > 0)
        {
            timerSpr.DOFade(1, 0.2f);
            timerBgSpr.DOFade(1, 0.2f);
            Spr.sortingLayerName = "Enemies";
        }
    }

    /// <summary>
    /// Returns at once if already at or below zero, so a dead chicken cannot trigger DestroyThis
    /// again. Example with full health 30: a hit of 7 leaves 23, which is at most 24 and above 18,
    /// so stage 1 is shown.
    /// </summary>
    public void TakeDamage(float hpLost)
    {
        if (health <= 0)
        {
            return;
        }

        health -= hpLost;
        chickenBitsLight.Play();

        if (health <= 0)
        {
            DestroyThis();
            // Stage 5 is the destroyed sprite. The range checks below all need health above zero,
            // so none of them overrides it.
            ChangeSprites(5);
        }

        if (health <= health4 && health > health3)
        {
            ChangeSprites(1);
        }
        else if (health <= health3 && health > health2)
        {
            ChangeSprites(2);
        }
        else if (health <= health2 && health > health1)
        {
            ChangeSprites(3);
        }
        else if (health <= health1 && health > 0)
        {
            ChangeSprites(4);
        }
    }

    private void ChangeSprites(int i)
    {
        Spr.sprite = roastedChickenSprites[i];
        // Stages beyond the timer sprite array clear the timer sprite instead of indexing past the
        // array's end.
        if (i >= timerSprites.Length)
        {
            timerSpr.sprite = null;
        }
        else
        {
            timerSpr.sprite = timerSprites[i];
        }
        chickenBitsHeavy.Play();
    }

    #region Multiplayer - Network

    /// <summary>
    /// Position and lift flag must be read back in the same order they are written.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(IsBeingLifted);
        }
        else
        {
            transform.position = (Vector3)stream.ReceiveNext();
            IsBeingLifted = (bool)stream.ReceiveNext();
        }
    }
    #endregion
}
