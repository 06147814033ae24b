using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scenes of example/ with the game server stand-in in this process, on the port of
/// Settings.json, writing into the piper folder that SecretData resolves.
/// </summary>
public static class Play
{
    public static readonly TriviaServer Server;

    static Play()
    {
        Scenes.AddAll();
        var settings = JsonUtility.FromJson<SecretData.GameData>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Settings.json")));
        Server = new TriviaServer(settings.ServerSettings.Data.Port, Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, "../../../Jacksbox-Python-Data/piper/")));
        Server.Start();
    }

    public static TriviaRacetrackController Game => TriviaRacetrackController.Instance;

    public static SecretData.DataObject Trivia => SecretData.Instance.AllData.TriviaRacetrack.Data;

    /// <summary>
    /// Steps frames of dt game seconds until done, failing after 30 s of wall time. A dt of 0 waits
    /// for the server with the game's time standing still.
    /// </summary>
    public static void Until(Func<bool> done, float dt = 0.05f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            UnityPlayer.Step(dt);
            Thread.Sleep(1);
        }
    }

    public static void Seconds(float seconds)
    {
        float end = Time.time + seconds;
        Until(() => Time.time >= end);
    }

    /// <summary>
    /// What the game sent to the server, of one kind.
    /// </summary>
    public static List<string> Sent(string kind)
    {
        lock (Server.Received)
        {
            return Server.Received.Where(m => m.StartsWith(kind)).ToList();
        }
    }

    /// <summary>
    /// Plays the scene afresh, once what the last test's game sent has all reached the server.
    /// </summary>
    public static void Fresh(string scene = null)
    {
        UnityPlayer.Play(scene);
        int seen;
        do
        {
            seen = Server.Received.Count;
            Thread.Sleep(100);
        }
        while (Server.Received.Count != seen);
        lock (Server.Received)
        {
            Server.Received.Clear();
        }
    }

    /// <summary>
    /// The title screen, then the menu's button into the racetrack, once the server has been checked;
    /// settings may be changed on the way.
    /// </summary>
    public static TriviaRacetrackController Racetrack(Action<SecretData.GameData> change = null)
    {
        Fresh();
        change?.Invoke(SecretData.Instance.AllData);
        GameObject.Find("Title Controller").SendMessage("LoadTriviaRacetrack");
        Until(() => Game && Game.connectionText.text != "", 0f);
        return Game;
    }

    public static void Join(params string[] names)
    {
        int count = Game.triviaPlayerData.Count + names.Length;
        foreach (string name in names)
        {
            Server.Send("phone_00_login;" + name);
        }
        Until(() => Game.triviaPlayerData.Count == count, 0f);
    }

    /// <summary>
    /// Starts with the players, skips the intro and waits for the voting on question 0.
    /// </summary>
    public static void Start(params string[] names)
    {
        Join(names);
        Game.StartGameButton();
        Server.Send("phone_skip_intro");
        Voting(0);
    }

    /// <summary>
    /// Waits until the answers of question i are out, and gives the index of the right one.
    /// </summary>
    public static int Voting(int question, Action watch = null)
    {
        Until(() =>
        {
            watch?.Invoke();
            return Game.currentQuestion == question && Game.timerGameObject.activeSelf;
        });
        Until(() => Sent("unity_04_send_answers").Count > question, 0f);
        return Array.FindIndex(Game.answers, a => a.Contains('*'));
    }

    /// <summary>
    /// A phone's answer, once the game has counted it.
    /// </summary>
    public static void Answer(string name, object index)
    {
        var player = Game.triviaPlayerData.Single(p => p.name == name);
        int answered = player.streak + player.wrongStreak;
        Server.Send("phone_05_send_answer;" + name + ";" + index);
        Until(() => player.streak + player.wrongStreak != answered, 0f);
    }

    public static int Wrong(int right) => (right + 1) % 4;
}
