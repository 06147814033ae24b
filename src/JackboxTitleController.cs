/*
 * Runs the title screen: the first mouse click reveals the menu and starts the camera tween, and
 * LoadTriviaRacetrack switches to the trivia scene behind a loading label.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class JackboxTitleController : MonoBehaviour
{
    public GenericLerp cameraLerp;

    public GameObject menuCanvasGameobject;

    public GameObject loadingTextObject;

    private bool clicked;

    private void Start()
    {
        menuCanvasGameobject.SetActive(value: false);
        loadingTextObject.SetActive(value: false);
        // Keeps the shared screen awake during long idle stretches.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        // The clicked flag makes later clicks ignored, so the camera tween starts only once.
        if (!clicked && Input.GetMouseButtonDown(0))
        {
            clicked = true;
            menuCanvasGameobject.SetActive(value: true);
            cameraLerp.StartLerp();
        }
    }

    public void LoadTriviaRacetrack()
    {
        StartCoroutine(ActuallyLoadTriviaRacetrack());
    }

    private System.Collections.IEnumerator ActuallyLoadTriviaRacetrack()
    {
        loadingTextObject.SetActive(value: true);
        // Waiting until the end of the frame lets the loading text render before the synchronous
        // scene load takes over.
        yield return new WaitForEndOfFrame();
        SceneManager.LoadScene("jack-TriviaRacetrack");
    }
}
