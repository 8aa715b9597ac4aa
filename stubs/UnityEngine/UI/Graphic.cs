// Stand-in for Unity (UnityEngine.UI): the base of the drawn UI components; keeps colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element with a colour and a material, placed by the RectTransform of its object.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        /// <summary>
        /// The material set on the element, else the default UI material that all elements share.
        /// </summary>
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material { name = "Default UI Material" };
                }
                return s_DefaultMaterial;
            }
            set => m_Material = value;
        }

        /// <summary>
        /// The material the element is drawn with; no mask or effect modifies it here.
        /// </summary>
        public virtual Material materialForRendering => material;

        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }
}
