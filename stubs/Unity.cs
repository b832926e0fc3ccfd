// Stand-in for the Unity engine and its Localization package: only the
// members that the plugins use, computed for real, with no engine behind them.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);

        public static float Max(float a, float b) => Math.Max(a, b);

        public static int Max(int a, int b) => Math.Max(a, b);

        // Equal but for float rounding.
        public static bool Approximately(float a, float b) =>
            Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));

        public static int CeilToInt(float value) => (int)Math.Ceiling(value);

        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator *(Vector3 vector, float factor) => new(vector.x * factor, vector.y * factor, vector.z * factor);
    }

    public record struct Vector3Int(int x, int y, int z);

    public record struct Color(float r, float g, float b, float a);

    public enum TextureFormat
    {
        RGBA32,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Object : Il2CppObjectBase
    {
    }

    public class Texture2D : Object
    {
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        // Bottom row first, as in Unity.
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>
        /// Before any SetPixels the array is null and this throws, whereas Unity returns width ×
        /// height pixels. The constructor here keeps no size or format.
        /// </summary>
        public Color[] GetPixels() => (Color[])_pixels.Clone();

        /// <summary>
        /// Empty here, while Unity uploads the set pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps)
        {
        }
    }

    // A component sits on the object of its transform; a transform's parent
    // is the object above it.
    public class Component : Object
    {
        private Transform _transform;

        public Transform transform
        {
            get => _transform;
            // Unity's Component.transform is read-only. Here the setter also adds the component to
            // the transform's list that GetComponentInParent walks, so a null value throws, and
            // setting it twice lists the component on both transforms.
            set
            {
                _transform = value;
                value.Components.Add(this);
            }
        }

        public T GetComponentInParent<T>() where T : Component
        {
            for (var current = transform; current != null; current = current.parent)
            {
                foreach (var component in current.Components)
                {
                    if (component is T found)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Component> Components = new();

        public Transform parent { get; set; }

        public Vector3 localScale { get; set; } = new(1f, 1f, 1f);
    }

    public class AudioSource : Component
    {
    }

    // Settings of the host: the example and the tests set them.
    public static class Application
    {
        public static string persistentDataPath { get; set; }
    }

    public static class Time
    {
        public static float deltaTime { get; set; }
    }
}

namespace UnityEngine.Localization
{
    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; set; }
    }

    public record struct LocaleIdentifier(string Code);
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
    }
}
