// Stand-in for the Prime31 plugin namespace: the game imports it and uses nothing from it.
namespace Prime31
{
    internal static class Placeholder
    {
    }
}
