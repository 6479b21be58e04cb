// Stand-in for the Unity engine's ParticleSystem, Sprite, Texture2D, GUILayout and Gizmos: particles
// hold their start lifetime, GUILayout.Label prints its text, Gizmos draw nothing (they are editor
// only, so nothing is seen in play).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private float m_StartLifetime = 5f;

        public MainModule main => new MainModule { startLifetime = new MinMaxCurve { m_Constant = m_StartLifetime } };

        public void Play()
        {
        }

        /// <summary>The system's main settings (the particles' start lifetime, in seconds).</summary>
        public struct MainModule
        {
            public MinMaxCurve startLifetime;
        }

        public struct MinMaxCurve
        {
            internal float m_Constant;

            public float Evaluate(float time) => m_Constant;
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
            Console.WriteLine(text);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
