/*
 * Runs the trivia racetrack scene end to end through the Play helpers. Each test starts from a
 * fresh title scene with Racetrack, which can change the shared settings before the racetrack
 * loads. It then feeds phone messages into the in-process server and waits both on the
 * controller's fields and on the messages the game sent back. Game time moves only while Until or
 * Seconds step frames, so timings are checked in game seconds. The server and SecretData are
 * static and shared, so tests run one at a time, and Fresh drops the previous test's messages.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

public class RacetrackTests
{
    [Fact]
    public void ServerCheckShowsTheAddressAndAsksForTheQuestions()
    {
        // The question count set here before loading shows up as the last field of the
        // generate-questions request, which must be sent exactly once.
        Racetrack(data => data.TriviaRacetrack.Data.TotalQuestions = 7);
        // The connection text joins the loopback address with the port taken from the same
        // settings the server was started with.
        Assert.Equal("127.0.0.1:" + SecretData.Instance.AllData.ServerSettings.Data.Port, Game.connectionText.text);
        Until(() => Sent("unity_01_generate_questions;7").Count == 1);
    }

    [Fact]
    public void ServerCheckErrors()
    {
        // With DontDisplayIpAddress set, the address is masked, while the port is still used for
        // the connection.
        Racetrack(data => data.ServerSettings.Data.DontDisplayIpAddress = true);
        Assert.Equal("xxx.xxx.xxx.xxx", Game.connectionText.text);
        // A python_server reply naming another game turns the title into an error, with the text
        // in titleErrorColor.
        Server.Send("python_server;AnotherGame");
        Until(() => Game.connectNowText.text == "ERROR:");
        Assert.StartsWith("{TriviaRacetrack} server is not running.", Game.connectionText.text);
        Assert.Equal(Game.titleErrorColor, Game.connectionText.color);

        // After play restarts, the port is raised by one before the racetrack scene is loaded
        // directly, so the game aims at a port nobody listens on and reports "may not be running"
        // instead of "is not running".
        UnityPlayer.Play();
        SecretData.Instance.AllData.ServerSettings.Data.Port++;
        SceneManager.LoadScene("jack-TriviaRacetrack");
        Until(() => Game && Game.connectionText.text != "");
        Assert.StartsWith("{TriviaRacetrack} server may not be running.", Game.connectionText.text);
    }

    [Fact]
    public void PlayersJoinWithTheirOwnIconsAndAreConfirmed()
    {
        Racetrack();
        // Two joins leave 18 in allIcons; each player gets a different sprite, Ann is placed at
        // (-3, 1) and Bob at (1, -1), and the count text turns to the valid colour.
        Join("Ann", "Bob");
        var ann = Game.triviaPlayerData[0];
        var bob = Game.triviaPlayerData[1];
        Assert.NotEqual(ann.titleGameobject.GetComponent<SpriteRenderer>().sprite, bob.titleGameobject.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(18, Game.allIcons.Count);
        Assert.Equal("Bob", bob.titleGameobject.GetComponentInChildren<TMPro.TextMeshPro>().text);
        Assert.Equal(new Vector3(-3f, 1f), ann.titleGameobject.transform.position);
        Assert.Equal(new Vector3(1f, -1f), bob.titleGameobject.transform.position);
        Assert.Equal("Players: 2", Game.titleParticipantText.text);
        Assert.Equal(Game.titleValidColor, Game.titleParticipantText.color);
        // Only the first player to join, Ann, is confirmed with True; Bob's confirmation carries
        // False.
        Until(() => Sent("unity_confirmation_login;Bob;TriviaRacetrack;False").Count == 1);
        Assert.Single(Sent("unity_confirmation_login;Ann;TriviaRacetrack;True"));
        Join("Dee", "Eve", "Fay", "Gus");
        // The scene's icons are "animal 1" to "animal 20", and iconIndex keeps naming the player's one.
        Assert.All(Game.triviaPlayerData, p => Assert.Equal("animal " + (p.iconIndex + 1), p.titleGameobject.GetComponent<SpriteRenderer>().sprite.name));

        // Before the start, a repeated name is refused with duplicate_name. After StartGameButton,
        // a known name is confirmed again with False and a new one is refused with no_new_players,
        // so the count stays at six.
        Server.Send("phone_00_login;Ann");
        Until(() => Sent("unity_error;Ann;duplicate_name").Count == 1);
        Game.StartGameButton();
        Server.Send("phone_00_login;Ann");
        Server.Send("phone_00_login;Cy");
        Until(() => Sent("unity_error;Cy;no_new_players").Count == 1);
        Assert.Single(Sent("unity_confirmation_login;Ann;TriviaRacetrack;False"));
        Assert.Equal(6, Game.triviaPlayerData.Count);
    }

    [Fact]
    public void IntroPlaysWithPlayersOnlyAndCanBeSkipped()
    {
        Racetrack();
        // With no players, neither a skip nor the start button leaves the title: the intro canvas
        // stays hidden.
        Server.Send("phone_skip_intro");
        Seconds(0.5f);
        Game.StartGameButton();
        Assert.True(Game.titleCanvas.activeSelf);
        Assert.False(Game.introCanvas.activeSelf);

        Join("Ann");
        Game.triviaPlayerData[0].iconIndex = 12;
        Game.StartGameButton();
        // With a player, the start shows the intro and plays a clip named "intro ". The skip then
        // asks for question 0, hides the title icons, starts the gameplay music and puts the
        // camera at (0, 0, -10).
        Assert.True(Game.introCanvas.activeSelf);
        Assert.StartsWith("intro ", Game.audioSource.clip.name);
        Server.Send("phone_skip_intro");
        Until(() => Sent("unity_02_get_question;0").Count == 1, 0f);
        Assert.False(Game.introCanvas.activeSelf);
        Assert.False(Game.triviaPlayerData[0].titleGameobject.activeSelf);
        Assert.True(Game.gameplayMusicPlayer.musicSource.isPlaying);
        Assert.Equal(new Vector3(0f, 0f, -10f), Camera.main.transform.position);
    }

    [Fact]
    public void SpecialAnimalIsHighlightedAtItsIconsTiming()
    {
        Racetrack();
        Join("Ann", "Bob");
        // Bob's icon 5 picks the special intro clip at that index instead of a plain one.
        Game.triviaPlayerData[0].iconIndex = 12;
        Game.triviaPlayerData[1].iconIndex = 5;
        Game.StartGameButton();
        Assert.Equal(Game.specialIntroAnimalIcons[5], Game.audioSource.clip);
        Transform bob = Game.triviaPlayerData[1].titleGameobject.transform;
        // Bob's title sprite keeps scale 1 until 0.1 s before specialAnimalIntroTimings[5]. By 0.1
        // s after it, the sprite has shrunk to 0.8 and carries the highlight clone as a child.
        Seconds(Game.specialAnimalIntroTimings[5] - 0.1f);
        Assert.Equal(Vector3.one, bob.localScale);
        Seconds(0.2f);
        Assert.Equal(new Vector3(0.8f, 0.8f, 0.8f), bob.localScale);
        Assert.Equal(bob, GameObject.Find("Player Highlight(Clone)").transform.parent);
    }

    [Fact]
    public void QuestionIsReadThenTheAnswersGoOut()
    {
        Racetrack();
        Join("Ann");
        Game.StartGameButton();
        Server.Send("phone_skip_intro");
        Until(() => Game.questionText.gameObject.activeSelf);
        // The first question reads clip trivia-0, and the header counts out of 10 from the default
        // settings.
        Assert.Equal("trivia-0", Game.audioSource.clip.name);
        Assert.Equal("Question\n1 / 10", Game.currentQuestionText.text);
        Assert.StartsWith("What is", Game.questionText.text);
        float readEnds = Time.time + Game.audioSource.clip.length;
        // Voting returns only after the read clip's full length has passed. The star that marks
        // the right answer is in Game.answers but stripped from every shown text.
        int right = Voting(0);
        Assert.True(Time.time >= readEnds);
        Assert.DoesNotContain(Game.answerTexts, a => a.text.Contains('*'));
        Assert.Equal(Game.answers[right].Replace("*", ""), Game.answerTexts[right].text);
        Assert.True(Game.timerGameObject.activeSelf);
        // Before any loser bonus is due, the answers message ends with the empty loser fields ---,
        // X and -1.
        Assert.EndsWith(";---;X;-1", Sent("unity_04_send_answers").Single());
        // The horse of the voting timer moves right as game time passes.
        float x = Game.timerHorseLerp.transform.localPosition.x;
        Seconds(1f);
        Assert.True(Game.timerHorseLerp.transform.localPosition.x > x);
    }

    [Fact]
    public void FailsafeStopsAnOverlongQuestion()
    {
        Racetrack();
        Join("Ann");
        // With the failsafe at 0.5 s, voting opens 0.5 to 0.7 game seconds after the question
        // shows, before the clip ends. The failsafe also marks the question as finished speaking.
        Game.longestQuestionFailsafeTimerMax = 0.5f;
        Game.StartGameButton();
        Server.Send("phone_skip_intro");
        Until(() => Game.questionText.gameObject.activeSelf);
        float start = Time.time;
        Until(() => Game.timerGameObject.activeSelf);
        Assert.InRange(Time.time - start, 0.5f, 0.7f);
        Assert.True(Game.finishedSpeakingQuestion);
    }

    [Fact]
    public void StreakScoringAndWrongAnswers()
    {
        Racetrack(data => data.TriviaRacetrack.Data.TotalQuestions = 4);
        Start("Ann", "Bob");
        // Bob sends a non-number, an out-of-range 9 and -1. Answer waits for streak plus
        // wrongStreak to change, so each of these must still be counted, as a wrong answer,
        // raising wrongStreak to 1, 2 and 3.
        object[] bob = { "x", 9, -1 };
        var annScores = new int[4];
        for (int q = 0; q < 4; q++)
        {
            int right = Voting(q);
            Answer("Ann", right);
            Answer("Bob", q < 3 ? bob[q] : right);
            // The round ends once both have answered, which shows as the q-th reset_to_waiting.
            Until(() => Sent("unity_reset_to_waiting").Count > q, 0f);
            annScores[q] = Game.triviaPlayerData[0].score;
            Assert.Equal(q < 3 ? q + 1 : 0, Game.triviaPlayerData[1].wrongStreak);
        }
        // Ann's gains of 2, 3, 4 and then 4 again show points rising with her streak. Bob's single
        // right answer at the end clears his wrongStreak and earns 2, like a first right answer.
        Assert.Equal(new[] { 2, 5, 9, 13 }, annScores);
        Assert.Equal(2, Game.triviaPlayerData[1].score);
        Assert.Equal(1, Game.triviaPlayerData[1].streak);
    }

    [Fact]
    public void HorseTimerRevealsWhenNotAllAnswered()
    {
        Racetrack();
        Start("Ann", "Bob");
        int right = Voting(0);
        Answer("Ann", right);
        // With Bob silent, nothing resets until a second before the horse timer's timeMax. When it
        // runs out, the right answer is revealed and one reset is sent.
        Seconds(Game.timerHorseLerp.timeMax - 1f);
        Assert.Empty(Sent("unity_reset_to_waiting"));
        Until(() => Game.answerCorrectIcons[right].activeSelf && Sent("unity_reset_to_waiting").Count == 1);
    }

    [Fact]
    public void RevealThenScoresOnScheduleRelativeToTheLeader()
    {
        // Scores are set to show after every question, yet the watcher, run while waiting for each
        // vote, must see the score canvas only with currentQuestion at 1 or 2: none after the
        // first question and none after the last, which goes to the ranking.
        Racetrack(data =>
        {
            data.TriviaRacetrack.Data.TotalQuestions = 4;
            data.TriviaRacetrack.Data.ShowScoresEveryXQuestions = 1;
        });
        Start("Ann", "Bob");
        var scoresAfter = new System.Collections.Generic.HashSet<int>();
        void Watch()
        {
            if (Game.scoreCanvas.activeSelf)
            {
                scoresAfter.Add(Game.currentQuestion);
            }
        }
        for (int q = 0; q < 4; q++)
        {
            int right = Voting(q, Watch);
            Answer("Ann", q < 2 ? Wrong(right) : right);
            Answer("Bob", Wrong(right));
            Until(() => Game.answerCorrectIcons[right].activeSelf);
            // On reveal, the right answer grows to 1.2 and a wrong one shrinks to 0.3.
            Assert.Equal(Vector3.one * 1.2f, Game.answerLerps[right].rectTransform.localScale);
            Assert.Equal(Vector3.one * 0.3f, Game.answerLerps[Wrong(right)].rectTransform.localScale);
            if (q == 1 || q == 2)
            {
                // After question 1 every score is still zero, and both markers stay at the start.
                Until(() => Game.scoreCanvas.activeSelf);
                // Three seconds let the markers settle. After question 2, Ann, the leader with 2
                // points, sits at the track's centre point, while Bob at 0 stays at the top-left
                // start.
                Seconds(3f);
                Assert.Equal(q == 2 ? Game.scoreTrackCenterPoint.position.x : Game.scoreTrackTopLeft.position.x, Game.triviaPlayerData[0].scoreGameobject.transform.position.x, 3);
                Assert.Equal(Game.scoreTrackTopLeft.position.x, Game.triviaPlayerData[1].scoreGameobject.transform.position.x, 3);
                Assert.Equal("Score: " + (q == 2 ? 2 : 0), Game.triviaPlayerData[0].scoreGameobject.GetComponent<triviaScorePlayerData>().streakText.text);
            }
        }
        Until(() => Game.rankingPedestalGameobject.activeSelf);
        Assert.Equal(new[] { 1, 2 }, scoresAfter);
    }

    [Fact]
    public void LoserBonusAnnouncedThenSentAndALongLoserCalledOutOnce()
    {
        Racetrack(data =>
        {
            data.TriviaRacetrack.Data.TotalQuestions = 6;
            // The loser bonus starts at question 2. The first two answers messages carry the empty
            // loser fields; later ones name Bob, a wrong answer index and loserBonusIndex. Split
            // with a limit of 6 keeps everything after the fifth separator in field 5.
            data.TriviaRacetrack.Data.QuestionsBeforeLoserBonus = 2;
        });
        Start("Ann", "Bob");
        int callouts = 0;
        bool wasCallout = false;
        // Counts the frames where the Bob callout clip starts, so one long play counts once. Bob
        // is wrong every round, yet must be called out exactly once over the game.
        void Watch()
        {
            bool callout = Game.audioSource.clip && Game.audioSource.clip.name == "trivia-callout-Bob";
            callouts += callout && !wasCallout ? 1 : 0;
            wasCallout = callout;
        }
        for (int q = 0; q < 6; q++)
        {
            int right = Voting(q, Watch);
            string loser = Sent("unity_04_send_answers")[q].Split(';', 6)[5];
            if (q < 2)
            {
                Assert.Equal("---;X;-1", loser);
            }
            else
            {
                string[] part = loser.Split(';');
                Assert.Equal("Bob", part[0]);
                Assert.DoesNotContain("*", Game.answers[int.Parse(part[1])]);
                Assert.Equal(Game.loserBonusIndex.ToString(), part[2]);
            }
            Answer("Ann", right);
            Answer("Bob", Wrong(right));
            if (q == 1)
            {
                // After question 1 the bonus is announced with the clip, the clipboard and the
                // sprite that loserBonusIndex selects.
                Until(() => Game.loserBonusCanvas.activeSelf);
                Assert.Equal(Game.loserBonusClips[Game.loserBonusIndex], Game.audioSource.clip);
                Assert.True(Game.gameplayLoserClipboardGameobject.activeSelf);
                Assert.Equal(Game.loserBonusSprites[Game.loserBonusIndex], Game.gameplayLoserClipboardIcon.sprite);
            }
        }
        Until(() =>
        {
            Watch();
            return Game.rankingPedestalGameobject.activeSelf;
        });
        Assert.Equal(1, callouts);
    }

    [Fact]
    public void ResultsRankTheTopThreeAndCountWinsForTiedLeaders()
    {
        Racetrack(data => data.TriviaRacetrack.Data.TotalQuestions = 2);
        // A chance of 1 forces the long drum roll, whose second light effect is on by 14.1 s.
        Game.chanceForLongDrumRoll = 1;
        Start("Ann", "Bob", "Cy");
        for (int q = 0; q < 2; q++)
        {
            int right = Voting(q);
            Answer("Ann", right);
            Answer("Bob", right);
            Answer("Cy", Wrong(right));
        }
        Until(() => Game.rankingPedestalGameobject.activeSelf);
        Assert.False(Game.gameplayMusicPlayer.musicSource.isPlaying);
        Assert.Equal(Game.drumRollLongClip, Game.audioSource.clip);
        Seconds(14.1f);
        Assert.True(Game.drumLongLightEffect2.activeSelf);
        Until(() => Game.resultsScreenCanvas.activeSelf);
        Assert.False(Game.drumLongLightEffect1.activeSelf);
        // Ann and Bob tie at 5 (2 then 3) and share first place; Cy at 0 takes second, and the
        // third score text stays null.
        Assert.Equal(new[] { "Score: 5", "Score: 0", null }, Game.placeScoreTexts.Select(t => t.text));
        foreach (var player in Game.triviaPlayerData)
        {
            Vector3 offset = player.titleGameobject.transform.position - Game.placeTransforms[player.score == 5 ? 0 : 1].position;
            // Each title sprite must lie within 0.2 units of its place, compared as a squared
            // distance of 0.04 with a small tolerance.
            Assert.True(offset.x * offset.x + offset.y * offset.y + offset.z * offset.z <= 0.04f + 1e-5f);
            Assert.True(player.titleGameobject.activeSelf);
        }
        Until(() => Game.creditsLerp.GetComponent<RectTransform>().anchoredPosition.y > -600f);
        Assert.StartsWith("outro ", Game.audioSource.clip.name);
        Assert.True(Game.triviaPlayerData[0].titleGameobject.GetComponent<RunWiggle>().enabled);
        Seconds(2f);
        Assert.Equal(new Vector3(2f, 0f, -10f), Camera.main.transform.position);

        Game.BackToMainMenu();
        Until(() => SceneManager.GetActiveScene().name == "title screen");
        // Both tied leaders get a win on the title ranking.
        Assert.Equal("Ann: 1\nBob: 1\n", GameObject.Find("GameRankDataText").GetComponent<TMPro.TextMeshPro>().text);

        // A lone player with no points is still shown in first place with Score: 0, but is not
        // counted as a win.
        Racetrack(data => data.TriviaRacetrack.Data.TotalQuestions = 1);
        Start("Dee");
        Answer("Dee", Wrong(Voting(0)));
        Until(() => Game.resultsScreenCanvas.activeSelf);
        Assert.Equal("Score: 0", Game.placeScoreTexts[0].text);
        Game.BackToMainMenu();
        Until(() => SceneManager.GetActiveScene().name == "title screen");
        Assert.DoesNotContain("Dee", GameObject.Find("GameRankDataText").GetComponent<TMPro.TextMeshPro>().text);
    }

    [Fact]
    public void FailsafeJumpsToResultsAndTheGameCanBeLeftOrRestarted()
    {
        Racetrack();
        Start("Ann");
        // The failsafe jumps straight to the ranking and then the results, hides the timer and
        // leaves currentQuestion at 0.
        Game.FailsafeActivated();
        Assert.True(Game.rankingPedestalGameobject.activeSelf);
        Assert.False(Game.timerGameObject.activeSelf);
        Until(() => Game.resultsScreenCanvas.activeSelf);
        Assert.Equal(0, Game.currentQuestion);

        TriviaRacetrackController old = Game;
        // A restart reloads the racetrack scene with a new controller and no players, and tells
        // the phones to reload.
        Game.restartGame();
        Until(() => Game != old && Sent("unity_reload_webpage").Count == 1);
        Assert.Equal("jack-TriviaRacetrack", SceneManager.GetActiveScene().name);
        Assert.Empty(Game.triviaPlayerData);

        // The socket is taken before leaving, because the scene change replaces the instance.
        // Going back to the title stops question generation and closes that socket.
        SocketTriviaRacetrack socket = SocketTriviaRacetrack.Instance;
        Game.BackToMainMenu();
        Until(() => SceneManager.GetActiveScene().buildIndex == 0 && Sent("unity_01_stop_generate_questions").Count == 1);
        Assert.Equal(WebSocketSharp.WebSocketState.Closed, socket.webSocket.ReadyState);
    }
}
