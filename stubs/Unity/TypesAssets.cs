// Stand-in for the Unity engine: assets and media (Sprite, Texture2D pixels, Material, Renderer, AudioClip, AudioSource, ParticleSystem).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    // Pixels kept in memory, row by row from the bottom left, as Unity's.
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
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
        public Texture2D texture;
        public float pixelsPerUnit = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public int sortingOrder;
        public Material material { get => mat ?? (mat = new Material()); set => mat = value; }
    }

    public class MeshRenderer : Renderer { }

    public class AudioClip : Object
    {
        public float length;
    }

    // Plays nothing; records what would be heard (AudioSource.Heard) and keeps the playing state on the game clock.
    public class AudioSource : Behaviour
    {
        public static readonly List<string> Heard = new List<string>();
        public AudioClip clip;
        public float volume = 1f;
        public bool mute, loop;
        bool playing;
        float startedAt;

        public bool isPlaying => playing && clip != null && (loop || Time.time - startedAt < clip.length);
        public void Play()
        {
            playing = true;
            startedAt = Time.time;
            if (clip != null && !mute) Heard.Add(clip.name);
        }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot != null && !mute) Heard.Add(oneShot.name);
        }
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
