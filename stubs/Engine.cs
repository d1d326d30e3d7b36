// Stand-in for the Unity player loop, driven by the host: the scene's objects, scene loading, fixed
// 1/60 s frames, lifecycle messages found by reflection, coroutines, NavMeshAgent movement, the
// trigger pass and Destroy at the end of the frame. Not Unity; scripts never call it directly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<int, (string name, Action build)> s_scenes = new Dictionary<int, (string, Action)>();
        static HashSet<(BoxCollider, BoxCollider)> s_touching = new HashSet<(BoxCollider, BoxCollider)>();
        static int? s_pendingScene;

        internal static int frame;
        public static bool quitRequested;
        public static string sceneName;

        /// <summary>
        /// A scene was loaded and its first frame has not run yet.
        /// </summary>
        public static bool sceneLoaded;

        /// <summary>
        /// The live objects of the scene, prefabs left out.
        /// </summary>
        public static IEnumerable<GameObject> Objects => s_objects.ToArray();

        public static void RegisterScene(int index, string name, Action build) => s_scenes[index] = (name, build);

        internal static void LoadScene(int index) => s_pendingScene = index;

        internal static void LoadScene(string name)
        {
            foreach (KeyValuePair<int, (string name, Action build)> scene in s_scenes)
            {
                // A name with no registered scene leaves nothing pending and is silently ignored,
                // where Unity logs an error.
                if (scene.Value.name == name) s_pendingScene = scene.Key;
            }
        }

        /// <summary>
        /// Destroys every scene object, builds the pending scene, then awakes all of its objects.
        /// </summary>
        public static void ApplyPendingLoad()
        {
            if (s_pendingScene == null) return;
            (string name, Action build) scene = s_scenes[s_pendingScene.Value];
            s_pendingScene = null;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.transform.m_parent == null) DestroyNow(go);
            }
            s_coroutines.Clear();
            sceneName = scene.name;
            scene.build();
            Awaken(s_objects.ToArray());
            sceneLoaded = true;
        }

        internal static void Register(GameObject go) => s_objects.Add(go);

        /// <summary>
        /// Takes an object and its children out of the scene: an asset, never awoken or updated.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            s_objects.Remove(go);
            foreach (Transform child in go.transform.m_children) Prefab(child.gameObject);
            return go;
        }

        public static void Press(KeyCode key) => Input.s_down.Add(key);

        public static void HoldVertical(float value) => Input.s_vertical = value;

        public static void Step()
        {
            frame++;
            sceneLoaded = false;
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (behaviour.m_started) Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_done && !coroutine.m_owner.m_destroyed && frame >= coroutine.m_resumeFrame) Advance(coroutine);
            }
            s_coroutines.RemoveAll(c => c.m_done || c.m_owner.m_destroyed);
            foreach (GameObject go in Active())
            {
                NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
                if (agent != null && agent.enabled) agent.Move(FrameTime);
            }
            TriggerPass();
            while (s_destroyQueue.Count > 0)
            {
                Object[] queue = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object obj in queue) DestroyNow(obj);
            }
            ApplyPendingLoad();
            Input.s_down.Clear();
            Input.s_vertical = 0;
        }

        static List<GameObject> Active() => s_objects.FindAll(go => !go.m_destroyed && go.activeInHierarchy);

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in Active())
            {
                foreach (Component component in go.m_components)
                {
                    if (component is MonoBehaviour behaviour && behaviour.enabled) behaviours.Add(behaviour);
                }
            }
            return behaviours;
        }

        /// <summary>
        /// Calls the named method of the script, any visibility, if it has one. An exception is
        /// logged and the frame goes on, as in Unity.
        /// </summary>
        static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                s_messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        static void Awaken(IEnumerable<GameObject> objects)
        {
            foreach (GameObject go in objects)
            {
                foreach (Component component in go.m_components.ToArray())
                {
                    if (!(component is MonoBehaviour)) continue;
                    // Unlike Unity, which skips Awake on inactive objects and OnEnable on disabled
                    // scripts, every MonoBehaviour here gets both, one right after the other.
                    Send(component, "Awake");
                    Send(component, "OnEnable");
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        /// <summary>
        /// null waits one frame, WaitForSeconds the frames that cover its time.
        /// </summary>
        static void Advance(Coroutine coroutine)
        {
            bool running;
            try
            {
                running = coroutine.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                running = false;
            }
            if (!running)
            {
                coroutine.m_done = true;
                return;
            }
            // Waits are rounded up to whole 1/60 s frames, so 0.02 s gives ceil(1.2 − 0.001) = 2
            // frames. Any other yielded value, another coroutine included, waits one frame,
            // whereas Unity waits for a yielded coroutine to finish.
            int frames = coroutine.m_routine.Current is WaitForSeconds wait ? (int)Math.Ceiling(wait.m_seconds / FrameTime - 0.001) : 1;
            coroutine.m_resumeFrame = frame + Math.Max(1, frames);
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null) s_destroyQueue.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component component in go.m_components) DestroyComponent(component);
                go.m_destroyed = true;
                s_objects.Remove(go);
                go.transform.m_parent?.m_children.Remove(go.transform);
            }
            else if (obj is Component component)
            {
                component.m_gameObject.m_components.Remove(component);
                DestroyComponent(component);
            }
        }

        static void DestroyComponent(Component component)
        {
            component.m_destroyed = true;
            // Unlike Unity, no OnDisable is sent before OnDestroy.
            if (component is MonoBehaviour) Send(component, "OnDestroy");
        }

        /// <summary>
        /// Clones the hierarchy and its components, re-points fields that refer into the original
        /// at their clones, places the clone, then awakes it.
        /// </summary>
        internal static GameObject Instantiate(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> clones = new List<GameObject>();
            GameObject clone = Clone(original, map, clones);
            foreach (Object copy in map.Values)
            {
                if (copy is Component component) Repoint(component, map);
            }
            clone.transform.parent = parent;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            s_objects.AddRange(clones);
            Awaken(clones);
            return clone;
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> map, List<GameObject> clones)
        {
            GameObject go = (GameObject)original.Copy(map);
            go.m_components = new List<Component>();
            clones.Add(go);
            foreach (Component component in original.m_components)
            {
                Component copy = (Component)component.Copy(map);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
            }
            go.transform.m_parent = null;
            go.transform.m_children = new List<Transform>();
            foreach (Transform child in original.transform.m_children)
            {
                Transform childCopy = Clone(child.gameObject, map, clones).transform;
                childCopy.m_parent = go.transform;
                go.transform.m_children.Add(childCopy);
            }
            return go;
        }

        static void Repoint(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields whose value is itself an Object are re-pointed; references held
                    // inside lists, arrays or nested serializable classes are not, where Unity's
                    // Instantiate remaps those too.
                    if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object copy)) field.SetValue(component, copy);
                }
            }
        }

        /// <summary>
        /// A pair of enabled colliders that overlap, one a trigger and one with a Rigidbody on its
        /// object or a parent, gets OnTriggerEnter once when the overlap starts.
        /// </summary>
        static void TriggerPass()
        {
            List<(BoxCollider collider, Bounds bounds, GameObject body)> colliders = new List<(BoxCollider, Bounds, GameObject)>();
            foreach (GameObject go in Active())
            {
                foreach (Component component in go.m_components)
                {
                    if (component is BoxCollider collider && collider.enabled) colliders.Add((collider, collider.WorldBounds(), BodyOf(go)));
                }
            }
            HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    // Unlike Unity, only BoxColliders take part, overlap is an axis-aligned box
                    // test that ignores rotation, and neither OnTriggerStay nor OnTriggerExit is
                    // ever sent.
                    if (!(a.collider.isTrigger || b.collider.isTrigger) || (a.body == null && b.body == null) || !a.bounds.Intersects(b.bounds)) continue;
                    touching.Add((a.collider, b.collider));
                    if (s_touching.Contains((a.collider, b.collider))) continue;
                    SendTrigger(a.collider, a.body, b.collider);
                    SendTrigger(b.collider, b.body, a.collider);
                }
            }
            s_touching = touching;
        }

        static GameObject BodyOf(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Rigidbody>() != null) return t.gameObject;
            }
            return null;
        }

        static void SendTrigger(BoxCollider collider, GameObject body, BoxCollider other)
        {
            foreach (Component component in collider.gameObject.m_components.ToArray())
            {
                if (component is MonoBehaviour) Send(component, "OnTriggerEnter", other);
            }
            if (body == null || body == collider.gameObject) return;
            foreach (Component component in body.m_components.ToArray())
            {
                if (component is MonoBehaviour) Send(component, "OnTriggerEnter", other);
            }
        }
    }
}
