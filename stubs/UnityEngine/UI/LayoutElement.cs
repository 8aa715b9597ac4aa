// Stand-in for Unity (UnityEngine.UI): a layout element; keeps whether layout groups skip it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Settings of an element for the layout groups; no layout is computed here.
    /// </summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;

        public virtual bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }
    }
}
