/*
 * Checks the title scene and the settings behind it: the menu opening on the first click, settings
 * read into one SecretData that survives scene loads, the address placeholder, the wins ranking,
 * and the test communication scene. Each test starts with Fresh. Settings.json is shared by every
 * test, so the one test that rewrites it puts the shipped text back in a finally block.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

public class TitleTests
{
    private static string SettingsFile => Path.Combine(Application.streamingAssetsPath, "Settings.json");

    [Fact]
    public void FirstClickOpensTheMenuAndTheButtonLoadsTheRacetrack()
    {
        Fresh();
        var title = GameObject.Find("Title Controller").GetComponent<JackboxTitleController>();
        // The menu stays hidden until the first click. Later clicks leave the camera's rotation at
        // identity, and loading the racetrack shows the loading text at once.
        UnityPlayer.Step();
        Assert.False(title.menuCanvasGameobject.activeSelf);
        UnityPlayer.Click();
        UnityPlayer.Step();
        Assert.True(title.menuCanvasGameobject.activeSelf);
        Seconds(1.5f);
        Assert.Equal(Quaternion.identity, Camera.main.transform.localRotation);
        UnityPlayer.Click();
        Seconds(0.1f);
        Assert.Equal(Quaternion.identity, Camera.main.transform.localRotation);

        GameObject.Find("Title Controller").SendMessage("LoadTriviaRacetrack");
        Assert.True(title.loadingTextObject.activeSelf);
        Until(() => SceneManager.GetActiveScene().name == "jack-TriviaRacetrack");
    }

    [Fact]
    public void SettingsAreReadOnceAndKeptAcrossScenes()
    {
        var file = JsonUtility.FromJson<SecretData.GameData>(File.ReadAllText(SettingsFile));
        Fresh();
        SecretData first = SecretData.Instance;
        // The in-memory QuestionsBeforeLoserBonus is one more than the file's. It is the same
        // after a trip through the racetrack and back, and the SecretData instance is unchanged,
        // so the increment is applied once.
        Assert.Equal(file.TriviaRacetrack.Data.QuestionsBeforeLoserBonus + 1, Trivia.QuestionsBeforeLoserBonus);
        Assert.Equal(Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, "../../../Jacksbox-Python-Data/piper/")), first.AllData.ServerSettings.Data.PythonPiperExecutablePath);
        SceneManager.LoadScene("jack-TriviaRacetrack");
        Until(() => SceneManager.GetActiveScene().buildIndex == 1);
        SceneManager.LoadScene(0);
        Until(() => SceneManager.GetActiveScene().buildIndex == 0);
        UnityPlayer.Step();
        Assert.Equal(first, SecretData.Instance);
        Assert.Equal(file.TriviaRacetrack.Data.QuestionsBeforeLoserBonus + 1, Trivia.QuestionsBeforeLoserBonus);
    }

    [Fact]
    public void AddressPlaceholderTakesThisMachinesAddress()
    {
        string shipped = File.ReadAllText(SettingsFile);
        try
        {
            // The placeholder address is replaced at load by this machine's address, which must
            // differ from it.
            File.WriteAllText(SettingsFile, shipped.Replace("\"127.0.0.1\"", "\"X.x.X.x\""));
            Fresh();
            Assert.Equal(SecretData.GetLocalIPAddress(), SecretData.Instance.AllData.ServerSettings.Data.Address);
            Assert.NotEqual("X.x.X.x", SecretData.Instance.AllData.ServerSettings.Data.Address);
        }
        finally
        {
            File.WriteAllText(SettingsFile, shipped);
        }
    }

    [Fact]
    public void WinsRankingOnTheTitle()
    {
        Fresh();
        TextMeshPro header = GameObject.Find("GameRankHeaderText").GetComponent<TextMeshPro>();
        TextMeshPro data = GameObject.Find("GameRankDataText").GetComponent<TextMeshPro>();
        Assert.Equal("", header.text);
        Assert.Equal("", data.text);
        // With no ranking, the camera sits at x 0.51; with one, it moves to 2.
        Assert.Equal(0.51f, Camera.main.transform.position.x);

        string[] names = { "A", "B", "C", "D", "E", "F", "G", "H", "I" };
        for (int i = 0; i < names.Length; i++)
        {
            for (int w = 0; w <= i; w++)
            {
                TotalPlayerWinsController.Instance.AddOrUpdatePlayerScore(names[i]);
            }
        }
        SceneManager.LoadScene("title screen");
        UnityPlayer.Step();
        data = GameObject.Find("GameRankDataText").GetComponent<TextMeshPro>();
        Assert.Equal("I: 9\nH: 8\nG: 7\nF: 6\nE: 5\nD: 4\nC: 3\n<color=#E9E9E9>B: 2\nA: 1\n", data.text);
        Assert.Equal(2f, Camera.main.transform.position.x);

        TotalPlayerWinsController.Instance.TestAddPlayers();
        SceneManager.LoadScene("title screen");
        UnityPlayer.Step();
        data = GameObject.Find("GameRankDataText").GetComponent<TextMeshPro>();
        // After the colour tag is stripped, the wins shown after TestAddPlayers must total 55.
        Assert.Equal(55, data.text.Replace("<color=#E9E9E9>", "").Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Sum(line => int.Parse(line.Split(": ")[1])));
    }

    [Fact]
    public void TestCommunicationShowsEachMessageAndAsksAgain()
    {
        Fresh("test communication");
        var test = GameObject.Find("Test Communication").GetComponent<UnityEngine.UI.Text>();
        UnityPlayer.Step();
        Assert.Equal("Waiting for message from device", test.text);
        Until(() => Sent("unity_01_requestmessage").Count == 1);
        Server.Send("python_04_sendmessage;Ann;Hello there");
        Until(() => test.text == "Ann says:\nHello there");
        // The message stays up for about three seconds: no new request by 2.8 s, and back to
        // waiting with a second request by 3.1 s.
        Seconds(2.8f);
        Assert.Single(Sent("unity_01_requestmessage"));
        Seconds(0.3f);
        Assert.Equal("Waiting for message from device", test.text);
        Until(() => Sent("unity_01_requestmessage").Count == 2);
    }
}
