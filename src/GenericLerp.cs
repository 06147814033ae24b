/*
 * Tweens an object's local position, rotation and scale from a captured start pose to end values
 * set in the inspector, over timeMax seconds shaped by speedCurve. A start call arms the tween,
 * and Update advances it each frame. When time runs out, Update can snap to the end and tell other
 * components on the same object through SendMessage. The start pose is captured on the first start
 * only and reused afterwards, except that the Vector3 overloads take the start position again on
 * every call.
 */
using UnityEngine;

public class GenericLerp : MonoBehaviour
{
    public float timeMax = 0.5f;

    public AnimationCurve speedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public bool lerpPos;

    public bool lerpRot;

    public bool lerpScale;

    public bool snapToEnd = true;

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

    [HideInInspector]
    public bool snapToStart;

    public bool useSendMessage;

    private void Update()
    {
        if (isLerping)
        {
            // The curve is sampled before the timer advances, so the first frame shows t at 0.
            // Vector3.Lerp and Quaternion.Lerp clamp t to 0..1, so any curve overshoot is
            // flattened.
            float t = speedCurve.Evaluate(timer / timeMax);
            if (lerpPos)
            {
                base.transform.localPosition = Vector3.Lerp(startPos, endPos, t);
            }
            if (lerpScale)
            {
                base.transform.localScale = Vector3.Lerp(startScale, endScale, t);
            }
            if (lerpRot)
            {
                base.transform.localRotation = Quaternion.Lerp(qStartRot, qEndRot, t);
            }
            timer += Time.deltaTime;
            // With timeMax 0.5 and 0.2 s frames, poses at 0, 0.2 and 0.4 are drawn, the last at t
            // 0.8 on a linear curve; the timer then reaches 0.6, and only snapToEnd lands exactly
            // on the end.
            if (timer >= timeMax)
            {
                if (snapToEnd)
                {
                    if (lerpPos)
                    {
                        base.transform.localPosition = endPos;
                    }
                    if (lerpScale)
                    {
                        base.transform.localScale = endScale;
                    }
                    if (lerpRot)
                    {
                        base.transform.localRotation = qEndRot;
                    }
                }
                // Restores the position only; rotation and scale keep the values they had.
                if (snapToStart)
                {
                    base.transform.localPosition = startPos;
                }
                if (useSendMessage)
                {
                    // Sent with the default option, which expects a receiver on this object,
                    // unlike StartedLerp.
                    SendMessage("StoppedLerp");
                }
                isLerping = false;
            }
        }
    }

    [ContextMenu("Start Lerp")]
    public void StartLerp()
    {
        timer = 0f;
        // Because the pose is kept, replays start from the pose captured by the first start;
        // ResetToStart can put the object back there first.
        if (!startSet)
        {
            startPos = base.transform.localPosition;
            qStartRot = base.transform.localRotation;
            startScale = base.transform.localScale;
            startSet = true;
        }
        // Rebuilt on every start, so edits to endRot take effect on the next run.
        qEndRot = Quaternion.Euler(endRot);
        isLerping = true;
        if (useSendMessage)
        {
            SendMessage("StartedLerp", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Freezes the object at its current pose, without snapping and without sending StoppedLerp.
    /// </summary>
    public void StopLerp()
    {
        isLerping = false;
    }

    /// <summary>
    /// Moves position only, starting from wherever the object is now; the start rotation and scale,
    /// and the end rotation, are taken only if no lerp has taken them yet.
    /// </summary>
    public void StartLerp(Vector3 target)
    {
        if (!startSet)
        {
            qStartRot = base.transform.localRotation;
            startScale = base.transform.localScale;
            qEndRot = Quaternion.Euler(endRot);
            startSet = true;
        }
        timer = 0f;
        startPos = base.transform.localPosition;
        endPos = target;
        isLerping = true;
        if (useSendMessage)
        {
            SendMessage("StartedLerp", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void StartLerpTimeMax(Vector3 target, float t)
    {
        timeMax = t;
        StartLerp(target);
    }

    public void StartLerpToRelativeVector(Vector3 target)
    {
        // Offsets from the current local position: at (1, 0, 0), a target of (0, 2, 0) ends at (1,
        // 2, 0).
        target += base.transform.localPosition;
        StartLerp(target);
    }

    public void StartLerpToRelativeVectorTimeMax(Vector3 target, float t)
    {
        timeMax = t;
        target += base.transform.localPosition;
        StartLerp(target);
    }

    [ContextMenu("Reset to Start")]
    public void ResetToStart()
    {
        // Does nothing before the first start, since no start pose has been captured yet.
        if (startSet)
        {
            base.transform.localPosition = startPos;
            base.transform.localScale = startScale;
            base.transform.localRotation = qStartRot;
        }
    }
}
