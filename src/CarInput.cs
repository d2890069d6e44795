using UnityEngine;

/// <summary>
/// Where a car's controls come from: each input fills in the throttle and steering that CarController reads.
/// </summary>
public abstract class CarInput : MonoBehaviour
{
    [Tooltip("Throttle from -1 (brake, then reverse) to 1 (full drive).")] public float verticalInput;
    [Tooltip("Steering from -1 (left) to 1 (right).")] public float horizontalInput;
}
