// Stand-in for Unity (UnityEngine): the languages the game switches between, numbered as in Unity.
namespace UnityEngine
{
    /// <summary>
    /// A language as the platform names it.
    /// </summary>
    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        Russian = 30,
        Spanish = 34
    }
}
