/* Script name:TextLanguage
 * Desc: text correction(update) 
 * */

using UnityEngine;
using UnityEngine.UI;

public class TextLanguage : MonoBehaviour
{
    /// <summary>
    /// Looked up again on each ChangeText call rather than cached once.
    /// </summary>
    private Text uiText;
    public string LanguageKey;
    public bool UpperCase;

    void Start () {
        ChangeText();
    }

    /// <summary>
    /// On first activation OnEnable runs before Start, so the text is set twice.
    /// </summary>
    void OnEnable()
    {
        ChangeText();
    }

    public void ChangeText()
    {
        // Get the text for the language set on the Option panel

        uiText = GetComponent<Text>();

        // With an empty key the current text stays, but the font below is still switched.
        if (!string.IsNullOrEmpty(LanguageKey))
        {
            uiText.text = LocalizationText.GetText(LanguageKey);

            if (UpperCase)
            {
                uiText.text = uiText.text.ToUpper();
            }
        }
        
        // JP and PT get their own fonts; any other language, EN included, gets Normal.
        if (LocalizationText.GetLanguage() == "JP")
        {
            uiText.font = LocalizationText.GetFont("JP");
        }
        else if (LocalizationText.GetLanguage() == "PT")
        {
            uiText.font = LocalizationText.GetFont("PT");
        }
        else
        {
            uiText.font = LocalizationText.GetFont("Normal");
        }
    }
}
