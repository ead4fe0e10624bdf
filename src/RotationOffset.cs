/*
 * Rocks an object around sinDirection along a sine wave, on top of the rotation captured at Start.
 */
using UnityEngine;

public class RotationOffset : MonoBehaviour
{
    public float Amplitude = 15f;
    public Vector3 sinDirection = Vector3.up;
    public float Speed = 1f;
    public float Offset;
    public Space space = Space.Self;
    private Quaternion _initialRotation;

    private void Start()
    {
        _initialRotation = space == Space.Self ? transform.localRotation : transform.rotation;
    }

    private void Update()
    {
        // Angle = Amplitude·sin(time·Speed + Offset). With the defaults it swings ±15° and reaches
        // 15° at time π/2 s.
        var offset = Quaternion.AngleAxis(Amplitude * Mathf.Sin(Time.time * Speed + Offset), sinDirection);

        if (space == Space.Self)
        {
            // Self space multiplies on the right, turning about the local axis. World space
            // multiplies on the left, turning about the world axis.
            transform.localRotation = _initialRotation * offset;
        }
        else
        {
            transform.rotation = offset * _initialRotation;
        }
    }
}
