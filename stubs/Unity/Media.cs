// Stand-in for the Unity engine's camera, sprites, sound and immediate-mode GUI, and the editor attributes
// the scripts carry: only what the game's scripts and the start call. Sound is printed, not played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public enum AudioType
    {
        WAV
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>
    /// Plays on game time: a clip plays for its length from Play on, a looping one until Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool loop;

        private bool playing;

        private float startedAt;

        public bool isPlaying => playing && clip != null && (loop || Time.time - startedAt < clip.length);

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
            Speakers(clip);
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) => Speakers(clip);

        private static void Speakers(AudioClip clip)
        {
            if (clip != null)
            {
                Console.WriteLine("[sound] " + clip.name);
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;

        public int fontSize;

        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // What OnGUI drew this frame.
        internal static readonly List<(Rect position, string text)> labels = new List<(Rect, string)>();

        public static void Label(Rect position, string text, GUIStyle style) => labels.Add((position, text));
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
    }
}
