// Stand-in for Unity (UnityEngine.UI): the legacy UI text; keeps its string.
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI label holding a string.
    /// </summary>
    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
