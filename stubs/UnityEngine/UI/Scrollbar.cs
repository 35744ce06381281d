// Stand-in for Unity's Scrollbar: a Selectable (the game only derives from it to silence its moves).
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
    }
}
