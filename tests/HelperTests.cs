/*
 * Checks the game's helper scripts and the title scene's utilities by building small scenes in the
 * stub player, starting each with UnityPlayer.Play and moving game time forward with the
 * statically imported Seconds and Until helpers. Each test plays its own scene, and AddScene
 * replaces a scene of the same name, so a test only sees objects from its own builder.
 * LerpReceiver counts the start and stop messages a lerp sends when useSendMessage is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class HelperTests
{
    /// <summary>
    /// Sits beside a lerp so SendMessage reaches its private methods; both stop names add to
    /// stopped, so the count is the same whichever name a lerp sends.
    /// </summary>
    public class LerpReceiver : MonoBehaviour
    {
        public int started, stopped;

        private void StartedLerp() => started++;

        private void StoppedLerp() => stopped++;

        private void StoppedRectTransformLerp() => stopped++;
    }

    /// <summary>
    /// Each clip has 44100 samples at 44100 Hz, so AudioClip.Create gives it a length of exactly
    /// one second; the MusicPlayer is looked up again after Play because Play runs the builder
    /// itself.
    /// </summary>
    private static MusicPlayer Music(int clips)
    {
        UnityPlayer.AddScene("music", () =>
        {
            MusicPlayer music = new GameObject("Music", typeof(AudioSource), typeof(MusicPlayer)).GetComponent<MusicPlayer>();
            music.musicSource = music.GetComponent<AudioSource>();
            music.musicClips = Enumerable.Range(1, clips).Select(i => AudioClip.Create("song " + i, 44100, 1, 44100, false)).ToArray();
        });
        UnityPlayer.Play("music");
        return GameObject.Find("Music").GetComponent<MusicPlayer>();
    }

    /// <summary>
    /// Listing typeof(RectTransform) in more makes the GameObject constructor give the object a
    /// RectTransform in place of a Transform, which the rect-transform test relies on.
    /// </summary>
    private static T Helper<T>(params System.Type[] more) where T : Component
    {
        UnityPlayer.AddScene("helpers", () => new GameObject("Helper", more.Prepend(typeof(T)).ToArray()));
        UnityPlayer.Play("helpers");
        return GameObject.Find("Helper").GetComponent<T>();
    }

    [Fact]
    public void MusicPlaysRandomClipsWithoutImmediateRepeatsAndStops()
    {
        MusicPlayer music = Music(2);
        var played = new List<AudioClip>();
        float lastStart = -1f;
        Until(() =>
        {
            // Each clip is a second long, so the next one starts a second after the last.
            if (Time.time - lastStart >= 1f)
            {
                played.Add(music.musicSource.clip);
                lastStart = Time.time;
            }
            return played.Count == 8;
        });
        // Skip(1).Zip pairs each clip with the one before it: [a, b, a] gives (b, a) and (a, b),
        // so with two clips the eight recorded must alternate.
        Assert.All(played.Skip(1).Zip(played), pair => Assert.NotEqual(pair.First, pair.Second));
        music.StopMusic();
        // Two seconds is longer than two clip lengths, so this checks that no new clip starts
        // after StopMusic.
        Seconds(2f);
        Assert.False(music.musicSource.isPlaying);
        music.StartMusic();
        Seconds(0.1f);
        Assert.True(music.musicSource.isPlaying);
    }

    [Fact]
    public void LoneClipLoopsAndRestarts()
    {
        MusicPlayer music = Music(1);
        // AudioSource.isPlaying stays true past a clip's one-second length only when loop is set,
        // so three seconds checks that the lone clip loops.
        Seconds(3f);
        Assert.True(music.musicSource.isPlaying);
        Assert.True(music.musicSource.loop);
        music.StopMusic();
        // No frame runs between stop and start, so playback must restart at once.
        music.StartMusic();
        Assert.True(music.musicSource.isPlaying);
    }

    [Fact]
    public void GenericLerpMovesToItsTargetsAndTellsItsStartAndStop()
    {
        GenericLerp lerp = Helper<GenericLerp>(typeof(LerpReceiver));
        var receiver = lerp.GetComponent<LerpReceiver>();
        lerp.lerpPos = lerp.lerpRot = lerp.lerpScale = lerp.useSendMessage = true;
        lerp.timeMax = 1f;
        lerp.endPos = new Vector3(4f, 0f);
        lerp.endRot = new Vector3(0f, 0f, 90f);
        lerp.endScale = Vector3.one * 2f;
        lerp.StartLerp();
        Assert.Equal(1, receiver.started);
        // Halfway through a one-second lerp x is near 2 of 4; the range allows for frame steps and
        // any easing.
        Seconds(0.5f);
        Assert.InRange(lerp.transform.localPosition.x, 1.5f, 2.5f);
        // 0.5 + 0.6 = 1.1 s is past timeMax, so the transform must sit exactly on its targets and
        // the stop message must have come once.
        Seconds(0.6f);
        Assert.Equal(new Vector3(4f, 0f), lerp.transform.localPosition);
        Assert.Equal(Vector3.one * 2f, lerp.transform.localScale);
        Assert.Equal(Quaternion.Euler(0f, 0f, 90f), lerp.transform.localRotation);
        Assert.Equal(1, receiver.stopped);

        // The relative move adds (0, 1) to (4, 0), giving (4, 1) within 0.2 s; 0.3 s is past that.
        lerp.StartLerpToRelativeVectorTimeMax(new Vector3(0f, 1f), 0.2f);
        Seconds(0.3f);
        Assert.Equal(new Vector3(4f, 1f), lerp.transform.localPosition);
        lerp.StartLerpTimeMax(new Vector3(-1f, 0f), 0.5f);
        Seconds(0.2f);
        lerp.StopLerp();
        Vector3 stopped = lerp.transform.localPosition;
        // Half a second after StopLerp the position must not have moved.
        Seconds(0.5f);
        Assert.Equal(stopped, lerp.transform.localPosition);
        lerp.ResetToStart();
        // The expected position is (4, 1), where the interrupted lerp began, not the object's
        // first position.
        Assert.Equal(new Vector3(4f, 1f), lerp.transform.localPosition);
        Assert.Equal(Vector3.one, lerp.transform.localScale);
    }

    [Fact]
    public void GenericLerpSnapToStartAndResetBeforeAnyStart()
    {
        GenericLerp lerp = Helper<GenericLerp>();
        lerp.transform.localPosition = new Vector3(1f, 1f);
        // With snapToStart set, the object is expected back at (1, 1) after the lerp toward (5, 5)
        // has had time to run, and ResetToStart must work before any lerp has started.
        lerp.lerpPos = lerp.lerpScale = lerp.snapToStart = true;
        lerp.endScale = Vector3.one * 3f;
        lerp.ResetToStart();
        Assert.Equal(new Vector3(1f, 1f), lerp.transform.localPosition);
        Assert.Equal(Vector3.one, lerp.transform.localScale);
        lerp.StartLerp(new Vector3(5f, 5f));
        Seconds(0.6f);
        Assert.Equal(new Vector3(1f, 1f), lerp.transform.localPosition);
        lerp.ResetToStart();
        Assert.Equal(Vector3.one, lerp.transform.localScale);
    }

    [Fact]
    public void RectTransformLerpMovesTheAnchoredPosition()
    {
        GenericLerpRectTransform lerp = Helper<GenericLerpRectTransform>(typeof(RectTransform), typeof(LerpReceiver));
        lerp.lerpPos = lerp.useSendMessage = true;
        lerp.endPos = new Vector3(100f, 50f);
        lerp.StartLerpTimeMax(0.4f);
        // 0.5 s is past the 0.4 s lerp; ResetToStart then gives (0, 0), the starting
        // anchoredPosition.
        Seconds(0.5f);
        Assert.Equal(new Vector2(100f, 50f), lerp.rectTransform.anchoredPosition);
        Assert.Equal(1, lerp.GetComponent<LerpReceiver>().stopped);
        lerp.ResetToStart();
        Assert.Equal(new Vector2(0f, 0f), lerp.rectTransform.anchoredPosition);
    }

    [Fact]
    public void TitleUtilitiesRotateWiggleAndShowFramesAndVersion()
    {
        Fresh();
        // Twenty 0.05 s steps make one second of game time; the trophy's y component is then
        // checked against a 50-degree turn about y.
        for (int i = 0; i < 20; i++)
        {
            UnityPlayer.Step(0.05f);
        }
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal("Version: " + Application.version, GameObject.Find("Version Text").GetComponent<TMPro.TextMeshPro>().text);
        Quaternion spin = GameObject.Find("Spinning Trophy").transform.localRotation;
        Assert.Equal(Quaternion.Euler(0f, 50f, 0f).y, spin.y, 3);
        float end = Time.time + 3f;
        // A 0.02 s step runs frames at 50 per second, so the label reads 20.0 ms (50 fps); Single
        // also requires that only one GUI label was drawn.
        Until(() => Time.time > end, 0.02f);
        Assert.Equal("20.0 ms (50 fps)", GUI.labels.Single().text);

        RunWiggle wiggle = Helper<RunWiggle>();
        Seconds(0.3f);
        Assert.NotEqual(Quaternion.identity, wiggle.transform.localRotation);
        // No frame is stepped: disabling must restore the identity rotation at once, and the
        // stub's enabled setter calls OnDisable immediately.
        wiggle.enabled = false;
        Assert.Equal(Quaternion.identity, wiggle.transform.localRotation);
    }
}
