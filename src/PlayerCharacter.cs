/*
 * Ties a Character to the slot index and player name it was chosen for. The constructor builds a
 * new Character from the given fields, so the held Character is a separate object from any
 * Character those values were copied from.
 */
using UnityEngine;

/// <summary>
/// Allows humanoid characters to be flagged as belonging to a player slot.
/// </summary>
[System.Serializable]
public class PlayerCharacter {
    public Character Character { get; private set; }
    public int SlotIndex;
    public string PlayerName;

    public PlayerCharacter(int id, string characterName, CharacterId characterId, Color color, Sprite sprite, Sprite lockedCharacterSprite, RuntimeAnimatorController animatorCon,
                           RuntimeAnimatorController cheerCon, int slotIndex, string playerName, RuntimeAnimatorController displayCon)
    {
        this.Character = new Character(id, characterName, characterId, color, sprite, lockedCharacterSprite, animatorCon, cheerCon, displayCon);
        this.SlotIndex = slotIndex;
        this.PlayerName = playerName;
    }
}
