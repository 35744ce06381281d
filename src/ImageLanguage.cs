/* Control the Image change */

using UnityEngine;
using UnityEngine.UI;

public class ImageLanguage : MonoBehaviour {

    public Sprite EnglishImage;
    public Sprite PortugueseImage;
    public Sprite JapaneseImage;

    /// <summary>
    /// Either component may be missing; ChangeImage checks each for null before setting its sprite.
    /// </summary>
    private Image Img;
    private SpriteRenderer SptRenderer;

    void Start () {
        Img = GetComponent<Image>();
        SptRenderer = GetComponent<SpriteRenderer>();

        ChangeImage();
    }

    /// <summary>
    /// On first activation this runs before Start, so SptRenderer is still unset and only the Image
    /// changes until Start runs.
    /// </summary>
    void OnEnable()
    {
        Img = GetComponent<Image>();
        ChangeImage();
    }

    public void ChangeImage()
    {
        // Any language code other than JP, EN or PT leaves both sprites as they are.
        switch (LocalizationText.GetLanguage())
        {
            case "JP":
                if(Img != null) { Img.sprite = JapaneseImage; }
                if(SptRenderer != null) { SptRenderer.sprite = JapaneseImage; }
                break;
            case "EN":
                if (Img != null) { Img.sprite = EnglishImage; }
                if (SptRenderer != null) { SptRenderer.sprite = EnglishImage; }
                break;
            case "PT":
                if (Img != null) { Img.sprite = PortugueseImage; }
                if (SptRenderer != null) { SptRenderer.sprite = PortugueseImage; }
                break;
            default:
                break;
        }
    }
}
