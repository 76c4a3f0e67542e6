// Stand-in for the Unity engine: assets and media (Sprite, Texture2D pixels, Material, Renderer, AudioClip, AudioSource, ParticleSystem).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureFormat { RGBA32 = 4 }

    public enum SystemLanguage
    {
        Chinese, English, Japanese, Korean
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    // Pixels kept in memory, row by row from the bottom left, as Unity's.
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        // Coordinates wrap around (Unity's default Repeat mode).
        int Index(int x, int y) => ((y % height) + height) % height * width + ((x % width) + width) % width;
        public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = color; }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        // No GPU here: the pixel array is already what a renderer would read.
        public void Apply(bool updateMipmaps = true) { }
    }

    public class Sprite : Object
    {
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public int sortingOrder;
        public Material material { get => mat ?? (mat = new Material()); set => mat = value; }
    }

    public class MeshRenderer : Renderer { }

    public class AudioClip : Object { }

    // Plays nothing: there is no sound here.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute, loop;
        // Nothing sounds: a play or a stop is only recorded.
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    // Alive for `duration` seconds of game time from when it was enabled.
    public class ParticleSystem : MonoBehaviour
    {
        public float duration = 5f;
        float startedAt;
        void OnEnable() { startedAt = Time.time; }
        public bool IsAlive(bool withChildren = true)
        {
            if (Time.time - startedAt < duration) return true;
            if (withChildren)
                foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(false))
                    if (p != this && Time.time - p.startedAt < p.duration) return true;
            return false;
        }
    }
}
