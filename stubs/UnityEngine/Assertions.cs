// Stand-in for Unity's UnityEngine.Assertions namespace: src imports it and calls none of its members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
