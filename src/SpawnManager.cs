/*
 * Creates player characters in three ways. Offline play builds local players from the selected
 * characters, filling defaults from input devices. Online play uses PhotonNetwork.Instantiate at
 * the slot stored in the player's properties. Auto-join picks a slot from the number of players in
 * the room. Both networked paths send a buffered OnPlayerSpawned RPC so every client sets the same
 * animator, color and name on the networked object. AddPlayerToList keeps GameManager's player
 * list sorted by slot. Awake sets the singleton and reads the character list.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using InControl;
using UniLinq;
using UnityEngine;

public class SpawnManager : MonoBehaviour
{
    /// <summary>
    /// Resources folder prefix, joined with animator controller asset names to load them.
    /// </summary>
    private const string PREFAB_PATH = "Prefabs/Characters/";

    #region Singleton

    public static SpawnManager Instance { get; set; }
    private PhotonView _photonView;

    /// <summary>
    /// Counts every player in the room, the local one included.
    /// </summary>
    public int PlayersInRoom { get { return PhotonNetwork.playerList.Length; } }
    public List<Character> Characters { get; set; }

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        Instance = this;
        // Needs GameManager.Instance to exist before this Awake runs.
        Characters = GameManager.Instance.characterDatabase.Characters;
    }
    #endregion

    #region Methods

    public void SpawnOffline()
    {
        GameManager.Instance.players.Clear();
        var spawnHolder = FindObjectOfType<CharacterSpawnPoint>().transform;
        
        // With no characters selected, defaults are made: one per input device, plus one more when
        // the keyboard is first player, up to 4. Example: two gamepads with the keyboard flag give
        // three, from Characters[0] to Characters[2].
        if (!GameManager.Instance.selectedCharacters.Any())
        {
            var isFirstPlayerKeyboard = Prefs.Instance.KeyboardAsFirstPlayer;
            var keyboardDeviceCount = isFirstPlayerKeyboard ? InputManager.Devices.Count + 1 : InputManager.Devices.Count;
            for (var i = 0; i < keyboardDeviceCount; i++)
            {
                if (i >= 4)
                    break;
                var character = Characters[i];
                var className = character.AnimatorController.name;
                var cheerClassName = character.CheerController.name;
                var idleControllerClassName = character.IdleDisplayController.name;
                var animatorController = Resources.Load<RuntimeAnimatorController>(PREFAB_PATH + className);
                var cheerController = Resources.Load<RuntimeAnimatorController>(PREFAB_PATH + cheerClassName);
                var idleDisplayController = Resources.Load<RuntimeAnimatorController>(PREFAB_PATH + idleControllerClassName);
                GameManager.Instance.selectedCharacters.Add(new PlayerCharacter(character.Id, character.CharacterName, character.CharacterId, character.Color, character.CharacterSprite, character.LockedCharacterSprite, animatorController, cheerController, i, "Player " + i, idleDisplayController));
            }
        }
        
        var numberOfCharacters = GameManager.Instance.selectedCharacters.Count;
        var singlePlayer = false;
        var hadToDisable = false;
        // A lone player gets a second, disabled companion, so the loop runs twice.
        if (numberOfCharacters == 1)
        {
            numberOfCharacters = 2;
            singlePlayer = true;
        }

        for (var i = 0; i < numberOfCharacters; i++)
        {
            var realIndex = i;
            // Trace for one player: at i = 1, i goes back to 0 so character 0 is reused, spawned
            // at spawn point 1 and then disabled. The break below stops the loop, which would
            // otherwise never end.
            if (singlePlayer == true && i == 1)
            {
                i--;
                hadToDisable = true;
                realIndex = 1;
            }
            const string prefabName = "Prefabs/Characters/PFAB_GenericCharacter";
            var playerCharacter = GameManager.Instance.selectedCharacters[i];
            
            // Spawn points are the children of CharacterSpawnPoint, indexed by realIndex, so one
            // child must exist per spawned player.
            var player = (GameObject)Instantiate(Resources.Load<GameObject>(prefabName), spawnHolder.GetChild(realIndex).position, Quaternion.identity);
            var playerBase = player.GetComponent<PlayerBase>();
            GameManager.Instance.players.Add(playerBase);

            playerBase.Color = playerCharacter.Character.Color;
            playerBase.Animator.runtimeAnimatorController = playerCharacter.Character.AnimatorController;
            playerBase.CheerCon = playerCharacter.Character.CheerController;
            playerBase.CharacterID = playerCharacter.Character.Id;
            playerBase.CharacterId = playerCharacter.Character.CharacterId;
            playerBase.PlayerName.MainTextMesh.text = playerCharacter.PlayerName;
            playerBase.PlayerName.MainTextMesh.color = playerCharacter.Character.Color;
            playerBase.PlayerName.ShadowTextMesh.text = playerCharacter.PlayerName;

            playerBase.PlayerInteractions.SetItemHolder();

            // Both the player and the companion are marked single-player, with communication
            // turned off.
            if (singlePlayer == true)
            {
                playerBase.isSinglePlayer = true;
                playerBase.PlayerCommunication.enabled = false;
            }

            // When the keyboard is first, slot 0 uses the keyboard with no device and the rest
            // take gamepad numbers. The companion runs with i = 0, so it gets the keyboard too.
            if (!Prefs.Instance.KeyboardAsFirstPlayer)
            {
                playerBase.PlayerInput.playerNumber = GameManager.Instance.playersNumbers[i];
                playerBase.PlayerInput.MyDevice = playerBase.PlayerInput.GetDevice();
            }
            else
            {
                if(i == 0)
                {
                    playerBase.PlayerInput.playerNumber = PlayerNumber.Keyboard;
                    playerBase.PlayerInput.MyDevice = null;
                }
                else
                {
                    playerBase.PlayerInput.playerNumber = GameManager.Instance.playersNumbers[i];
                    playerBase.PlayerInput.MyDevice = playerBase.PlayerInput.GetDevice();
                }
            }

            if(hadToDisable == true)
            {
                playerBase.PlayerInput.isDisabled = true;
                playerBase.PlayerInput.DisableChar();
                playerBase.PlayerInput.Particle.SetActive(false);
                break;
            }
        }
    }

    public IEnumerator SpawnOnline()
    {
        GameManager.Instance.players.Clear();
        // The list is cleared first, and AddPlayerToList RPCs rebuild it; spawning then waits one
        // second.
        yield return new WaitForSeconds(1f);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Debug.LogError("Player is disconnected and can't be spawned.");
            yield break;
        }

        // The master marks the room as in-game and records the level name in its custom
        // properties.
        if (PhotonNetwork.isMasterClient)
        {
            var room = PhotonNetwork.room;
            var hashtable = new ExitGames.Client.Photon.Hashtable();
            hashtable.Add("GameStatus", "In-game");
            hashtable.Add("LevelName", GameManager.Instance.CanonicalLevelName);
            room.SetCustomProperties(hashtable);
        }

        // The SlotId player property must already hold an int; SpawnOnAutoJoin sets it that way.
        var slotIndex = (int)PhotonNetwork.player.CustomProperties["SlotId"];
        var characterId = GameManager.Instance.SelectedPlayerCharacterOnline.Character.Id;
        const string prefabName = "Prefabs/Characters/PFAB_GenericCharacter";
        var shortNickName = GameManager.Instance.SelectedPlayerCharacterOnline.PlayerName;
        var spawnHolder = FindObjectOfType<CharacterSpawnPoint>().transform;

        var player = PhotonNetwork.Instantiate(prefabName, spawnHolder.GetChild(slotIndex).position, Quaternion.identity, 0);
        var color = GameManager.Instance.SelectedPlayerCharacterOnline.Character.Color;
        // Color goes as separate r, g, b floats. AllBufferedViaServer lets clients who join later
        // replay the setup, in server order.
        _photonView.RPC("OnPlayerSpawned", PhotonTargets.AllBufferedViaServer, player.GetComponent<PlayerBase>().PlayerViewId, slotIndex, characterId, shortNickName, color.r, color.g, color.b);
        // Only the owner announces its player, so each client adds every player once.
        if (player.GetComponent<PhotonView>().isMine)
            _photonView.RPC("AddPlayerToList", PhotonTargets.AllBufferedViaServer, player.GetComponent<PlayerBase>().PlayerViewId);

        LevelMenuManager.Instance.MyPhotonPlayer = player.GetComponent<PlayerBase>();
    }

    public void SpawnOnAutoJoin()
    {
        // The slot is the last index in the player list, so the third to join gets slot 2.
        var slotIndex = PhotonNetwork.playerList.Length - 1;
        var custom = new ExitGames.Client.Photon.Hashtable();
        custom.Add("SlotId", slotIndex);
        PhotonNetwork.player.SetCustomProperties(custom);

        const string prefabName = "Prefabs/Characters/PFAB_GenericCharacter";
        var shortNickName = "PL" + slotIndex;
        var spawnHolder = FindObjectOfType<CharacterSpawnPoint>().transform;

        var player = PhotonNetwork.Instantiate(prefabName, spawnHolder.GetChild(slotIndex).position, Quaternion.identity, 0);
        // Slot 0 gets character id 10, any other slot 13.
        var characterId = slotIndex > 0 ? 13 : 10;
        var color = new Color(0f, 125f / 255f, 1f);
        _photonView.RPC("OnPlayerSpawned", PhotonTargets.AllBufferedViaServer, player.GetComponent<PlayerBase>().PlayerViewId, slotIndex, characterId, shortNickName, color.r, color.g, color.b);

        // This path sends no AddPlayerToList, so GameManager's player list is not filled here.
        LevelMenuManager.Instance.MyPhotonPlayer = player.GetComponent<PlayerBase>();
    }

    #endregion

    #region Photon Messages

    private void OnPhotonPlayerConnected(PhotonPlayer player)
    {

    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {

        // Tells all clients, buffered, by nickname; the OnPlayerLeft handler does nothing.
        _photonView.RPC("OnPlayerLeft", PhotonTargets.AllBuffered, player.NickName);
    }

    [PunRPC]
    public void OnPlayerSpawned(int playerId, int slotIndex, int characterId, string shortNickName, float red, float green, float blue)
    {
        // Every client finds the networked PlayerBase by view id and applies the same setup.
        var playerBase = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerBase>(playerId);
        var character = Characters.FirstOrDefault(c => c.Id == characterId);
        var className = character.AnimatorController.name;
        var cheerClassName = character.CheerController.name;
        var color = new Color(red, green, blue);

        // Only items that exist right now are ignored; items created later still collide.
        IgnoreCollisionWithItems(playerBase.Collider2D);

        playerBase.Animator.runtimeAnimatorController  = Resources.Load<RuntimeAnimatorController>(PREFAB_PATH + className);
        playerBase.CheerCon = Resources.Load<RuntimeAnimatorController>(PREFAB_PATH + cheerClassName);
        playerBase.SlotIndex = slotIndex;
        playerBase.Color = color;
        // Every online player, remote ones included, is set to the Keyboard player number.
        playerBase.PlayerInput.playerNumber = PlayerNumber.Keyboard;
        playerBase.PlayerInput.MyDevice = playerBase.PlayerInput.GetDevice();

        playerBase.CharacterID = character.Id;
        playerBase.CharacterId = character.CharacterId;
        playerBase.PlayerName.MainTextMesh.color = color;
        playerBase.PlayerName.MainTextMesh.text = shortNickName;
        playerBase.PlayerName.ShadowTextMesh.text = shortNickName;

        playerBase.PlayerInteractions.SetItemHolder();

        RenamePlayer(playerBase.gameObject, character.CharacterName);
    }

    [PunRPC]
    public void AddPlayerToList(int playerViewId)
    {
        var player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerBase>(playerViewId);

        GameManager.Instance.players.Add(player);
        // Sorting by SlotIndex gives the same order on every client whatever order the RPCs arrive
        // in. SlotIndex was set by the OnPlayerSpawned sent just before this RPC.
        GameManager.Instance.players = GameManager.Instance.players.OrderBy(p => p.SlotIndex).ToList();
    }

    [PunRPC]
    public void OnPlayerLeft(string playerName)
    {

    }

    private void RenamePlayer(GameObject player, string value)
    {
        var playerBase = player.GetComponent<PlayerBase>();
        // Both names become the character's name, not the player's nickname.
        playerBase.PhotonPlayerName = value;
        player.name = value;
    }

    private void IgnoreCollisionWithItems(Collider2D playerCollider)
    {
        var items = FindObjectsOfType<Item>().ToList();
        foreach (var item in items)
            Physics2D.IgnoreCollision(playerCollider, item.Collider2D);
    }

    #endregion
}
