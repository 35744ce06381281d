// Stand-in for Unity's Font: a blank named placeholder (the game's fonts are not here).
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }
    }
}
