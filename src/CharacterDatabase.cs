using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every playable character, as the GameManager's inspector field holds it; shipped as the data file
/// Resources/CharacterDatabase.
/// </summary>
public class CharacterDatabase : ScriptableObject
{
    public List<Character> Characters;
}
