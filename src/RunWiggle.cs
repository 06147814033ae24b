/*
 * Rocks its object back and forth around local z by up to rotAngle degrees, using a sine of
 * elapsed time scaled by speed.
 */
using UnityEngine;

public class RunWiggle : MonoBehaviour
{
    public float rotAngle = 6f;

    public float speed = 4f;

    private float ang;

    private void OnDisable()
    {
        // Clears the tilt so a disabled object is not left leaning.
        base.transform.localRotation = Quaternion.identity;
    }

    private void Update()
    {
        ang += Time.deltaTime;
        // At speed 4, one full swing takes 2π/4, about 1.57 seconds.
        base.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(ang * speed) * rotAngle);
    }
}
