// Stand-in for Unity (UnityEngine): renderer components that keep materials, colours and line points; nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Base of the renderers: an enabled flag and the materials. As in Unity, reading material or
    /// materials gives this renderer its own copies of the shared materials on first access.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [System.NonSerialized] private bool instanced;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[] { new Material() };
                    instanced = true;
                }
                return materials[0];
            }
            set
            {
                m_Materials = new Material[] { value };
                instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        m_Materials[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]);
                    }
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
        }
    }

    /// <summary>
    /// Renderer of a mesh; only the base state.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Keeps its sprite, tint and drawn size.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }
    }

    /// <summary>
    /// Keeps its points (two at the origin by default, as in Unity), widths and end colours.
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, System.Math.Max(0, value));
        }

        public float startWidth
        {
            get => m_StartWidth;
            set => m_StartWidth = value;
        }

        public float endWidth
        {
            get => m_EndWidth;
            set => m_EndWidth = value;
        }

        public float widthMultiplier
        {
            get => m_WidthMultiplier;
            set => m_WidthMultiplier = value;
        }

        public Color startColor
        {
            get => m_StartColor;
            set => m_StartColor = value;
        }

        public Color endColor
        {
            get => m_EndColor;
            set => m_EndColor = value;
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        /// <summary>
        /// Writes the points from the start of the array, up to positionCount.
        /// </summary>
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, m_Positions, System.Math.Min(positions.Length, m_Positions.Length));
        }
    }

    /// <summary>
    /// A trail keeps no points here, so Clear has nothing to remove.
    /// </summary>
    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }
}
