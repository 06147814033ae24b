/*
 * When a StoppedLerp message reaches this object, it asks the trivia controller to reveal the
 * correct-answer audio.
 */
using UnityEngine;

public class HorseTimer : MonoBehaviour
{
    public void StoppedLerp()
    {
        TriviaRacetrackController.Instance.RevealCorrectAnswerAudio();
    }
}
