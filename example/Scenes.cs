/*
 * Registers three scene builders with UnityPlayer under fixed names. Each builder creates its
 * objects in code, adds their components and fills the scripts' fields, much as a scene file
 * would. Small helpers create an object under an optional parent, place it, set its text, hide it,
 * or make its sprites and audio. Main calls AddAll before UnityPlayer.Run, so a builder runs only
 * when its scene is loaded. Engine.Load wakes scripts in creation order, so the order of the Make
 * calls inside a builder is also the order of their Awake calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PimDeWitte.UnityMainThreadDispatcher;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's three scenes, built in code as the editor saved them. The art is blank: placeholder sprites
/// and clips of silence.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These strings are the names the scenes are registered under; Main passes its first argument,
    /// or null, to UnityPlayer.Run.
    /// </summary>
    public static void AddAll()
    {
        UnityPlayer.AddScene("title screen", TitleScreen);
        UnityPlayer.AddScene("jack-TriviaRacetrack", TriviaRacetrack);
        UnityPlayer.AddScene("test communication", TestCommunicationScene);
    }

    /// <summary>
    /// Each listed component type is added to the new object. With no types it has only its
    /// Transform. A null parent leaves it at the root.
    /// </summary>
    private static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// The position is set after parenting, so x and y are local to the parent, and z is 0. For
    /// example, ("Name", icon.transform, 0f, -0.6f) sits 0.6 units below the icon. With T =
    /// Transform the result is the object's own transform, which is how the empty position markers
    /// below are made.
    /// </summary>
    private static T Make<T>(string name, Transform parent = null, float x = 0f, float y = 0f) where T : Component
    {
        T component = Make(name, parent, typeof(T)).GetComponent<T>();
        component.transform.localPosition = new Vector3(x, y);
        return component;
    }

    /// <summary>
    /// The label sits at the parent's local origin; callers move it afterwards where needed.
    /// </summary>
    private static T Text<T>(string name, Transform parent, string text) where T : TMP_Text
    {
        T label = Make<T>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>
    /// Returns the same object so it can be hidden inline. Its children stay hidden with it until
    /// something calls SetActive(true) on it.
    /// </summary>
    private static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The object gets a RectTransform, the visible component given as shown (an Image or a
    /// TextMeshProUGUI), and the lerp. Only the position lerp is switched on; callers set endPos,
    /// or leave it at its default.
    /// </summary>
    private static GenericLerpRectTransform RectLerp(string name, Transform parent, Type shown)
    {
        var lerp = Make(name, parent, typeof(RectTransform), shown, typeof(GenericLerpRectTransform)).GetComponent<GenericLerpRectTransform>();
        lerp.lerpPos = true;
        return lerp;
    }

    private static Sprite Art(string name) => new Sprite { name = name };

    /// <summary>
    /// Mono at 44100 Hz with 44100 × seconds samples, truncated: 3 s gives 132300 samples and 0.3 s
    /// gives 13230.
    /// </summary>
    private static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    /// <summary>
    /// Names are numbered from 1: Clips("intro", 2, 3f) gives "intro 1" and "intro 2", each 3 s
    /// long.
    /// </summary>
    private static AudioClip[] Clips(string name, int count, float seconds = 1f) => Enumerable.Range(1, count).Select(i => Clip(name + " " + i, seconds)).ToArray();

    private static void TitleScreen()
    {
        Make<SecretData>("SecretData");
        Make<TotalPlayerWinsController>("TotalPlayerWinsController");
        // The camera starts 10 units back and tilted -15° about x; its lerp turns only rotation,
        // over 1 s.
        Camera camera = Make<Camera>("Main Camera");
        camera.transform.localPosition = new Vector3(0.51f, 0f, -10f);
        camera.transform.localRotation = Quaternion.Euler(-15f, 0f, 0f);
        GenericLerp cameraLerp = camera.gameObject.AddComponent<GenericLerp>();
        cameraLerp.lerpRot = true;
        cameraLerp.timeMax = 1f;
        Text<TextMeshPro>("Title", null, "Trivia Racetrack");
        JackboxTitleController title = Make<JackboxTitleController>("Title Controller");
        title.cameraLerp = cameraLerp;
        title.menuCanvasGameobject = Make("Menu Canvas");
        // The button is a child of the menu canvas, so hiding the canvas hides the button too; the
        // loading text stays at the root.
        Text<TextMeshProUGUI>("Trivia Racetrack Button", title.menuCanvasGameobject.transform, "Play Trivia Racetrack");
        title.loadingTextObject = Text<TextMeshProUGUI>("Loading Text", null, "Loading...").gameObject;
        Text<TextMeshPro>("GameRankHeaderText", null, "Most wins").transform.localPosition = new Vector3(2f, 2f);
        Text<TextMeshPro>("GameRankDataText", null, "").transform.localPosition = new Vector3(2f, 1f);
        // The version object sits at (-8, -4), and the text it writes into is a TextMeshPro on the
        // same object.
        UpdateVersionText version = Make<UpdateVersionText>("Version Text", null, -8f, -4f);
        version.verstionText = version.gameObject.AddComponent<TextMeshPro>();
        Make("Frame Rate", null, typeof(LimitFPS), typeof(FPSDisplay));
        Make("Spinning Trophy", null, typeof(SpriteRenderer), typeof(ConstantRotation)).GetComponent<SpriteRenderer>().sprite = Art("trophy");
    }

    /// <summary>
    /// The dispatcher and socket objects are made first, so their scripts wake before the
    /// controller's.
    /// </summary>
    private static void TriviaRacetrack()
    {
        Make<UnityMainThreadDispatcher>("Dispatcher");
        Make<SocketTriviaRacetrack>("Socket");
        Camera camera = Make<Camera>("Main Camera");
        // The camera moves from y = 1 down to (0, 0, -10) over 2 s.
        camera.transform.localPosition = new Vector3(0f, 1f, -10f);
        GenericLerp cameraLerp = camera.gameObject.AddComponent<GenericLerp>();
        cameraLerp.lerpPos = true;
        cameraLerp.endPos = new Vector3(0f, 0f, -10f);
        cameraLerp.timeMax = 2f;
        TriviaRacetrackController game = Make<TriviaRacetrackController>("Controller");
        game.audioSource = game.gameObject.AddComponent<AudioSource>();

        // Title
        game.titleCanvas = Make("Title Canvas");
        Transform titleCanvas = game.titleCanvas.transform;
        game.connectNowText = Text<TextMeshProUGUI>("Connect Now Text", titleCanvas, "Connect now at");
        game.connectionText = Text<TextMeshProUGUI>("Connection Text", titleCanvas, "");
        game.titleParticipantText = Text<TextMeshProUGUI>("Participants Text", titleCanvas, "");
        game.titleParticipantMessage = "Players: {0}";
        game.titleValidColor = new Color(0f, 0.6f, 0f);
        game.titleErrorColor = new Color(0.8f, 0f, 0f);
        // The two grid corners span 12 by 6 units around the origin.
        game.titleGridTopLeft = Make<Transform>("Title Grid Top Left", null, -6f, 3f);
        game.titleGridBottomRight = Make<Transform>("Title Grid Bottom Right", null, 6f, -3f);
        game.titleBackgroundObject = Make<SpriteRenderer>("Title Background").gameObject;
        game.titleBackgroundObject.GetComponent<SpriteRenderer>().sprite = Art("racetrack");
        // animalIconPref gets a SpriteRenderer, a RunWiggle and a Name label 0.6 below. The label
        // is added to the object that Prefab returns.
        GameObject icon = UnityPlayer.Prefab(Make("Animal Icon", null, typeof(SpriteRenderer), typeof(RunWiggle)));
        Make<TextMeshPro>("Name", icon.transform, 0f, -0.6f);
        game.animalIconPref = icon;
        game.playerHighlightGameobject = UnityPlayer.Prefab(Make<SpriteRenderer>("Player Highlight").gameObject);
        game.playerHighlightGameobject.GetComponent<SpriteRenderer>().sprite = Art("highlight");
        game.playersJoinClips = Clips("player joins", 3);
        // Twenty sprites, named "animal 1" to "animal 20".
        game.allIcons = Enumerable.Range(1, 20).Select(i => Art("animal " + i)).ToList();

        // Intro: the first 8 icons have a clip of their own, their animal highlighted at its timing.
        game.introClips = Clips("intro", 2, 3f);
        game.specialIntroAnimalIcons = Clips("special intro animal", 8, 3f);
        // The timings for i = 0 to 7 are 0.5, 0.75, and so on up to 0.5 + 0.25 × 7 = 2.25, all
        // inside the 3 s clips.
        game.specialAnimalIntroTimings = Enumerable.Range(0, 8).Select(i => 0.5f + 0.25f * i).ToArray();
        game.introCanvas = Hidden(Make("Intro Canvas"));
        game.introLogoLerp = RectLerp("Intro Logo", game.introCanvas.transform, typeof(Image));
        game.introLogoLerp.GetComponent<Image>().sprite = Art("logo");
        game.introLogoLerp.endPos = new Vector3(0f, 200f);

        // Gameplay
        game.gameplayMusicPlayer = Make<MusicPlayer>("Music");
        // The music source is on the same object as the player; each of the three clips lasts 60
        // s.
        game.gameplayMusicPlayer.musicSource = game.gameplayMusicPlayer.gameObject.AddComponent<AudioSource>();
        game.gameplayMusicPlayer.musicClips = Clips("gameplay music", 3, 60f);
        game.gameplayCanvas = Make("Gameplay Canvas");
        Transform gameplay = game.gameplayCanvas.transform;
        // The question text and its background both move to (0, 300). questionText is the same
        // component that the question lerp moves.
        game.questionLerp = RectLerp("Question Text", gameplay, typeof(TextMeshProUGUI));
        game.questionLerp.endPos = new Vector3(0f, 300f);
        game.questionText = game.questionLerp.GetComponent<TextMeshProUGUI>();
        game.questionBackgroundLerp = RectLerp("Question Background", gameplay, typeof(Image));
        game.questionBackgroundLerp.endPos = new Vector3(0f, 300f);
        game.currentQuestionText = Text<TextMeshProUGUI>("Current Question Text", gameplay, "");
        // The three arrays are indexed together, one slot per answer.
        game.answerLerps = new GenericLerpRectTransform[4];
        game.answerTexts = new TextMeshProUGUI[4];
        game.answerCorrectIcons = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            game.answerLerps[i] = RectLerp("Answer " + (i + 1), gameplay, typeof(TextMeshProUGUI));
            // Each answer slides in from x = -1500 to x = 0 on its own row 100 units apart; the
            // third answer (i = 2) goes from (-1500, -200) to (0, -200).
            game.answerLerps[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(-1500f, -100f * i);
            game.answerLerps[i].endPos = new Vector3(0f, -100f * i);
            game.answerTexts[i] = game.answerLerps[i].GetComponent<TextMeshProUGUI>();
            // Each check mark is a hidden child of its answer, so it moves with that answer.
            game.answerCorrectIcons[i] = Hidden(Make<Image>("Correct Icon " + (i + 1), game.answerLerps[i].transform).gameObject);
            game.answerCorrectIcons[i].GetComponent<Image>().sprite = Art("check mark");
        }
        game.timerGameObject = Hidden(Make("Timer", gameplay));
        // The horse is a child of the hidden Timer, so it shows only while the timer is active. It
        // also carries the HorseTimer beside its lerp.
        GameObject horse = Make("Timer Horse", game.timerGameObject.transform, typeof(SpriteRenderer), typeof(GenericLerp), typeof(HorseTimer));
        horse.GetComponent<SpriteRenderer>().sprite = Art("horse");
        horse.transform.localPosition = new Vector3(-7f, -4f);
        game.timerHorseLerp = horse.GetComponent<GenericLerp>();
        game.timerHorseLerp.lerpPos = true;
        // The horse runs from x = -7 to x = 7 at y = -4 over 20 s.
        game.timerHorseLerp.endPos = new Vector3(7f, -4f);
        game.timerHorseLerp.timeMax = 20f;
        game.timerHorseLerp.useSendMessage = true;
        game.revealAnswerClips = Clips("and the answer is", 2);
        game.answerRevealJingleClip = Clip("answer reveal jingle");
        game.playerSumitAnswerClips = Clips("answer submitted", 3, 0.3f);
        game.failsafeCanvas = Hidden(Make("Failsafe Canvas"));
        Text<TextMeshProUGUI>("Failsafe Button", game.failsafeCanvas.transform, "End the game now");

        // Scores
        GameObject scorePlayer = UnityPlayer.Prefab(Make("Score Player", null, typeof(SpriteRenderer), typeof(triviaScorePlayerData), typeof(GenericLerp)));
        triviaScorePlayerData scoreData = scorePlayer.GetComponent<triviaScorePlayerData>();
        scoreData.spriteRenderer = scorePlayer.GetComponent<SpriteRenderer>();
        scoreData.nameText = Make<TextMeshPro>("Name", scorePlayer.transform, 0f, -0.6f);
        scoreData.streakText = Make<TextMeshPro>("Streak", scorePlayer.transform, 0f, -1f);
        scoreData.genericLerp = scorePlayer.GetComponent<GenericLerp>();
        scoreData.genericLerp.lerpPos = true;
        scoreData.genericLerp.timeMax = 2f;
        game.scorePlayerPref = scorePlayer;
        game.scoreClips = Clips("lets check the scores", 2);
        game.scoreCanvas = Hidden(Make("Score Canvas"));
        Text<TextMeshProUGUI>("Score Title", game.scoreCanvas.transform, "Scores");
        game.scoreTrackBgGameObject = Hidden(Make<SpriteRenderer>("Score Track").gameObject);
        game.scoreTrackBgGameObject.GetComponent<SpriteRenderer>().sprite = Art("score track");
        // The track corners span 14 by 6 units. The zero point at (-7, 0) lies on the left edge,
        // level with the centre point at the origin.
        game.scoreTrackTopLeft = Make<Transform>("Score Track Top Left", null, -7f, 3f);
        game.scoreTrackBottomRight = Make<Transform>("Score Track Bottom Right", null, 7f, -3f);
        game.scoreTrackCenterPoint = Make<Transform>("Score Track Center Point");
        game.scoreTrackQuestionZeroPoint = Make<Transform>("Score Track Question Zero Point", null, -7f, 0f);
        game.scoreDrumRollClip = Clip("score drum roll");
        game.nextQuetstionClips = Clips("the next question is", 2);
        game.scaleFactorperPlayer = new[] { 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.45f, 0.4f, 0.35f };

        // Loser bonus: 0 magnifying glass, 1 dog, 2 question mark.
        game.loserBonusSprites = new[] { Art("magnifying glass"), Art("dog"), Art("question mark") };
        // Three 3 s clips, as many as the loser bonus sprites.
        game.loserBonusClips = Clips("loser bonus", 3, 3f);
        game.gameplayLoserClipboardGameobject = Make("Loser Clipboard", gameplay);
        game.gameplayLoserClipboardIcon = Make<Image>("Loser Clipboard Icon", game.gameplayLoserClipboardGameobject.transform);
        game.loserBonusCanvas = Hidden(Make("Loser Bonus Canvas"));
        // Besides the position lerp from RectLerp, the lights turn to 180° about z.
        game.loserBonusLightsLerp = RectLerp("Loser Bonus Lights", game.loserBonusCanvas.transform, typeof(Image));
        game.loserBonusLightsLerp.lerpRot = true;
        game.loserBonusLightsLerp.endRot = new Vector3(0f, 0f, 180f);
        game.loserBonusAnnounceImage = Make<Image>("Loser Bonus Announce", game.loserBonusCanvas.transform);
        game.loserBonusAnnounceStrokeImage = Make<Image>("Loser Bonus Announce Stroke", game.loserBonusCanvas.transform);

        // Results
        game.drumRollShortClip = Clip("drum roll short", 2f);
        game.drumRollShortCrashClip = Clip("drum roll short crash");
        game.drumRollLongClip = Clip("drum roll long", 16f);
        game.drumRollLongCrashClip = Clip("drum roll long crash");
        game.rankingPedestalGameobject = Hidden(Make<SpriteRenderer>("Ranking Pedestal").gameObject);
        game.rankingPedestalGameobject.GetComponent<SpriteRenderer>().sprite = Art("pedestal");
        Transform pedestal = game.rankingPedestalGameobject.transform;
        // Place 1 stands highest at (0, 1), place 2 to its left at (-2, 0.5) and place 3 to its
        // right at (2, 0), all local to the pedestal.
        game.placeTransforms = new[] { Make<Transform>("Place 1", pedestal, 0f, 1f), Make<Transform>("Place 2", pedestal, -2f, 0.5f), Make<Transform>("Place 3", pedestal, 2f, 0f) };
        // Each score text shares its place's x and sits at y = -1, so "Place 2 Score" is at (-2,
        // -1). Select's index gives the 1-based names.
        game.placeScoreTexts = game.placeTransforms.Select((place, i) => Make<TextMeshPro>("Place " + (i + 1) + " Score", pedestal, place.localPosition.x, -1f)).ToArray();
        game.drumLongLightEffect1 = Hidden(Make<SpriteRenderer>("Drum Light Effect 1").gameObject);
        game.drumLongLightEffect2 = Hidden(Make<SpriteRenderer>("Drum Light Effect 2").gameObject);
        game.resultsScreenCanvas = Hidden(Make("Results Canvas"));
        Text<TextMeshProUGUI>("Results Title", game.resultsScreenCanvas.transform, "Results");
        game.outroClips = Clips("outro", 2, 3f);
        game.outroMusicClip = Clip("outro music", 20f);
        game.creditsLerp = RectLerp("Credits", game.resultsScreenCanvas.transform, typeof(TextMeshProUGUI));
        game.creditsLerp.GetComponent<TextMeshProUGUI>().text = "Thanks for playing!";
        // The credits start 600 units below and move towards their endPos over 10 s.
        game.creditsLerp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -600f);
        game.creditsLerp.timeMax = 10f;
    }

    private static void TestCommunicationScene()
    {
        Make<SecretData>("SecretData");
        Make<UnityMainThreadDispatcher>("Dispatcher");
        TestCommunication test = Make<TestCommunication>("Test Communication");
        // The UI Text that shows messages is on the same object as TestCommunication.
        test.messageOnScreen = test.gameObject.AddComponent<Text>();
    }
}
