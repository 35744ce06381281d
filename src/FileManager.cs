using System.IO;
using UnityEngine;

/// <summary>
/// Reads and writes each realm's level progression, one save file per realm and game mode, in the
/// same "Save Data" folder as the characters file. When a realm has no save file yet, its default
/// progression is read from Resources/Progression/&lt;Realm&gt; and saved.
/// </summary>
public class FileManager
{
    private const string DefaultProgressionPath = "Progression/";

    /// <summary>
    /// The characters file's folder.
    /// </summary>
    private string SavePath
    {
        get { return new CharacterManager().CharactersPath; }
    }

    private string GetFilePath(Realm realm, GameMode gameMode)
    {
        return SavePath + realm + "_" + gameMode + ".sav";
    }

    public LevelData[] LoadData(Realm realm, GameMode gameMode)
    {
        string path = GetFilePath(realm, gameMode);

        if (!File.Exists(path))
        {
            TextAsset defaultProgression = Resources.Load<TextAsset>(DefaultProgressionPath + realm);
            LevelWrapper defaultWrapper = JsonUtility.FromJson<LevelWrapper>(defaultProgression.text);
            SaveData(realm, defaultWrapper, gameMode);
            return defaultWrapper.levels;
        }

        string serialized = File.ReadAllText(path);
        string json = FileSerializer.DeserializeFromString<string>(serialized);
        LevelWrapper wrapper = JsonUtility.FromJson<LevelWrapper>(json);

        return wrapper.levels;
    }

    public void SaveData(Realm realm, LevelWrapper wrapper, GameMode gameMode)
    {
        if (!Directory.Exists(SavePath))
        {
            Directory.CreateDirectory(SavePath);
        }

        string json = JsonUtility.ToJson(wrapper, true);
        File.WriteAllText(GetFilePath(realm, gameMode), FileSerializer.SerializeToString(json));
    }
}
