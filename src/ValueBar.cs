using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar filled to a fraction of its length, with a marker placed at another fraction.
/// </summary>
public class ValueBar : MonoBehaviour
{
    [SerializeField]
    private Image m_fill;
    [SerializeField]
    private RectTransform m_limitMarker;

    public void DefineValue(float value)
    {
        m_fill.fillAmount = value;
    }

    /// <summary>
    /// Anchors the marker at that fraction of the bar, for example 0.5 at its middle.
    /// </summary>
    public void DefineLimit(float value)
    {
        m_limitMarker.anchorMin = new Vector2(value, m_limitMarker.anchorMin.y);
        m_limitMarker.anchorMax = new Vector2(value, m_limitMarker.anchorMax.y);
    }
}
