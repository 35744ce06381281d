/*
 * Keeps the character roster in a "Save Data" folder beside the game's data folder. On first run
 * it writes a default roster, and later it loads and rewrites that roster. Each write stores the
 * JsonUtility text, passed through FileSerializer, in characters.sav, and the plain JSON in
 * charactersTest.json. Loading reads only characters.sav and reverses the FileSerializer step.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniLinq;

public class CharacterManager
{
	private const string CharacterSave = "characters.sav";
	
	private char Separator
	{
		get { return Path.AltDirectorySeparatorChar; }
	}
	
	public string RootPath
	{ 
		get
		{
			return Directory.GetParent(Application.dataPath).FullName;
		} 
	}
    
    public string CharactersPath
    {
        get
        {
            return RootPath + Separator + "Save Data" + Separator;
        }
    }

	/// <summary>
	/// Returns true only when the save file was missing and a default roster was written; an
	/// existing file is left untouched and the method returns false.
	/// </summary>
	public bool CreateCharacterFileIfNull(List<Character> characters)
	{
        if (!Directory.Exists(CharactersPath))
        {
            Debug.Log("Directory doesn't exist; creating folder");
            Directory.CreateDirectory(CharactersPath);           
        }

        string path = CharactersPath + Separator + CharacterSave;

		if (!File.Exists(path))
		{
            string testPath = CharactersPath + Separator + "charactersTest.json";

            // The passed list is changed in place, so the caller's characters carry the new lock
            // flags too.
            Character[] chars = UnlockFirstTimeCharacters(characters).ToArray();
            CharacterDataWrapper wrapper = new CharacterDataWrapper
            {
                characters = chars
            };
            string json = JsonUtility.ToJson(wrapper, true);
            string serialized = FileSerializer.SerializeToString(json);
			File.WriteAllText(path, serialized);
            File.WriteAllText(testPath, json);
            return true;
		}
		return false;
	}
	
	public List<Character> LoadCharacterData()
	{
		string path = CharactersPath + Separator + CharacterSave;
		
		string encryptedJson = File.ReadAllText(path);
		// Undoes FileSerializer.SerializeToString from the save methods to get back the JSON text.
		string json = FileSerializer.DeserializeFromString<string>(encryptedJson);

		CharacterDataWrapper wrapper = JsonUtility.FromJson<CharacterDataWrapper>(json);

        return wrapper.characters.ToList();
	}

	public void SaveCharacterData(CharacterDataWrapper wrapper)
	{
		string path = CharactersPath + Separator + CharacterSave;
        string pathTest = CharactersPath + Separator + "charactersTest.json";

		string json = JsonUtility.ToJson(wrapper, true);
      
		string serialized = FileSerializer.SerializeToString(json);
		
		File.WriteAllText(path, serialized);
        File.WriteAllText(pathTest, json);
	}

    /// <summary>
    /// Locks every character, then unlocks those with Id 3, 4, 5 and 6, which gives the starting
    /// roster.
    /// </summary>
    private List<Character> UnlockFirstTimeCharacters(List<Character> characters)
    {
        foreach (Character c in characters)
        {
            c.IsLocked = true;
        }

        characters.FirstOrDefault(c => c.Id == 3).IsLocked = false;
        characters.FirstOrDefault(c => c.Id == 4).IsLocked = false;
        characters.FirstOrDefault(c => c.Id == 5).IsLocked = false;
        characters.FirstOrDefault(c => c.Id == 6).IsLocked = false;

        return characters;
    }
}
