/*
 * Keeps a tally of wins per player key across scene loads. Whenever the title screen loads, it
 * writes the ranking into its text objects and moves the camera to fit. Only one instance is kept
 * across loads, and AddOrUpdatePlayerScore is how wins are counted.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TotalPlayerWinsController : MonoBehaviour
{
    public static TotalPlayerWinsController Instance;

    private Dictionary<string, int> playerWinsDict;

    private void Awake()
    {
        // Persists so the win tally outlives scene changes; the duplicate copy is destroyed, and
        // OnDestroy takes back its subscription below.
        Object.DontDestroyOnLoad(this);
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Object.Destroy(base.gameObject);
        }
        playerWinsDict = new Dictionary<string, int>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // A duplicate is still subscribed for the load that made it, and this check keeps it from
        // redrawing.
        if (Instance == this || Instance == null)
        {
            DisplayDetailsOnTitle();
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void AddOrUpdatePlayerScore(string key)
    {
        // A key's first win adds it with a count of 1; later wins increment it.
        if (playerWinsDict.ContainsKey(key))
        {
            playerWinsDict[key]++;
        }
        else
        {
            playerWinsDict.Add(key, 1);
        }
    }

    private void DisplayDetailsOnTitle()
    {
        if (SceneManager.GetActiveScene().name != "title screen")
        {
            return;
        }
        // Sorted by wins, most first; OrderByDescending is stable, so ties keep dictionary order.
        var keyValuePairs = playerWinsDict.OrderByDescending(pair => pair.Value);
        string text = "";

        for (var i = 0; i < keyValuePairs.Count(); i++)
        {
            var user = keyValuePairs.ElementAt(i);
            text = text + user.Key + ": " + user.Value + "\n";
            // After the seventh entry, a TextMeshPro color tag is appended, so with nine players
            // the eighth and ninth lines take that color.
            if (i == 6) text += "<color=#E9E9E9>";
        }
        // With no wins, the header is blanked and the camera sits at x 0.51; with any wins it
        // moves to x 2, keeping its other axes.
        if (playerWinsDict.Count == 0)
        {
            text = "";
            // Requires objects named GameRankHeaderText and GameRankDataText in the title scene,
            // each with a TextMeshPro component.
            GameObject.Find("GameRankHeaderText").GetComponent<TextMeshPro>().text = "";
            Vector3 position = Camera.main.transform.position;
            position.x = 0.51f;
            Camera.main.transform.position = position;
        }
        else
        {
            Vector3 position = Camera.main.transform.position;
            position.x = 2f;
            Camera.main.transform.position = position;
        }
        GameObject.Find("GameRankDataText").GetComponent<TextMeshPro>().text = text;
    }

    [ContextMenu("Test add")]
    public void TestAddPlayers()
    {
        // Adds ten wins spread over keys "0" to "14", and a repeated key gets an extra win.
        for (int i = 0; i < 10; i++)
        {
            AddOrUpdatePlayerScore(Random.Range(0, 15) + "");
        }
    }
}
