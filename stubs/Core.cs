// Stand-in for UnityEngine's services and plain components: Time, Input, Random, Debug,
// Application, SceneManager, the script attributes, and plain stand-ins for the renderer (Camera,
// Renderer, Material, Mesh, textures, sprites), the audio device (AudioSource prints one line per
// sound) and physics (colliders, Rigidbody). Not Unity: only what the scripts and the host call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float time => Engine.frame * Engine.FrameTime;
    }

    public enum KeyCode
    {
        Joystick1Button0,
        Joystick1Button1,
        Joystick1Button2,
        Joystick1Button3,
        Joystick2Button0,
        Joystick2Button1,
        Joystick2Button2,
        Joystick2Button3,
    }

    /// <summary>
    /// Keys go down and the stick is held through Engine, for one frame.
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static float s_vertical;

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Vertical" ? s_vertical : 0;
    }

    public static class Random
    {
        static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => s_random.Next(minInclusive, maxExclusive);
        public static float value => (float)s_random.NextDouble();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quitRequested = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 16f / 9;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Color color;

        /// <summary>
        /// Would hand the texture to the renderer; there is none.
        /// </summary>
        public void SetTexture(string name, Texture value)
        {
        }
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        readonly int m_width;
        Color[] m_pixels;

        public Texture2D(int width, int height)
        {
            m_width = width;
            m_pixels = new Color[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(m_pixels, (y + row) * m_width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();

        /// <summary>
        /// Would upload the pixels to the graphics card; there is none.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect;
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Prints one line `[audio] ...` per sound instead of playing it.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public bool loop;
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"[audio] play {clip.name}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            if (isPlaying) Console.WriteLine($"[audio] stop {clip.name}");
            isPlaying = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Console.WriteLine($"[audio] {clip.name}");
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Centred on the object; rotation is left out of the box's extent.
        /// </summary>
        internal Bounds WorldBounds()
        {
            Vector3 worldSize = Vector3.Scale(transform.lossyScale, size);
            return new Bounds(transform.position, new Vector3(Math.Abs(worldSize.x), Math.Abs(worldSize.y), Math.Abs(worldSize.z)));
        }
    }

    public class Rigidbody : Component
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
