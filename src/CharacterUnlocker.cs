/*
 * The panel that announces a newly unlocked character at the end of a level. UIManager activates
 * it and calls UnlockCharacter, which shows the character's picture and localized name.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterUnlocker : MonoBehaviour
{
    public Image characterImage;
    public Text characterName;

    public void UnlockCharacter(Character character)
    {
        characterImage.sprite = character.CharacterSprite;
        characterName.text = LocalizationText.GetText(character.CharacterName);
    }
}
