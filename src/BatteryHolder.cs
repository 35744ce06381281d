/*
 * Punsylvania's special mechanic: a holder whose battery keeps its graves shut. The battery drains
 * over `timeToDischarge` seconds while the holder is enabled; when it runs flat the holder goes
 * dark and activates each of its graves, which raise their dead. A player carrying a battery can
 * put it in (offline Interact(player), online Interact(playerViewId)): the battery is used up,
 * counted in the player's statistics, and the holder is charged again. Offline the holder drains
 * and discharges locally; online only the master discharges it, through an RPC to every client.
 */
using UnityEngine;

public class BatteryHolder : InteractableObject
{
    public float timeToDischarge;
    public Grave[] graves;

    public bool IsCharged { get; set; }

    private float _chargeTimer;

    public override void Start()
    {
        base.Start();
        Recharge();
    }

    private void Update()
    {
        if (IsDisabled || !IsCharged)
            return;

        _chargeTimer -= Time.deltaTime;
        if (_chargeTimer > 0)
            return;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Discharge();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            IsCharged = false;
            PhotonView.RPC("Discharge", PhotonTargets.All);
        }
    }

    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled)
            return;

        player.IsCarrying = false;
        player.CanDrop = false;
        Destroy(player.Item.gameObject);
        player.Item = null;
        player.RemoveInteractivity(this);
        player.PlayerStatistics.AddBatteryReplaced();
        Recharge();
    }

    public override void Interact(int playerId)
    {
        if (IsDisabled)
            return;

        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        player.IsCarrying = false;
        player.CanDrop = false;
        PhotonNetwork.Destroy(player.Item.gameObject);
        player.Item = null;
        player.RemoveInteractivity(this);
        player.PlayerStatistics.AddBatteryReplaced();
        PhotonView.RPC("Recharge", PhotonTargets.AllViaServer);
    }

    [PunRPC]
    public void Recharge()
    {
        IsCharged = true;
        _chargeTimer = timeToDischarge;
    }

    [PunRPC]
    public void Discharge()
    {
        IsCharged = false;
        for (int i = 0; i < graves.Length; i++)
        {
            graves[i].Activate();
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        var player = other.GetComponent<PlayerInteractions>();
        if (player == null)
            return;

        if (player.IsCarrying && player.Item.itemID == ItemID.Battery)
        {
            player.CheckInteractivity(this);
        }
        else
        {
            player.RemoveInteractivity(this);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var player = other.GetComponent<PlayerInteractions>();
        if (player == null)
            return;

        player.RemoveInteractivity(this);
        Deselect();
    }
}
