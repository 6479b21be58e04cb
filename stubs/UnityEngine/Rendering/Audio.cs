// Stand-in for the Unity engine's AudioSource and AudioClip: no sound is made; each source records
// the clips it played and is playing for the clip's length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [NonSerialized] private float m_PlayingUntil = -1f;

        /// <summary>Every clip this source played, in order (what a player near it heard).</summary>
        [NonSerialized] public readonly List<AudioClip> PlayedClips = new List<AudioClip>();

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        /// <summary>True until the last clip started has had its length of time.</summary>
        public bool isPlaying => Time.time < m_PlayingUntil;

        public void Play()
        {
            PlayOneShot(m_Clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null && isActiveAndEnabled)
            {
                PlayedClips.Add(clip);
                m_PlayingUntil = Math.Max(m_PlayingUntil, Time.time + clip.length);
            }
        }

        /// <summary>As in Unity: a temporary "One shot audio" object at the position plays the clip
        /// and is destroyed when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
