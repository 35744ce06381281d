using System;
using UnityEngine;

/// <summary>
/// A playable character: its id (equal to its CharacterId), the text key of its name (e.g.
/// "lblTrainer"), its colour, its art and whether it is still locked. WasSelected marks a character
/// taken by a player in character select and is not saved.
/// </summary>
[Serializable]
public class Character
{
    public int Id;
    public string CharacterName;
    public CharacterId CharacterId;
    public Color Color;
    public Sprite CharacterSprite;
    public Sprite LockedCharacterSprite;
    public RuntimeAnimatorController AnimatorController;
    public RuntimeAnimatorController CheerController;
    public RuntimeAnimatorController IdleDisplayController;
    public bool IsLocked;

    public bool WasSelected { get; set; }

    public Character(int id, string characterName, CharacterId characterId, Color color, Sprite characterSprite, Sprite lockedCharacterSprite,
                     RuntimeAnimatorController animatorController, RuntimeAnimatorController cheerController, RuntimeAnimatorController idleDisplayController)
    {
        Id = id;
        CharacterName = characterName;
        CharacterId = characterId;
        Color = color;
        CharacterSprite = characterSprite;
        LockedCharacterSprite = lockedCharacterSprite;
        AnimatorController = animatorController;
        CheerController = cheerController;
        IdleDisplayController = idleDisplayController;
    }
}
