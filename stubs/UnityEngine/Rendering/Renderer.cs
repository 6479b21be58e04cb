// Stand-in for the Unity engine's Renderer, SkinnedMeshRenderer and Material: whether
// the object is drawn and the colour it is drawn in (reading material gives the renderer its own
// copy, as Unity does).
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        internal Material()
        {
            name = "Default-Material";
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        [NonSerialized] private bool m_OwnsMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The renderer's own material: a copy of the shared one made at the first read.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial)
                {
                    Material shared = m_SharedMaterial ?? new Material();
                    m_SharedMaterial = new Material(shared) { name = shared.name + " (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_SharedMaterial;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
