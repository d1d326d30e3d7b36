/*
 * Pulses a UI element's scale while Animate is true, lerping its RectTransform each frame between
 * the minimum and maximum uniform scale; switching Animate off snaps the scale back to one.
 */
using UnityEngine;

public class AnimateButton : MonoBehaviour
{
    [SerializeField]
    private float m_minScale = 1f;
    [SerializeField]
    private float m_maxScale = 1.5f;
    [SerializeField]
    private float m_speedMultiplier = 1f;
    private bool m_animate = false;

    private RectTransform m_rectTransform;

    public bool Animate
    {
        get => m_animate;
        set
        {
            m_animate = value;
            if (!m_animate) Reset();
        }
    }

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (Animate)
        {
            // PingPong goes 0 to 1 and back every 2 / m_speedMultiplier seconds; with the
            // defaults, at Time.time 1.5 it gives 0.5, so the scale is 1.25.
            float palindromeNumer = Mathf.PingPong(Time.time * m_speedMultiplier, 1);
            m_rectTransform.localScale = Vector3.Lerp(new Vector3(m_minScale, m_minScale, m_minScale), new Vector3(m_maxScale, m_maxScale, m_maxScale), palindromeNumer);
        }
    }

    private void Reset()
    {
        m_rectTransform.localScale = Vector3.one;
    }
}
