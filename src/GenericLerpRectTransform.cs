/*
 * Runs the same timed, curve-shaped tween as GenericLerp but on a UI element's RectTransform,
 * driving anchoredPosition instead of local position. The RectTransform is fetched in Awake, so
 * any start must come after that. The start pose is captured on the first start and reused by
 * every later one. When time runs out, it snaps if asked and can send StoppedRectTransformLerp; no
 * start message is sent.
 */
using UnityEngine;

public class GenericLerpRectTransform : MonoBehaviour
{
    public float timeMax = 0.5f;

    public AnimationCurve speedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public bool lerpPos;

    public bool lerpRot;

    public bool lerpScale;

    public bool snapToEnd = true;

    [HideInInspector]
    public RectTransform rectTransform;

    public bool useSendMessage;

    private bool startSet;

    private Vector3 startPos;

    private Vector3 startScale;

    private Vector3 startRot;

    private Quaternion qStartRot;

    private Quaternion qEndRot;

    public Vector3 endPos;

    public Vector3 endRot;

    public Vector3 endScale;

    private float timer;

    private bool isLerping;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (isLerping)
        {
            float t = speedCurve.Evaluate(timer / timeMax);
            if (lerpPos)
            {
                // anchoredPosition is a Vector2, so the z of the interpolated value is dropped,
                // and startPos read from it has z 0.
                rectTransform.anchoredPosition = Vector3.Lerp(startPos, endPos, t);
            }
            if (lerpScale)
            {
                rectTransform.localScale = Vector3.Lerp(startScale, endScale, t);
            }
            if (lerpRot)
            {
                rectTransform.localRotation = Quaternion.Lerp(qStartRot, qEndRot, t);
            }
            timer += Time.deltaTime;
            if (timer >= timeMax)
            {
                if (snapToEnd)
                {
                    if (lerpPos)
                    {
                        rectTransform.anchoredPosition = endPos;
                    }
                    if (lerpScale)
                    {
                        rectTransform.localScale = endScale;
                    }
                    if (lerpRot)
                    {
                        rectTransform.localRotation = qEndRot;
                    }
                }
                if (useSendMessage)
                {
                    SendMessage("StoppedRectTransformLerp");
                }
                isLerping = false;
            }
        }
    }

    [ContextMenu("Start Lerp")]
    public void StartLerp()
    {
        timer = 0f;
        if (!startSet)
        {
            startPos = rectTransform.anchoredPosition;
            qStartRot = rectTransform.localRotation;
            startScale = rectTransform.localScale;
            startSet = true;
        }
        qEndRot = Quaternion.Euler(endRot);
        isLerping = true;
    }

    /// <summary>
    /// Sets the duration for this run and for every later run, then starts.
    /// </summary>
    public void StartLerpTimeMax(float t)
    {
        timeMax = t;
        StartLerp();
    }

    [ContextMenu("Reset to Start")]
    public void ResetToStart()
    {
        // Without a captured start pose this does nothing.
        if (startSet)
        {
            rectTransform.anchoredPosition = startPos;
            rectTransform.localScale = startScale;
            rectTransform.localRotation = qStartRot;
        }
    }
}
