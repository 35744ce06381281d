// Stand-in for Unity's Sprite: a blank named placeholder (the game's art is not here).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }
}
