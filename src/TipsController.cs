/*
 * Shows a random tip: each OnEnable and Start picks a key from Tips, hands it to TextLanguage and
 * refreshes it; on first activation Start's pick shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipsController : MonoBehaviour {

    public Text TextUI;
    public List<string> Tips;
    public TextLanguage TextLanguage;

    private void OnEnable()
    {
        int rand = Random.Range(0, Tips.Count);
        TextLanguage.LanguageKey = Tips[rand];
        TextLanguage.ChangeText();
    }

    // Use this for initialization
    void Start () {
        int rand = Random.Range(0, Tips.Count);
        TextLanguage.LanguageKey = Tips[rand];
        TextLanguage.ChangeText();
    }
}
