// Stand-in for Unity (UnityEngine.UI): an image showing a sprite; keeps sprite and fill amount.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite, filled to fillAmount (0 to 1).
    /// </summary>
    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = System.Math.Clamp(value, 0f, 1f);
        }
    }
}
