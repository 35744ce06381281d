/*
 * Serializable holder that lets JsonUtility write and read a character array.
 */
using System;

[Serializable]
public class CharacterDataWrapper
{
    public Character[] characters;
}
