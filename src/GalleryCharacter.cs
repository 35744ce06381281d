/*
 * Shows one gallery character entry. At start it greys the entry out when the character is locked
 * or missing from the database. While its button is highlighted, it pushes its name and unlock
 * text into the scene's GalleryDisplay.
 */
using UnityEngine;

public class GalleryCharacter : MonoBehaviour
{
    public string CharacterName;
    public bool IsSelected;
    public string CharUnlockText;
    public GameObject DisabledState;
    CustomButton custom;
    void Start()
    {
        custom = GetComponent<CustomButton>();
        // CheckAvailability returns true for locked or unknown characters, so true here means the
        // disabled overlay is shown.
        if (CheckAvailability())
        {
            LockCharacter();
        }
    }
    void Update()
    {
        if (custom.IsHighlighted())
        {
            if (!IsSelected)
            {
                UpdateInfo();
            }
        }
        else
        {
            IsSelected = false;
        }
    }
    public void UpdateInfo()
    {
        IsSelected = true;
        GalleryDisplay galleryDisplay = FindObjectOfType<GalleryDisplay>();
        galleryDisplay.Title.text = LocalizationText.GetText(CharacterName);
        galleryDisplay.Description.LanguageKey = CharUnlockText;
        galleryDisplay.Description.ChangeText();
    }
    public void LockCharacter()
    {
        DisabledState.SetActive(true);
    }

    public bool CheckAvailability()
    {
        Character character = GameManager.Instance.characterDatabase.Characters.Find(x => x.CharacterName == CharacterName);

        if (character == null)
        {
            return true;
        }
        return character.IsLocked;
    }
}
