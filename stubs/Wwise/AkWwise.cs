// Stand-in for the Wwise integration's AK.Wwise namespace: the game imports it and uses nothing from it.
namespace AK.Wwise
{
    internal static class Placeholder
    {
    }
}
