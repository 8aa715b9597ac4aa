// Stand-in for Unity (UnityEngine.UI): the base of the controls that can be selected and used.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A control that is interactable unless switched off itself or by a CanvasGroup above it.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        /// <summary>
        /// The target graphic as an Image; when none was set, the Graphic on this object, as Unity's editor sets it.
        /// </summary>
        public Image image
        {
            get => (m_TargetGraphic ??= GetComponent<Graphic>()) as Image;
            set => m_TargetGraphic = value;
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Called when the control becomes selected; it only changes how the control looks, and nothing is drawn here.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }
}
