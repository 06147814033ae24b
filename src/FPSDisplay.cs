/*
 * Shows the smoothed frame time and frame rate in the top-left corner through the immediate-mode
 * GUI.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime;

    public int fontSizeScaler = 160;

    private void Update()
    {
        // Moves the average a tenth of the way toward each new unscaled frame time, so jitter is
        // damped and time scale has no effect.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    private void OnGUI()
    {
        int height = Screen.height;
        GUIStyle style = new GUIStyle();
        style.alignment = TextAnchor.UpperLeft;
        // Integer math: at 1080 pixels tall with the default 160, the font size is 1080*4/160 =
        // 27.
        style.fontSize = height * 4 / fontSizeScaler;
        style.normal.textColor = new Color(0f, 0f, 0.5f, 1f);
        float msec = deltaTime * 1000f;
        float fps = 1f / deltaTime;
        GUI.Label(new Rect(0f, 0f, Screen.width, height * 4 / 100), $"{msec:0.0} ms ({fps:0.} fps)", style);
    }
}
