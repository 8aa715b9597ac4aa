// Stand-in for Unity (UnityEngine): a sprite is a blank asset known by reference and name.
namespace UnityEngine
{
    /// <summary>
    /// A blank sprite asset.
    /// </summary>
    public class Sprite : Object
    {
    }
}
