// Stand-in for Unity (UnityEngine): layer names and bit masks of layers.
namespace UnityEngine
{
    /// <summary>
    /// A mask of layers. Layer numbers come from the project's layer list below (Unity's built-in ones and the game's).
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "Player Combat", "Enemy Combat", "Damage Source", "Deflectors", "Obstacles", "Floor", "Mouse Raycast",
            "Menu Mouse Raycast", "Interactables", "Outlines"
        };

        private int mask;

        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int value) => new LayerMask { mask = value };

        /// <summary>The layer number of a name, or -1.</summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(names, layerName);

        /// <summary>The mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) m |= 1 << layer;
            }
            return m;
        }
    }
}
