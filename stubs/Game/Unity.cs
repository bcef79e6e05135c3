// Stand-in for Unity (UnityEngine): plain objects, components with their Awake, Update and
// OnDestroy messages, a frame loop and CPU-side textures. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Object
    {
        private bool _destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

        /// <summary>Immediate here (Unity waits for the frame's end); a GameObject takes its components with it.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }

            obj._destroyed = true;
            if (obj is GameObject go)
            {
                go.components.ForEach(Destroy);
            }
            else if (obj is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Remove(behaviour);
                behaviour.Send("OnDestroy");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        public bool enabled { get; set; } = true;

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject") => this.name = name;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Runs the component's Awake before returning it, as Unity does.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.Send("Awake");
            }

            return component;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>The engine's frame loop, which a host steps one frame at a time.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame(float unscaledDeltaTime)
        {
            Time.unscaledTime += unscaledDeltaTime;
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour && behaviour.enabled)
                {
                    behaviour.Send("Update");
                }
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Object
    {
        private Color[] _pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub; the texture only keeps width
        /// × height colors, all zero until SetPixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) =>
            _pixels = new Color[width * height];

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        /// <summary>
        /// Takes a copy of an array of any length as the new pixels, while Unity checks the length
        /// against the texture's size.
        /// </summary>
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        /// <summary>
        /// Empty in this stub, where Unity uploads the set pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored in this stub, while Unity uses them to cut and
        /// place the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, name = texture.name };
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sqrt(float f) => (float)Math.Sqrt(f);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }
}
