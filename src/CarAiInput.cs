using UnityEngine;

/// <summary>
/// Drives a rival while enabled: steers toward the waypoint after its nearest one and throttles toward
/// that waypoint's speed.
/// </summary>
public class CarAiInput : CarInput
{
    [Tooltip("The most throttle the AI gives.")] public float maxVerticalInput = 1;
    [Tooltip("How hard the AI steers for a given angle to its target.")][SerializeField] float steeringFactor = 2;
    WaypointSpeeds waypointSpeeds;
    Rigidbody rb;

    void Start()
    {
        waypointSpeeds = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        int targetIndex = (waypointSpeeds.GetNearestWaypointIndex(rb.position) + 1) % waypointSpeeds.wayPointObjects.Length;
        Vector3 toTarget = waypointSpeeds.wayPointObjects[targetIndex].transform.position - rb.position;
        toTarget.y = 0;
        toTarget.Normalize();

        // The height of the cross product is the sine of the angle to the target, positive to the right;
        // a target behind the car gets full lock.
        float side = Vector3.Cross(transform.forward, toTarget).y;
        if (Vector3.Dot(transform.forward, toTarget) < 0) { side = side < 0 ? -1 : 1; }
        horizontalInput = Mathf.Clamp(side * steeringFactor, -1, 1);

        float speed = Vector3.Dot(rb.velocity, transform.forward);
        verticalInput = Mathf.Clamp(waypointSpeeds.speeds[targetIndex] - speed, -1, maxVerticalInput);
    }
}
