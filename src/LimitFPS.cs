/*
 * Caps the frame rate at fps, which is read once in Awake.
 */
using UnityEngine;

public class LimitFPS : MonoBehaviour
{
    public int fps = 60;

    private void Awake()
    {
        // vSync must be off, because with it on targetFrameRate is ignored.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = fps;
    }
}
