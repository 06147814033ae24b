/*
 * Runs one trivia session in a Unity scene, driven by websocket messages and by the ends of audio
 * clips. Players join through AddNewPlayerToGame, which gives each a random unused icon plus a
 * title-grid object and a score-track object. StartGameButton closes joining and plays the intro.
 * From then on, each step starts a clip and sets audioWaitingState, and Update calls the next step
 * once the clip stops, giving the loop: request question, load and speak it, open voting, score
 * submissions, reveal, optional score screen and loser bonus, next question, and finally the drum
 * roll, results pedestal and outro. The steps share triviaPlayerData, currentQuestion and the
 * answers array, where an asterisk marks the correct answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TriviaRacetrackController : MonoBehaviour {
    /// <summary>
    /// Only a validation reply equal to this name shows the address and asks the server to generate
    /// questions; any other reply shows an error.
    /// </summary>
    private const string TARGET_SERVER_NAME = "TriviaRacetrack";

    /// <summary>
    /// Set in Awake to the most recent instance, with no check for an existing one.
    /// </summary>
    public static TriviaRacetrackController Instance;

    public TextMeshProUGUI connectNowText;
    public TextMeshProUGUI connectionText;

    [Header("Title Section")]
    public GameObject titleCanvas;
    public Color titleValidColor;
    public Color titleErrorColor;
    public GameObject animalIconPref;
    public Transform titleGridTopLeft;
    public Transform titleGridBottomRight;
    /// <summary>
    /// Row and column counts are gaps between grid points, so the grid has (row + 1) * (column + 1)
    /// positions: 7 * 13 = 91 with the defaults.
    /// </summary>
    public int titleGridRow = 6;
    public int titleGridColumn = 12;
    private int titleTotalRowCol;
    public TextMeshProUGUI titleParticipantText;
    public string titleParticipantMessage;
    public GameObject titleBackgroundObject;
    public AudioClip[] playersJoinClips;
    public GameObject playerHighlightGameobject;
    private GameObject tempPlayerHighlightObject;

    [Header("Player Data Stuff")]
    public bool isAcceptingNewPlayers = true;
    /// <summary>
    /// Shrinks by one each time a player joins, so no two players get the same sprite;
    /// allIconsAtStart keeps the full order for iconIndex lookups.
    /// </summary>
    public List<Sprite> allIcons;
    private List<Sprite> allIconsAtStart;
    public List<TriviaPlayerData> triviaPlayerData;
    [Serializable]
    public class TriviaPlayerData {
        public string name;
        /// <summary>
        /// Stays -1 until the player joins; a value below 8 selects a special intro clip and timing
        /// in TriviaRacetrackController.
        /// </summary>
        public int iconIndex = -1;

        //this value updates with every answer submitted
        public int score;
        /// <summary>
        /// Set to the score from before the latest scored submission, whether that submission was
        /// right or wrong.
        /// </summary>
        public int oldScore;
        /// <summary>
        /// Counts consecutive correct answers; its capped value is the per-answer bonus in
        /// CheckSubmitAnswer.
        /// </summary>
        public int streak;

        //referenced by loserBonus
        public int wrongStreak;

        public GameObject titleGameobject;
        public GameObject scoreGameobject;



        //for outro to make loser bonus a loser
        public bool wasVerballyCalledOut;
    }


    [Header("Intro Stuff")]
    public AudioSource audioSource;
    public AudioClip[] introClips;
    public AudioClip[] specialIntroAnimalIcons;
    public float[] specialAnimalIntroTimings;

    // 0 = none/filler state,
    // 1 = intro playing
    // 2 = trivia question reading
    // 3 = until reveal answer
    // 4 = before scoring
    // 5 = before loading next question
    // 6 = before displaying results
    // 7 = outro
    // 8 = loser bonus announcement
    public enum AudioWaitingStates {
        None,
        IntroPlaying,
        TriviaQuestionPlaying,
        AndTheAnswerIs,
        LetsCheckTheScores,
        TheNextQuestionIs,
        ResultsDrumRoll,
        PlayingOutro,
        LoserBonusItem,
    }
    /// <summary>
    /// Read every frame by Update; setting it right after Play() makes the matching follow-up step
    /// run once the clip ends.
    /// </summary>
    private AudioWaitingStates audioWaitingState;

    public GameObject introCanvas;
    public GenericLerpRectTransform introLogoLerp;

    [Header("Gamepley Stuff")]
    public MusicPlayer gameplayMusicPlayer;
    public GameObject gameplayCanvas;
    private bool gameIsPlaying;
    /// <summary>
    /// Zero-based index of the question being played; shown as one higher and used in the audio
    /// file name.
    /// </summary>
    public int currentQuestion;
    /// <summary>
    /// Reset for each question and raised for each scored submission; when it equals the player
    /// count, the answer is revealed early.
    /// </summary>
    private int answersSubmitThisTurn;
    public string question;
    public TextMeshProUGUI questionText;
    public GenericLerpRectTransform questionLerp;
    public GenericLerpRectTransform questionBackgroundLerp;
    public TextMeshProUGUI[] answerTexts;
    public GenericLerpRectTransform[] answerLerps;
    /// <summary>
    /// Four answer slots; the one containing an asterisk is correct. The asterisk is stripped
    /// before display and before the answers are sent to the server.
    /// </summary>
    public string[] answers = new string[] { "", "", "", "" };
    public GameObject[] answerCorrectIcons;

    public GameObject timerGameObject;
    public GenericLerp timerHorseLerp;
    /// <summary>
    /// True from the moment voting opens until RevealCorrectAnswer runs; submissions are only
    /// scored while it is true.
    /// </summary>
    private bool questionTimerRunning;

    public TextMeshProUGUI currentQuestionText;

    public AudioClip[] revealAnswerClips;
    public AudioClip answerRevealJingleClip;
    public AudioClip[] playerSumitAnswerClips;

    /// <summary>
    /// Seconds a spoken question may play before Update stops it; copied into
    /// longestQuestionFailsafeTimer each time a question clip starts.
    /// </summary>
    public float longestQuestionFailsafeTimerMax = 15;
    private float longestQuestionFailsafeTimer;
    public bool finishedSpeakingQuestion;
    public GameObject failsafeCanvas;


    [Header("Score Stuff")]
    public GameObject scorePlayerPref;
    public AudioClip[] scoreClips;
    public GameObject scoreCanvas;
    public GameObject scoreTrackBgGameObject;
    public Transform scoreTrackTopLeft;
    public Transform scoreTrackBottomRight;
    public Transform scoreTrackCenterPoint;
    public Transform scoreTrackQuestionZeroPoint;
    public AudioClip scoreDrumRollClip;
    public AudioClip[] nextQuetstionClips;

    /// <summary>
    /// Indexed by player count to get the score-marker scale; counts past its end fall back to a
    /// fixed small scale.
    /// </summary>
    public float[] scaleFactorperPlayer;


    // 0 = magnifying glass
    // 1 = dog
    // 2 = question mark
    public int loserBonusIndex;
    public GameObject gameplayLoserClipboardGameobject;
    public Image gameplayLoserClipboardIcon;
    public Sprite[] loserBonusSprites;
    public AudioClip[] loserBonusClips;

    [Space]
    public GameObject loserBonusCanvas;
    public GenericLerpRectTransform loserBonusLightsLerp;
    public Image loserBonusAnnounceImage;
    public Image loserBonusAnnounceStrokeImage;

    [Header("Results Stuff")]
    public AudioClip drumRollShortClip;
    public AudioClip drumRollShortCrashClip;
    public AudioClip drumRollLongClip;
    public AudioClip drumRollLongCrashClip;
    /// <summary>
    /// One-in-N odds: Random.Range(0, 30) returns 0 to 29, so the long roll plays on a roll of 0,
    /// about 1 time in 30.
    /// </summary>
    public int chanceForLongDrumRoll = 30;
    private bool isLongDrumRoll;

    public GameObject rankingPedestalGameobject;
    public Transform[] placeTransforms;
    public TextMeshPro[] placeScoreTexts;
    public GameObject drumLongLightEffect1;
    public GameObject drumLongLightEffect2;
    public GameObject resultsScreenCanvas;
    public AudioClip[] outroClips;
    public AudioClip outroMusicClip;
    public GenericLerpRectTransform creditsLerp;


    /// <summary>
    /// The icon list is copied here, before any player joins, so later removals do not change the
    /// indices that iconIndex refers to.
    /// </summary>
    void Awake() {
        Instance = this;
        allIconsAtStart = new List<Sprite>(allIcons);
        triviaPlayerData = new List<TriviaPlayerData>();
        audioWaitingState = AudioWaitingStates.None;
    }

    // Use this for initialization
    void Start() {
        // If sending the validation request throws, the sentinel "null-null-null" is passed on to
        // show the message about the server possibly not running.
        try {
            SocketTriviaRacetrack.Instance.webSocket.Send("unity_validate");
        } catch {
            ValidateServerRunning("null-null-null");
        }

        //title screen stuff
        titleTotalRowCol = (titleGridRow + 1) * (titleGridColumn + 1);
        titleParticipantText.text = string.Format(titleParticipantMessage, 0);
        titleParticipantText.color = titleErrorColor;
        titleCanvas.SetActive(true);
        gameplayCanvas.SetActive(false);
        questionText.gameObject.SetActive(false);
        titleBackgroundObject.SetActive(true);

        // The integer Random.Range excludes its upper bound, so the index is always a valid sprite
        // slot.
        loserBonusIndex = Random.Range(0, loserBonusSprites.Length);
        gameplayLoserClipboardGameobject.SetActive(false);

    }

    /// <summary>
    /// Each branch below waits for the clip to stop, then sets the state back to None before
    /// calling the next step, so the step runs only once.
    /// </summary>
    void Update() {
        //waiting for audio stuff
        if (audioWaitingState == AudioWaitingStates.IntroPlaying) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                EndOfIntro();
            }
        } else if (audioWaitingState == AudioWaitingStates.TriviaQuestionPlaying) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                // Marking the question as spoken stops the failsafe countdown below for this
                // question.
                finishedSpeakingQuestion = true;
                DisplayAnswersForVoting();
            }
        } else if (audioWaitingState == AudioWaitingStates.AndTheAnswerIs) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                RevealCorrectAnswer();
            }
        } else if (audioWaitingState == AudioWaitingStates.LetsCheckTheScores) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                LerpThePlayersScores();
            }
        } else if (audioWaitingState == AudioWaitingStates.TheNextQuestionIs) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                RequestQuestion();
            }
        } else if (audioWaitingState == AudioWaitingStates.ResultsDrumRoll) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                DisplayResultsScreen();
            }
        } else if (audioWaitingState == AudioWaitingStates.PlayingOutro) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                PlayOutroMusic();
            }
        } else if (audioWaitingState == AudioWaitingStates.LoserBonusItem) {
            if (!audioSource.isPlaying) {
                audioWaitingState = AudioWaitingStates.None;
                //requirements for the server not to freeze is checked by the server
                loserBonusCanvas.SetActive(false);
                // Continuation for both the loser bonus announcement and a spoken callout, since
                // both end in the LoserBonusItem state.
                ReadyUpForNextQuestion();
            }
        }

        //failsafe if the question is too long, stop speaking
        if (audioWaitingState == AudioWaitingStates.TriviaQuestionPlaying && audioSource.isPlaying && !finishedSpeakingQuestion) {
            longestQuestionFailsafeTimer -= Time.deltaTime;
            if (longestQuestionFailsafeTimer < 0) {
                audioSource.Stop();
            }
        }
    }


    /// <summary>
    /// Entry point for the server's validation reply. A matching name shows the address, or a
    /// masked one, and asks for TotalQuestions questions to be generated, for example
    /// "unity_01_generate_questions;10".
    /// </summary>
    public void ValidateServerRunning(string servername) {
        if (servername == TARGET_SERVER_NAME) {
            if (!SecretData.Instance.AllData.ServerSettings.Data.DontDisplayIpAddress) {
                connectionText.text = SecretData.Instance.AllData.ServerSettings.Data.Address + ":" + SecretData.Instance.AllData.ServerSettings.Data.Port;
            } else {
                connectionText.text = "xxx.xxx.xxx.xxx";
            }
            SocketTriviaRacetrack.Instance.webSocket.Send("unity_01_generate_questions;" + SecretData.Instance.AllData.TriviaRacetrack.Data.TotalQuestions.ToString());
        } else if (servername == "null-null-null") {
            connectNowText.color = titleErrorColor;
            connectionText.color = titleErrorColor;
            connectNowText.text = "ERROR:";
            connectionText.text = "{TriviaRacetrack} server may not be running.\nPlease stop all servers and verify the IP address is updated for the server and Unity.\nGo back to Main Menu and try again.";
        } else {
            connectNowText.color = titleErrorColor;
            connectionText.color = titleErrorColor;
            connectNowText.text = "ERROR:";
            connectionText.text = "{TriviaRacetrack} server is not running.\nPlease stop all servers and start the correct one.\nGo back to Main Menu and try again.";
        }
    }

    /// <summary>
    /// Once joining is closed, only a name already in the list is confirmed again; any other name
    /// gets a no_new_players error. The final field of the confirmation is "True" only when exactly
    /// one player is registered.
    /// </summary>
    public void AddNewPlayerToGame(string name) {
        if (!isAcceptingNewPlayers) {
            bool result = false;
            for (int i = 0; i < triviaPlayerData.Count; i++) {
                if (triviaPlayerData[i].name == name) {
                    result = true;
                    break;
                }
            }

            if (result) {
                SocketTriviaRacetrack.Instance.webSocket.Send("unity_confirmation_login;" + name + ";TriviaRacetrack;" + (triviaPlayerData.Count == 1).ToString());
                return;
            } else {
                SocketTriviaRacetrack.Instance.webSocket.Send("unity_error;" + name + ";no_new_players");
                return;
            }
        }


        // Names are compared exactly, so a name differing only in case counts as a new player.
        bool isValid = true;
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            if (triviaPlayerData[i].name == name) {
                isValid = false;
                break;
            }
        }

        //do stuff for a validated name
        if (isValid) {
            // PlayOneShot layers the join sound without replacing the clip that the
            // audioWaitingState steps watch.
            audioSource.PlayOneShot(playersJoinClips[Random.Range(0, playersJoinClips.Length)]);
            TriviaPlayerData tempData = new TriviaPlayerData();
            tempData.name = name;
            tempData.score = 0;

            //title pref setup
            tempData.titleGameobject = Instantiate(animalIconPref, new Vector3(-500f, -500f), Quaternion.identity);
            // iconIndex is the icon's position in the full list, so it names the same animal after
            // picked icons are removed from allIcons; the removal keeps two players from sharing one.
            int pickedIcon = Random.Range(0, allIcons.Count);
            tempData.iconIndex = allIconsAtStart.IndexOf(allIcons[pickedIcon]);
            tempData.titleGameobject.GetComponent<SpriteRenderer>().sprite = allIcons[pickedIcon];
            tempData.titleGameobject.GetComponentInChildren<TextMeshPro>().text = name;

            //score pref stuff
            tempData.scoreGameobject = Instantiate(scorePlayerPref, new Vector3(-500f , -500f), Quaternion.identity);
            // The score-track object gets the same sprite and name as the title object, and starts
            // hidden until the first score screen.
            tempData.scoreGameobject.GetComponent<triviaScorePlayerData>().Init(allIcons[pickedIcon], name);

            triviaPlayerData.Add(tempData);
            UpdateAllPlayersOnTitleGrid();

            titleParticipantText.color = titleValidColor;
            titleParticipantText.text = string.Format(titleParticipantMessage, triviaPlayerData.Count);            

            // The removal must come after every use of pickedIcon above, because that index refers
            // to the list before the icon is removed.
            allIcons.RemoveAt(pickedIcon);

            SocketTriviaRacetrack.Instance.webSocket.Send("unity_confirmation_login;" + name + ";TriviaRacetrack;" + (triviaPlayerData.Count == 1).ToString());
        } else {
            SocketTriviaRacetrack.Instance.webSocket.Send("unity_error;" + name + ";duplicate_name");
        }
    }

    /// <summary>
    /// Spreads all players evenly over the grid indices. With 91 points and 2 players: floor(91 *
    /// 1/3) - 1 = 29 and floor(91 * 2/3) - 1 = 59. With 3 players the middle one would land on 44
    /// and is nudged to 45.
    /// </summary>
    private void UpdateAllPlayersOnTitleGrid() {
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            Transform tempTransform = triviaPlayerData[i].titleGameobject.transform;
            int tempPos = Mathf.FloorToInt(titleTotalRowCol * ((i + 1.0f) / (triviaPlayerData.Count + 1))) - 1;

            //special exception for 3 players
            int tempInt;
            if (triviaPlayerData.Count == 3 && i == 1) {
                tempInt = 1;
            } else {
                tempInt = 0;
            }

            tempTransform.position = TitleGridPos(tempPos + tempInt);
        }

        // A lone player would fall on index 44 and is moved to index 13, which is row 1, column 0
        // with 13 columns.
        if (triviaPlayerData.Count == 1) {
            triviaPlayerData[0].titleGameobject.transform.position = TitleGridPos(13);
        }
    }

    /// <summary>
    /// Maps a grid index to world space, counting row by row from the top-left corner. The span is
    /// the sum of absolute corner coordinates, which matches the real distance when the corners lie
    /// on opposite sides of zero. Example: x from -6 to 6 over 12 columns gives a step of 1, so
    /// index 20 is row 1, column 7, at x = 1.
    /// </summary>
    private Vector3 TitleGridPos(int i) {

        float distX = Mathf.Abs(titleGridBottomRight.position.x) + Mathf.Abs(titleGridTopLeft.position.x);
        float distY = Mathf.Abs(titleGridBottomRight.position.y) + Mathf.Abs(titleGridTopLeft.position.y);

        distX /= titleGridColumn;
        distY /= titleGridRow;

        int row = i / (titleGridColumn + 1);
        int col = i % (titleGridColumn + 1);

        return new Vector3(titleGridTopLeft.position.x + col * distX, titleGridTopLeft.position.y - row * distY, 0);  //column, row, 0
    }

    /// <summary>
    /// Stacks the score markers at even heights between the track's top and bottom. Example: top y
    /// 4, bottom y -4, 3 players: 8 / 4 = 2, so the markers sit at y 2, 0 and -2, all scaled to the
    /// table value for 3 plus 0.1.
    /// </summary>
    private void UpdateAllScorePlayersYPos() {      
        float sizeModifier = 0;
        if (triviaPlayerData.Count < scaleFactorperPlayer.Length) {
            sizeModifier = scaleFactorperPlayer[triviaPlayerData.Count] + 0.1f;
        } else {
            sizeModifier = 0.1f;
        }

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].scoreGameobject.transform.position = new Vector3(scoreTrackTopLeft.position.x, scoreTrackTopLeft.position.y - (Mathf.Abs(scoreTrackTopLeft.position.y) + Mathf.Abs(scoreTrackBottomRight.position.y)) / (triviaPlayerData.Count + 1) * (i + 1));
            triviaPlayerData[i].scoreGameobject.transform.localScale = Vector3.one * (sizeModifier);
        }
    }

    /// <summary>
    /// The stop request is best effort; the main menu scene, build index 0, loads even when the
    /// socket send throws.
    /// </summary>
    public void BackToMainMenu() {
        try {
            SocketTriviaRacetrack.Instance.webSocket.Send("unity_01_stop_generate_questions");
        } catch {
            Debug.Log("sockets not open");
        }
        SceneManager.LoadScene(0);
    }

    #region TitleStuff

    /// <summary>
    /// Ignored with no players or once started; gameIsPlaying is never cleared in this class, so a
    /// second press cannot restart the intro.
    /// </summary>
    public void StartGameButton() {
        //dont continue if no contestants
        if (triviaPlayerData.Count == 0) {
            return;
        }

        //but if there are contestants that clicked start and server is generating questions, wait until the ones are generated before continuing
        if (gameIsPlaying) {
            return;
        }
        gameIsPlaying = true;
        
        //we're good, lets start
        UpdateAllScorePlayersYPos();

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].scoreGameobject.SetActive(false);
        }
        isAcceptingNewPlayers = false;
        titleCanvas.SetActive(false);
        TriggerIntroduction();
    }

    #endregion


    #region IntroStuff
    private void TriggerIntroduction() {
        // The camera's pan runs alongside the intro clip; SkipIntroOrStartGame stops it if the
        // intro is skipped.
        Camera.main.GetComponent<GenericLerp>().StartLerp();

        //see if we should say something about special animals in the title first. there could be more than 1 special animal
        bool anythingSaid = false;
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            // Only the first player whose iconIndex is below 8 gets a special intro. Its clip and
            // its highlight timing are both looked up by icon.
            if (triviaPlayerData[i].iconIndex < 8) {
                audioSource.clip = specialIntroAnimalIcons[triviaPlayerData[i].iconIndex];
                // Invoke by method name schedules the highlight for the moment the special clip
                // mentions the animal; CancelInvoke in the skip path removes it.
                Invoke("HighlightSpecialAnimal", specialAnimalIntroTimings[triviaPlayerData[i].iconIndex]);
                anythingSaid = true;
                break;
            }
        }
        
        introCanvas.SetActive(true);
        introLogoLerp.StartLerp();

        //if we didnt say anything about special animal, do the normal dialogue
        if (!anythingSaid) {
            // Only used when no player has a special icon, so exactly one clip is queued before
            // the Play below.
            audioSource.clip = introClips[Random.Range(0, introClips.Length)];
        }

        audioSource.Play();
        audioWaitingState = AudioWaitingStates.IntroPlaying;
    }

    /// <summary>
    /// Uses the same first-match rule as TriviaRacetrackController, so the highlighted player is
    /// the one the special clip describes. The highlight object is kept so EndOfIntro can destroy
    /// it.
    /// </summary>
    private void HighlightSpecialAnimal() {
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            if (triviaPlayerData[i].iconIndex < 8) {
                tempPlayerHighlightObject = Instantiate(playerHighlightGameobject, triviaPlayerData[i].titleGameobject.transform);
                triviaPlayerData[i].titleGameobject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;
            }
        }
    }

    /// <summary>
    /// Runs when the intro clip ends or is skipped. It restores the camera, hides the title objects
    /// (they reappear only on the results pedestal) and requests question 0.
    /// </summary>
    private void EndOfIntro() {
        failsafeCanvas.SetActive(true);
        introCanvas.SetActive(false);
        if (tempPlayerHighlightObject) {
            Destroy(tempPlayerHighlightObject);
        }

        gameplayMusicPlayer.StartMusic();
        Camera.main.transform.position = new Vector3(0f, 0f, -10f);
        titleBackgroundObject.SetActive(false);
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].titleGameobject.SetActive(false);
        }

        RequestQuestion();
    }

    //called by extra button
    public void SkipIntroOrStartGame() {
        //skip intro if it's playing
        if (audioWaitingState == AudioWaitingStates.IntroPlaying) {
            Debug.Log("intro was skipped");
            Camera.main.GetComponent<GenericLerp>().StopLerp();
            CancelInvoke();
            audioSource.Stop();
            return;
        }

        //otherwise start game like a regular start game button
        Debug.Log("start game button");
        StartGameButton();

    }

    #endregion

    #region GameplayStuff

    //generating questions happens within startgame
    private void RequestQuestion() {
        // Sends the zero-based index, for example "unity_02_get_question;3"; the reply comes back
        // through ReceivedTriviaQuestion.
        SocketTriviaRacetrack.Instance.webSocket.Send("unity_02_get_question;" + currentQuestion.ToString());
    }

    //triggered by websocket
    public void ReceivedTriviaQuestion() {
        // Reads no data itself; the question and answers fields are read later by the display
        // steps.
        StartCoroutine(LoadQuestionAudioCoroutine());
    }

    /// <summary>
    /// Loads the spoken question from disk, for example trivia-3.wav for index 3, under the
    /// configured executable path. The clip starts, the failsafe timer is reset and the question
    /// text is shown, so voting opens only after speech ends or is cut.
    /// </summary>
    private IEnumerator LoadQuestionAudioCoroutine() {
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + SecretData.Instance.AllData.ServerSettings.Data.PythonPiperExecutablePath + "game_data/TriviaRacetrack/trivia-" + currentQuestion.ToString() + ".wav", AudioType.WAV)) {
            yield return www.SendWebRequest();

            audioSource.clip = DownloadHandlerAudioClip.GetContent(www);
            audioSource.Play();
            audioWaitingState = AudioWaitingStates.TriviaQuestionPlaying;
            finishedSpeakingQuestion = false;
            longestQuestionFailsafeTimer = longestQuestionFailsafeTimerMax;

            DisplayQuestionForReading();
        }
    }

    /// <summary>
    /// Colons are removed from the player name before it is used in the callout file name; the clip
    /// then hands control to the LoserBonusItem step in Update.
    /// </summary>
    private IEnumerator LoadLoserCalloutCoroutine(string name) {
        name = name.Replace(":", "");

        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + SecretData.Instance.AllData.ServerSettings.Data.PythonPiperExecutablePath + "game_data/TriviaRacetrack/trivia-callout-" + name + ".wav", AudioType.WAV)) {
            yield return www.SendWebRequest();

            audioSource.clip = DownloadHandlerAudioClip.GetContent(www);
            audioSource.Play();
            audioSource.Play();
            audioWaitingState = AudioWaitingStates.LoserBonusItem;
        }
    }

    /// <summary>
    /// Resets the answer panels and per-question counter, then shows the question text. Example:
    /// index 3 of 10 shows "Question\n4 / 10".
    /// </summary>
    private void DisplayQuestionForReading() {
        //reset previously lerped things,        
        for (int i = 0; i < answerLerps.Length; i++) {
            answerLerps[i].ResetToStart();
        }

        currentQuestionText.text = "Question\n" + (currentQuestion + 1).ToString() + " / " + SecretData.Instance.AllData.TriviaRacetrack.Data.TotalQuestions.ToString();
        answersSubmitThisTurn = 0;
        gameplayCanvas.SetActive(true);
        questionText.text = question;
        questionLerp.ResetToStart();
        questionBackgroundLerp.ResetToStart();

        questionText.gameObject.SetActive(true);


        //just in case
        for (int i = 0; i < answerLerps.Length; i++) {
            answerCorrectIcons[i].SetActive(false);
            answerLerps[i].ResetToStart();
        }
    }

    /// <summary>
    /// Opens voting: the question slides away, the cleaned answers appear, the horse timer restarts
    /// and the server gets "unity_04_send_answers;a0;a1;a2;a3;" followed by the loser fields.
    /// </summary>
    private void DisplayAnswersForVoting() {
        questionLerp.StartLerp();
        questionBackgroundLerp.StartLerp();

        answerTexts[0].text = answers[0].Replace("*", "");
        answerTexts[1].text = answers[1].Replace("*", "");
        answerTexts[2].text = answers[2].Replace("*", "");
        answerTexts[3].text = answers[3].Replace("*", "");

        for (int i = 0; i < answerLerps.Length; i++) {
            answerCorrectIcons[i].SetActive(false);
            answerLerps[i].StartLerp();
        }

        timerHorseLerp.ResetToStart();
        timerHorseLerp.StartLerp();
        timerGameObject.SetActive(true);

        questionTimerRunning = true;
        SocketTriviaRacetrack.Instance.webSocket.Send("unity_04_send_answers;" + answers[0].Replace("*", "") + ";" + answers[1].Replace("*", "") + ";" + answers[2].Replace("*", "") + ";" + answers[3].Replace("*", "") + ";" + GetLoserAndWrongAnser());
    }

    /// <summary>
    /// Builds "name;wrongIndex;clue". Before QuestionsBeforeLoserBonus questions, or with a single
    /// player, it returns the placeholder "---;X;-1". Strict less-than keeps the first of tied
    /// lowest players. Example: scores A 5, B 2, C 2, star on answer 1, clue 1, random pick 2 gives
    /// "B;2;1".
    /// </summary>
    private string GetLoserAndWrongAnser() {        
        string tempString = "";

        //in case theres only a few questions or there is only 1 player
        if (currentQuestion < SecretData.Instance.AllData.TriviaRacetrack.Data.QuestionsBeforeLoserBonus || triviaPlayerData.Count == 1) {
            return "---;X;-1";
        }

        //for now just choose the lowest score to be a loser bonus, even if its not the only sole person with the lowest score
        int lowScore = int.MaxValue;
        int lowScoreIndex = -1;
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            if (triviaPlayerData[i].score < lowScore) {
                lowScore = triviaPlayerData[i].score;
                lowScoreIndex = i;
            }
        }

        //append that player as a loser bonus as the name, or --- for there is no loser bonus
        if (lowScoreIndex != -1) {
            tempString = triviaPlayerData[lowScoreIndex].name + ";";
        } else {
            tempString = "---;";
        }

        //make sure the wrong answer doesnt contain an asterisk
        int wrongIndex = Random.Range(0, answers.Length);

        while (answers[wrongIndex].IndexOf("*") > -1) {
            wrongIndex = Random.Range(0, answers.Length);
        }
        tempString += wrongIndex.ToString();

        //append the loser bonus clue
        tempString = tempString + ";" + loserBonusIndex.ToString();

        return tempString;
    }

    //triggered by websocket
    public void CheckSubmitAnswer(string name, string submitAnswer) {
        if (!gameIsPlaying) {
            return;
        }

        //if the timer is still running, then calculate score and streaks
        if (questionTimerRunning) {
            for (int i = 0; i < triviaPlayerData.Count; i++) {
                if (triviaPlayerData[i].name == name) {

                    int answerIndex;
                    bool isCorrect = int.TryParse(submitAnswer, out answerIndex)
                        && answerIndex >= 0
                        && answerIndex < answers.Length
                        && answers[answerIndex].IndexOf("*") > -1;

                    if (isCorrect) {
                        triviaPlayerData[i].streak++;
                        triviaPlayerData[i].wrongStreak = 0;
                        triviaPlayerData[i].oldScore = triviaPlayerData[i].score;
                        triviaPlayerData[i].score += 1 + Mathf.Clamp(triviaPlayerData[i].streak, 0, 3);
                    } else {
                        triviaPlayerData[i].streak = 0;
                        triviaPlayerData[i].wrongStreak++;
                        triviaPlayerData[i].oldScore = triviaPlayerData[i].score;
                    }

                    answersSubmitThisTurn++;
                    break;
                }
            }

        }

        // The submit sound plays for every message, including late ones that were not scored.
        audioSource.PlayOneShot(playerSumitAnswerClips[Random.Range(0, playerSumitAnswerClips.Length)]);
        if (answersSubmitThisTurn == triviaPlayerData.Count) {
            RevealCorrectAnswerAudio();
        }
       
    }

    //triggered by server
    public void RevealCorrectAnswerAudio() {
        audioSource.clip = revealAnswerClips[Random.Range(0, revealAnswerClips.Length)];
        audioSource.Play();
        audioWaitingState = AudioWaitingStates.AndTheAnswerIs;
        SocketTriviaRacetrack.Instance.webSocket.Send("unity_reset_to_waiting");

        timerHorseLerp.StopLerp();
    }

    /// <summary>
    /// Runs after the announcer clip. Voting closes, the starred answer is enlarged to 1.2 with its
    /// tick shown, the others shrink to 0.3, and 2.5 seconds later the flow continues.
    /// </summary>
    public void RevealCorrectAnswer() {
        questionTimerRunning = false;
        timerGameObject.SetActive(false);

        for (int i = 0; i < answers.Length; i++) {
            if (answers[i].IndexOf("*") > -1) {
                answerCorrectIcons[i].SetActive(true);
                answerLerps[i].rectTransform.localScale = Vector3.one * 1.2f;
            } else {
                answerLerps[i].rectTransform.localScale = Vector3.one * 0.3f;
            }
        }

        audioSource.PlayOneShot(answerRevealJingleClip);


        Invoke("ShowScoresOrReadyForNextQuestion", 2.5f);
    }


    /// <summary>
    /// Shows scores every X questions, but never after the first or last question. Example: every 3
    /// with 10 questions shows them after indices 3 and 6; index 9 is skipped because it is last.
    /// </summary>
    private void ShowScoresOrReadyForNextQuestion() {
        if (currentQuestion % SecretData.Instance.AllData.TriviaRacetrack.Data.ShowScoresEveryXQuestions == 0 && currentQuestion != SecretData.Instance.AllData.TriviaRacetrack.Data.TotalQuestions - 1 && currentQuestion != 0) {
            ShowScores();
        } else {
            AnnounceLoserBonus();
        }
    }

    /// <summary>
    /// The score markers are shown and told their current score; the LetsCheckTheScores state moves
    /// them once this clip ends.
    /// </summary>
    private void ShowScores() {
        audioSource.clip = scoreClips[Random.Range(0, scoreClips.Length)];
        audioSource.Play();
        audioWaitingState = AudioWaitingStates.LetsCheckTheScores;

        gameplayCanvas.SetActive(false);
        scoreCanvas.SetActive(true);
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].scoreGameobject.SetActive(true);
            triviaPlayerData[i].scoreGameobject.GetComponent<triviaScorePlayerData>().UpdateScore(triviaPlayerData[i].score);
        }
        scoreTrackBgGameObject.SetActive(true);

    }

    /// <summary>
    /// Moves the finish marker along the track by progress: index 4 of 10 gives 0.5 of the way from
    /// the question-zero point to the bottom right. Each player then slides toward it in proportion
    /// to their score.
    /// </summary>
    private void LerpThePlayersScores() {
        scoreTrackCenterPoint.position = Vector3.Lerp(scoreTrackQuestionZeroPoint.position, scoreTrackBottomRight.position, (currentQuestion + 1.0f) / SecretData.Instance.AllData.TriviaRacetrack.Data.TotalQuestions);

        //relative score tracking
        int sumOfScores = 0;
        int highScore = 0;
        float scaleX;
        float extraSpeedup;

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            if (triviaPlayerData[i].score > highScore) {
                highScore = triviaPlayerData[i].score;
            }
        }

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            sumOfScores += triviaPlayerData[i].score;
        }

        scaleX = highScore * 1f / sumOfScores;
        // When every score is 0, the division is 0/0 and gives NaN. This check replaces it with 1,
        // and every marker below stays at the top left.
        if (scaleX == 0 || float.IsNaN(scaleX)) {
            scaleX = 1f;
        }

        // score / sum times sum / high is score / high, so the leader reaches the center point.
        // Example: scores 6, 3, 0 give lerp amounts 1, 0.5 and 0.
        extraSpeedup = 1 / scaleX;

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            float lerpAmount = sumOfScores == 0 ? 0f : triviaPlayerData[i].score * 1.0f / sumOfScores * extraSpeedup;
            triviaPlayerData[i].scoreGameobject.GetComponent<triviaScorePlayerData>().genericLerp.StartLerp(new Vector3(Mathf.Lerp(scoreTrackTopLeft.position.x, scoreTrackCenterPoint.position.x, lerpAmount), triviaPlayerData[i].scoreGameobject.transform.position.y, 0));
        }

        audioSource.PlayOneShot(scoreDrumRollClip);

        // The loser bonus check runs 3.5 seconds later, giving the slide and drum roll time to
        // play.
        Invoke("AnnounceLoserBonus", 3.5f);
    }    

    /// <summary>
    /// Common end of every question: hides the score view, advances the index, and either plays the
    /// next-question clip or, after the last question, goes to results.
    /// </summary>
    private void ReadyUpForNextQuestion() {
        scoreCanvas.SetActive(false);
        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].scoreGameobject.SetActive(false);
        }
        scoreTrackBgGameObject.SetActive(false);

        currentQuestion++;
        if (currentQuestion == SecretData.Instance.AllData.TriviaRacetrack.Data.TotalQuestions) {
            //end game
            PrepForDisplayResultsScreen();
        } else {
            //next question
            audioSource.clip = nextQuetstionClips[Random.Range(0, nextQuetstionClips.Length)];
            audioSource.Play();
            audioWaitingState = AudioWaitingStates.TheNextQuestionIs;
        }
    }

    /// <summary>
    /// The loser bonus is announced once, after the question where currentQuestion + 1 equals
    /// QuestionsBeforeLoserBonus. With a value of 5 that is after index 4, and
    /// GetLoserAndWrongAnser starts sending the loser fields from index 5.
    /// </summary>
    private void AnnounceLoserBonus() {
        //not doing loser bonus if theres only 1 player
        if (currentQuestion + 1 == SecretData.Instance.AllData.TriviaRacetrack.Data.QuestionsBeforeLoserBonus && triviaPlayerData.Count != 1) {
            Invoke("DisplayLoserBonusOnScreen", 2.5f);
            audioSource.clip = loserBonusClips[loserBonusIndex];
            audioSource.Play();
            audioWaitingState = AudioWaitingStates.LoserBonusItem;
        } else {
            //call out a player who has gotten 5 or more wrong answers in a row
            bool isEligibleForNormalCallout = false;

            // The first player with 5 or more wrong answers in a row who has not been called out
            // yet gets one spoken callout; the flag keeps each player from being called out twice.
            for (int i = 0; i < triviaPlayerData.Count; i++) {
                if (triviaPlayerData[i].wrongStreak >= 5 && !triviaPlayerData[i].wasVerballyCalledOut) {
                    StartCoroutine(LoadLoserCalloutCoroutine(triviaPlayerData[i].name));
                    isEligibleForNormalCallout = true;
                    triviaPlayerData[i].wasVerballyCalledOut = true;
                    break;
                }
            }

            // With no announcement or callout, the next question is prepared at once instead of
            // through Update.
            if (!isEligibleForNormalCallout) {
                ReadyUpForNextQuestion();
            }
        }
    }

    /// <summary>
    /// Runs 2.5 seconds into the announcement clip. It shows the bonus sprite full screen and on
    /// the gameplay clipboard, which stays visible for the rest of the game.
    /// </summary>
    private void DisplayLoserBonusOnScreen() {
        loserBonusCanvas.SetActive(true);
        loserBonusLightsLerp.StartLerp();
        loserBonusAnnounceImage.sprite = loserBonusSprites[loserBonusIndex];
        loserBonusAnnounceStrokeImage.sprite = loserBonusSprites[loserBonusIndex];

        gameplayLoserClipboardGameobject.SetActive(true);
        gameplayLoserClipboardIcon.sprite = loserBonusSprites[loserBonusIndex];
    }

    /// <summary>
    /// Emergency exit: cancels every pending Invoke and the audio wait, stops the timer, tells the
    /// server to reset, and jumps to the results with the current scores.
    /// </summary>
    public void FailsafeActivated() {
        CancelInvoke();
        audioWaitingState = AudioWaitingStates.None;
        failsafeCanvas.SetActive(false);

        timerHorseLerp.StopLerp();
        timerGameObject.SetActive(false);

        try {
            SocketTriviaRacetrack.Instance.webSocket.Send("unity_reset_to_waiting");
        } catch {
            Debug.Log("socket not open");
        }

        PrepForDisplayResultsScreen();
    }

    /// <summary>
    /// Stops the music and picks the drum roll. The long roll schedules two light effects at 7 and
    /// 14 seconds; the ResultsDrumRoll state shows the results when it ends.
    /// </summary>
    public void PrepForDisplayResultsScreen() {
        gameplayMusicPlayer.StopMusic();
        if (Random.Range(0, chanceForLongDrumRoll) == 0) {
            audioSource.clip = drumRollLongClip;
            isLongDrumRoll = true;

            Invoke("LightEffect1", 7);
            Invoke("LightEffect2", 14);
        } else {
            audioSource.clip = drumRollShortClip;
        }

        audioSource.Play();
        audioWaitingState = AudioWaitingStates.ResultsDrumRoll;
        gameplayCanvas.SetActive(false);

        rankingPedestalGameobject.SetActive(true);
    }

    private void LightEffect1() {
        drumLongLightEffect1.SetActive(true);
    }
    private void LightEffect2() {
        drumLongLightEffect2.SetActive(true);
    }
    /// <summary>
    /// Plays the crash matching the drum roll and turns off any light effects before placing the
    /// players.
    /// </summary>
    private void DisplayResultsScreen() {
        if (isLongDrumRoll) {
            audioSource.clip = drumRollLongCrashClip;
            audioSource.Play();
            drumLongLightEffect1.SetActive(false);
            drumLongLightEffect2.SetActive(false);
        } else {
            audioSource.clip = drumRollShortCrashClip;
            audioSource.Play();
        }


        //score visuals
        List<int> rankedScores = triviaPlayerData
            .GroupBy(p => p.score)
            .OrderByDescending(group => group.Key)
            .Select(group => group.Key)
            .Take(3)
            .ToList();

        for (int i = 0; i < rankedScores.Count; i++) {
            placeScoreTexts[i].text = "Score: " + rankedScores[i].ToString();

            //place the right player at this place
            for (int j = 0; j < triviaPlayerData.Count; j++) {
                if (triviaPlayerData[j].score == rankedScores[i]) {
                    // insideUnitSphere divided by 5 offsets each icon by up to 0.2 units, so tied
                    // players on one pedestal do not overlap exactly.
                    triviaPlayerData[j].titleGameobject.transform.position = placeTransforms[i].position + Random.insideUnitSphere/5;
                    triviaPlayerData[j].titleGameobject.SetActive(true);
                    triviaPlayerData[j].titleGameobject.GetComponent<RunWiggle>().enabled = false;
                    triviaPlayerData[j].titleGameobject.transform.localScale = Vector3.one * 0.5f;

                    // Every player on the top score earns a recorded win, unless that score is 0.
                    if (triviaPlayerData[j].score == rankedScores[0] && triviaPlayerData[j].score != 0) {
                        TotalPlayerWinsController.Instance.AddOrUpdatePlayerScore(triviaPlayerData[j].name);
                    }

                }
            }
        }

        resultsScreenCanvas.SetActive(true);

        //announcer blurb, then the final outro anthem
        Invoke("PlayOutroAudio", 3f);
    }

    /// <summary>
    /// The spoken outro plays first; the PlayingOutro state starts the music and credits once it
    /// ends.
    /// </summary>
    private void PlayOutroAudio() {
        audioSource.clip = outroClips[Random.Range(0, outroClips.Length)];
        audioSource.Play();
        audioWaitingState = AudioWaitingStates.PlayingOutro;
    }

    /// <summary>
    /// Pans the camera to x = 2, starts the credits and lets the pedestal icons wiggle again.
    /// </summary>
    private void PlayOutroMusic() {
        Camera.main.GetComponent<GenericLerp>().StartLerp(new Vector3(2, 0 ,-10));

        creditsLerp.StartLerp();
        audioSource.PlayOneShot(outroMusicClip);

        for (int i = 0; i < triviaPlayerData.Count; i++) {
            triviaPlayerData[i].titleGameobject.GetComponent<RunWiggle>().enabled = true;
        }

    }
    /// <summary>
    /// Asks the server to reload the player pages, then reloads this scene, which creates a fresh
    /// controller through Awake.
    /// </summary>
    public void restartGame() {
        SocketTriviaRacetrack.Instance.webSocket.Send("unity_reload_webpage");
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    #endregion
}
