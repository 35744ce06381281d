using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts in English, Portuguese and Japanese. The language is the PlayerPrefs value
/// "Language" (0 EN, 1 PT, 2 JP). The texts come from Resources/Localization, a tab-separated table
/// with a header line "key EN PT JP" and one key per line; a key missing from it is shown as is.
/// </summary>
public static class LocalizationText
{
    private const string TextsPath = "Localization";
    private const string FontsPath = "Fonts/";
    private static readonly string[] Languages = { "EN", "PT", "JP" };

    private static Dictionary<string, string[]> _texts;

    public static string GetText(string key)
    {
        if (_texts == null)
        {
            _texts = ReadTexts();
        }

        string[] texts;
        if (!_texts.TryGetValue(key, out texts))
        {
            return key;
        }

        return texts[PlayerPrefs.GetInt("Language", 0)];
    }

    public static string GetLanguage()
    {
        return Languages[PlayerPrefs.GetInt("Language", 0)];
    }

    public static void SetLanguage(string language)
    {
        PlayerPrefs.SetInt("Language", Array.IndexOf(Languages, language));
    }

    /// <summary>
    /// The font for "JP", "PT" or "Normal".
    /// </summary>
    public static Font GetFont(string fontName)
    {
        return Resources.Load<Font>(FontsPath + fontName);
    }

    private static Dictionary<string, string[]> ReadTexts()
    {
        Dictionary<string, string[]> texts = new Dictionary<string, string[]>();
        string[] lines = Resources.Load<TextAsset>(TextsPath).text.Split('\n');

        // The first line is the header.
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd('\r');
            if (line.Length == 0)
                continue;

            string[] cells = line.Split('\t');
            texts[cells[0]] = new[] { cells[1], cells[2], cells[3] };
        }

        return texts;
    }
}
