// Stand-in for UnityEngine.UI, UnityEngine.Events and TMPro's TextMeshProUGUI: plain holders of what
// a UI would draw (the host prints them) and a list of listeners for UnityEvent. Not Unity: only what
// the scripts and the host call.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Behaviour
    {
        public string text;
        public Color color;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in m_listeners.ToArray()) listener();
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
