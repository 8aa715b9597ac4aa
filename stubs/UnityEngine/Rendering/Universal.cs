// Stand-in for Unity URP (UnityEngine.Rendering.Universal): renderer data whose features are switched on and off; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// A renderer feature (a render pass); it keeps whether it is active.
    /// </summary>
    public class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] private bool m_Active = true;

        public bool isActive => m_Active;

        public void SetActive(bool active)
        {
            m_Active = active;
        }
    }

    /// <summary>
    /// The forward renderer asset and its list of features.
    /// </summary>
    public class ForwardRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures = new List<ScriptableRendererFeature>();
    }
}
