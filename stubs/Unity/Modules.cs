// Stand-in for the Unity engine's scene manager, web requests (local WAV files only), UI and TextMeshPro
// components: only what the game's scripts and the start call.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex { get; internal set; }

        internal Action build;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        public static Scene GetActiveScene() => Engine.active;

        /// <summary>
        /// Loads at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.next = UnityPlayer.scenes.First(s => s.name == sceneName);

        /// <summary>
        /// An index outside the build throws here, where Unity logs an error instead.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.next = UnityPlayer.scenes[sceneBuildIndex];
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        internal string path;

        internal AudioClip clip;

        /// <summary>
        /// Reads the PCM WAV file; the clip's length comes from its header.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                // The file is read synchronously and the operation is done on return, unlike
                // Unity, where the request finishes on later frames.
                byte[] data = File.ReadAllBytes(path);
                int channels = 1, frequency = 1, bits = 16;
                for (int i = 12; i + 8 <= data.Length; i += 8 + BitConverter.ToInt32(data, i + 4))
                {
                    string chunk = Encoding.ASCII.GetString(data, i, 4);
                    if (chunk == "fmt ")
                    {
                        channels = BitConverter.ToInt16(data, i + 10);
                        frequency = BitConverter.ToInt32(data, i + 12);
                        bits = BitConverter.ToInt16(data, i + 22);
                    }
                    else if (chunk == "data")
                    {
                        clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), BitConverter.ToInt32(data, i + 4) / (channels * bits / 8), channels, frequency, false);
                    }
                }
            }
            catch (IOException e)
            {
                Debug.LogError("Cannot load " + path + ": " + e.Message);
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { path = new Uri(uri).LocalPath };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text;

        public Color color;

        public float fontSize;
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
