/*
 * Builds display names from a scene name. The realm is picked by a case-insensitive substring
 * match and defaults to PUNSYLVANIA, and the level title appends the first run of digits.
 */
using System.Text.RegularExpressions;

[System.Serializable]
public class Level
{
    public string RealmName { get; private set; }
    public string LevelName { get; private set; }
    public string SceneName { get; private set; }
    public string GameMode { get; private set; }

    public Level(string sceneName)
    {
        SceneName = sceneName;
        FormatName(sceneName);
    }

    private void FormatName(string sceneName)
    {
        string sceneNameLower = sceneName.ToLower();

        // Example: "Trollmeria_12" gives "12" and LevelName "TROLLMERIA 12"; with no digits Value
        // is empty, leaving a trailing space.
        string trimmedLevelNumber = Regex.Match(sceneNameLower, @"\d+").Value;

        if (sceneNameLower.Contains("noobland"))
        {
            RealmName = "NOOBLAND";
        }
        else if (sceneNameLower.Contains("trollmeria"))
        {
            RealmName = "TROLLMERIA";
        }
        else
        {
            RealmName = "PUNSYLVANIA";
        }

        LevelName = RealmName + " " + trimmedLevelNumber;
    }
}
