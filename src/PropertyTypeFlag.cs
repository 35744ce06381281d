using System;

/// <summary>
/// Used to define the type of properties to get. Buildable as flags, so Game and Actor are 3.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    /// <summary>No property-type flag set.</summary>
    None = 0x00,

    /// <summary>Flag for game-properties.</summary>
    Game = 0x01,

    /// <summary>Flag for actor-properties.</summary>
    Actor = 0x02,

    /// <summary>Flags for all properties in game and actors.</summary>
    GameAndActor = Game | Actor
}
