// Stand-in for Unity UI's Graphic, Image and Text, and TextMeshPro's TMP_Text / TextMeshProUGUI: what
// a UI element shows (colour, fill, text); CrossFadeAlpha fades the colour's alpha over time.
using System;
using System.Collections;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [NonSerialized] private Coroutine m_Fade;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>Fades the colour's alpha to <paramref name="alpha"/> over <paramref name="duration"/>
        /// seconds (at once when the object is inactive or the duration is zero).</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (m_Fade != null)
            {
                StopCoroutine(m_Fade);
                m_Fade = null;
            }
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                SetAlpha(alpha);
                return;
            }
            m_Fade = StartCoroutine(Fade(m_Color.a, alpha, duration));
        }

        private IEnumerator Fade(float from, float to, float duration)
        {
            // As Unity's tween: each frame's step is applied before waiting, so a fade restarted every frame still moves.
            for (float elapsed = 0f; elapsed < duration;)
            {
                elapsed += Time.deltaTime;
                SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            m_Fade = null;
        }

        private void SetAlpha(float alpha)
        {
            Color c = color;
            c.a = alpha;
            color = c;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private float m_FillAmount = 1f;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
