/*
 * Spins its object every frame by the set number of degrees per second around each local axis.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour
{
    public float degreesX;

    public float degreesY = 50f;

    public float degreesZ;

    private void Update()
    {
        base.transform.Rotate(degreesX * Time.deltaTime, degreesY * Time.deltaTime, degreesZ * Time.deltaTime);
    }
}
