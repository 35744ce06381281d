/*
 * Tracks how broken a gate is as gateIndex, an index into its damage sprites. BreakGate plays the
 * break sound and debris, advances the index and shows the next sprite. OnPhotonSerializeView
 * streams the index from the writing side to the others. A connected non-master client waits
 * briefly after joining and then draws the sprite for the index it received, so late joiners catch
 * up.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
    public PhotonView PhotonView { get; set; }

    public bool rightGate;

    public bool isUndergroundGate;
    public int gateIndex;

    public Sprite[] gatesSprites;

    public ParticleSystem debrisParticle;
    public ParticleSystem lightDebrisParticle;

    private SpriteRenderer spr;

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
        spr = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        LevelManager.Instance.Gates.Add(this);
    }

    public void OnJoinedRoom()
    {
        UpdateGateStateOnStart();
    }

    /// <summary>
    /// Only connected non-master clients resync the picture; the master client returns early.
    /// </summary>
    public void UpdateGateStateOnStart()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            return;
        }

        if (PhotonNetwork.isMasterClient)
        {
            return;
        }

        StartCoroutine(UpdateGateState());
    }

    private System.Collections.IEnumerator UpdateGateState()
    {
        // The short wait gives the stream time to deliver gateIndex before it is read.
        yield return new WaitForSeconds(0.25f);

        if (gateIndex >= gatesSprites.Length)
        {
            spr.sprite = gatesSprites.Length > 0 ? gatesSprites[gatesSprites.Length - 1] : null;
            yield break;
        }

        if (gateIndex < gatesSprites.Length)
        {
            spr.sprite = gatesSprites[gateIndex];
        }
    }

    public void BreakGate()
    {
        AudioManager.Instance.PlayEvent("Castle_Door_Break", gameObject);

        debrisParticle.Play();
        gateIndex += 1;

        // Example with three sprites: index 2 becomes 3 here and the method returns, so the third
        // sprite stays shown.
        if (gateIndex == gatesSprites.Length)
        {
            return;
        }

        if (gateIndex < gatesSprites.Length)
        {
            spr.sprite = gatesSprites[gateIndex];
        }
    }

    public void LightParticle()
    {
        if (lightDebrisParticle == null)
        {
            return;
        }

        lightDebrisParticle.Play();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(gateIndex);
        }
        else
        {
            gateIndex = (int)stream.ReceiveNext();
        }
    }
}
