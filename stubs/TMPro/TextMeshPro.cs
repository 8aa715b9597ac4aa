// Stand-in for TextMesh Pro (TMPro): the text component placed in the 3D world.
namespace TMPro
{
    /// <summary>
    /// A TextMesh Pro text in the world, outside any canvas.
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
