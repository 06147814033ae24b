/*
 * Loads the game settings from Settings.json in StreamingAssets into one persistent instance,
 * which other components read through SecretData.Instance.AllData. The nested serializable classes
 * mirror the JSON layout so JsonUtility can fill them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class SecretData : MonoBehaviour
{
    [Serializable]
    public class GameData
    {
        public GameNameObject ServerSettings;

        public GameNameObject TriviaRacetrack;
    }

    [Serializable]
    public class GameNameObject
    {
        public string GameName;

        public DataObject Data;
    }

    [Serializable]
    public class DataObject
    {
        public string Comment;

        public string Address;

        public int Port;

        public bool DontDisplayIpAddress;

        public string PythonPiperExecutablePath;

        public int TotalQuestions;

        public int QuestionsBeforeLoserBonus;

        public int ShowScoresEveryXQuestions;
    }

    public static SecretData Instance;

    public GameData AllData;

    private void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(this);
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
        string json = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Settings.json"));
        AllData = JsonUtility.FromJson<GameData>(json);
        // Adjusted once right after loading: a value of 3 in the file becomes 4 in memory.
        AllData.TriviaRacetrack.Data.QuestionsBeforeLoserBonus++;
        // An address equal to this literal, ignoring case, is replaced by this machine's first
        // IPv4 address.
        if (AllData.ServerSettings.Data.Address.ToLower() == "x.x.x.x")
        {
            AllData.ServerSettings.Data.Address = GetLocalIPAddress();
        }
        // This line runs on every load, so any path from the file is overwritten with a folder
        // three levels above StreamingAssets, resolved to an absolute path.
        AllData.ServerSettings.Data.PythonPiperExecutablePath = Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, "../../../Jacksbox-Python-Data/piper/"));
    }

    /// <summary>
    /// Returns the first IPv4 address the host name resolves to, or a fixed message string when
    /// there is none.
    /// </summary>
    public static string GetLocalIPAddress()
    {
        foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address.ToString();
            }
        }
        return "Automatic Address Failed";
    }
}
