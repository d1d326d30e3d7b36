// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform, coroutines). Not Unity: only what the scripts and the host call. The
// frame loop that drives these objects is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_lastId;
        internal int m_id = ++s_lastId;
        internal bool m_destroyed;
        string m_name;

        public virtual string name { get => m_name; set => m_name = value; }

        public int GetInstanceID() => m_id;

        internal Object Copy(Dictionary<Object, Object> map)
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_id = ++s_lastId;
            map[this] = copy;
            return copy;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static GameObject Instantiate(GameObject original) =>
            Engine.Instantiate(original, null, original.transform.position, original.transform.rotation);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Instantiate(original, parent, position, rotation);

        // As in Unity, a destroyed object equals null.
        static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.m_destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        bool m_active = true;
        public string tag = "Untagged";

        /// <summary>
        /// RectTransform among the types replaces the Transform, as for UI objects.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform)) AddComponent(type);
            }
            Engine.Register(this);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        internal bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity's SetActive also runs OnEnable or OnDisable on the object's
        /// behaviours at once.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public string tag => m_gameObject.tag;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it runs nothing, while Unity's enabled setter runs
        /// OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        /// <summary>
        /// Runs the routine up to its first yield now; the frame loop resumes it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine.m_done = true;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal int m_resumeFrame;
        internal bool m_done;
    }

    public sealed class WaitForSeconds
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>
    /// World position and rotation go through the parents; parent scale does not move children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Keeps the world position and rotation, as Unity's parent setter does.
        /// </summary>
        public Transform parent
        {
            get => m_parent;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * m_localPosition;
            set => m_localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        internal Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);

        /// <summary>
        /// Carries the world position alone, while Unity's matrix also holds rotation and scale.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => new Matrix4x4(position);

        public IEnumerator GetEnumerator() => m_children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax = new Vector2(1, 1);
    }
}
