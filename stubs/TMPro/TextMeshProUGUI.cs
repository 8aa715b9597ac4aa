// Stand-in for TextMesh Pro (TMPro): the UI text component.
namespace TMPro
{
    /// <summary>
    /// A TextMesh Pro text on a canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
