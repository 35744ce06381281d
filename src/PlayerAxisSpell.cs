/*
 * Krampus spell that inverts movement controls for one random player, or two when there are more
 * than three players. Each target's spell hand shows for 15 seconds. Offline, OnSpellCasted
 * applies this directly and reports the count to LevelStatistics. Online, OnSpellCastedOnline
 * picks the players and sends their view ids by RPC, so every client inverts the same players and
 * then fires the cast events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerAxisSpell : KrampusSpell {
    
    #region Unity Variables

    public GameObject effect;
    
    #endregion

    #region Methods

    #region Public Methods

    public override void OnSpellCasted() {
        base.OnSpellCasted();
        InvertPlayerAxis();
    }

    public override void OnSpellCastedOnline() {
        var players = PlayersToNerf();
        var photonPlayers = players.Select(p => p.PlayerViewId).ToArray();   
        PhotonView.RPC("InvertPlayerAxisOnline", PhotonTargets.All, (object) photonPlayers);
    }

    #endregion

    #region Private Methods

    private void InvertPlayerAxis() {
        List<PlayerBase> playersToNerf = PlayersToNerf();
        if (playersToNerf != null) {
            foreach (var player in playersToNerf) {
                player.PlayerMove.InvertAxis();
                player.GetComponent<KrampusSpellHand>().ActivateHand(15f);
            }
        }
        
        FindObjectOfType<LevelStatistics>().PlayersSwappedByKrampus(playersToNerf.Count);
    }

    [PunRPC]
    public void InvertPlayerAxisOnline(object playerIdsArray) {
        base.OnSpellCastedOnline();
        
        var players = (int[]) playerIdsArray;
        foreach (int playerId in players) {
            PlayerBase player = GameManager.Instance.players.FirstOrDefault(p => p.PlayerViewId == playerId);
            if (player == null) {
                // Stops at the first id it cannot match, so the later players in the array and the
                // cast events are skipped.
                Debug.LogError("PLAYER COULDN'T BE FOUND, SPELL IS NOT CASTED !!!");    
                return;
            }
            player.PlayerMove.OnAxisInverted();
            player.GetComponent<KrampusSpellHand>().ActivateHand(15f);
        }

        Cast.RpcSpellCastedEvents();
    }

    private List<PlayerBase> PlayersToNerf() {
        // For example, 3 players gives 1 target and 4 players gives 2. Picks come from a copy of
        // the list and each pick is removed, so no player is chosen twice.
        int playerCountToNerf = GameManager.Instance.players.Count <= 3 ? 1 : 2;
        var players = GameManager.Instance.players.ToList();
        var selectedPlayers = new List<PlayerBase>();
        for (int i = 0; i < playerCountToNerf; i++) {
            int randomIndex = RandomGenerator.Range(0, players.Count);
            PlayerBase player = players[randomIndex];
            players.Remove(player);
            selectedPlayers.Add(player);
        }

        return selectedPlayers;
    }

    #endregion

    #endregion
}
