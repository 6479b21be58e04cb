// Stand-in for the Unity engine's Renderer, SkinnedMeshRenderer and Material: whether
// the object is drawn and the colour it is drawn in (each renderer has its own material, as reading
// material gives it in Unity).
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        internal Material()
        {
            name = "Default-Material";
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] private Material m_Material;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The renderer's own material, made at the first read (a copy is not shared).</summary>
        public Material material => m_Material ??= new Material();
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
