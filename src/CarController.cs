using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the car's Rigidbody from its input, loses health on hits and puts a wrecked car back on the
/// track. The player's car gets the chosen car's engine, handling and health upgrades.
/// </summary>
public class CarController : MonoBehaviour
{
    [Tooltip("Where the throttle and steering come from; none until the race starts.")] public CarInput carInput;
    [Tooltip("Force forward at full throttle.")] public float driveForce = 20;
    [Tooltip("Force against the motion when braking while rolling forward.")] public float brakeForce = 30;
    [Tooltip("Force backward at full reverse.")] public float reverseForce = 10;
    [Tooltip("Degrees per second the car turns at full steering.")] public float turnRate = 60;
    [Tooltip("Health of an undamaged car.")] public float maxHealth = 100;
    [Tooltip("Health lost per unit of the speed at which something is hit.")][SerializeField] float damagePerSpeed = 2;
    [Tooltip("Seconds a wrecked car waits before it is put back on the track.")][SerializeField] float resetDelay = 1;
    [Tooltip("What each upgrade level adds to drive force, turn rate or health, as a fraction.")][SerializeField] float upgradeStep = 0.1f;
    public float health;
    public bool isResetingCar;
    public int numberOfCrashes;
    Rigidbody rb;
    WaypointSpeeds waypointSpeeds;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        waypointSpeeds = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        if (tag == "Player")
        {
            // The keys CarManager saves the chosen car's levels under.
            int car = PlayerPrefs.GetInt("currentlySelectedCar");
            driveForce *= 1 + upgradeStep * PlayerPrefs.GetInt("engineLevel" + car);
            turnRate *= 1 + upgradeStep * PlayerPrefs.GetInt("handlingLevel" + car);
            maxHealth *= 1 + upgradeStep * PlayerPrefs.GetInt("healthLevel" + car);
        }
        health = maxHealth;
    }

    void FixedUpdate()
    {
        if (carInput == null || isResetingCar)
        {
            return;
        }
        Vector3 forward = transform.forward;
        float forwardSpeed = Vector3.Dot(rb.velocity, forward);
        float vertical = carInput.verticalInput;
        if (vertical > 0)
        {
            rb.AddForce(forward * vertical * driveForce);
        }
        else if (vertical < 0)
        {
            // Brakes while rolling forward, then reverses.
            rb.AddForce(forward * vertical * (forwardSpeed > 0.5f ? brakeForce : reverseForce));
        }

        // Turning needs the car to move; the grip of the wheels keeps the motion along the car.
        if (Mathf.Abs(forwardSpeed) > 0.5f)
        {
            float turn = carInput.horizontalInput * turnRate * Time.fixedDeltaTime * (forwardSpeed > 0 ? 1 : -1);
            rb.rotation = rb.rotation * Quaternion.Euler(0, turn, 0);
            rb.velocity = transform.forward * forwardSpeed;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (isResetingCar)
        {
            return;
        }
        health -= collision.relativeVelocity.magnitude * damagePerSpeed;
        if (health <= 0)
        {
            StartCoroutine(ResetCar());
        }
    }

    public float GetRatioOfHealthRemaining()
    {
        return (Mathf.Max(0, health) / maxHealth);
    }

    /// <summary>
    /// Stops the wrecked car, and after resetDelay puts it at its nearest waypoint facing the next one,
    /// repaired.
    /// </summary>
    IEnumerator ResetCar()
    {
        isResetingCar = true;
        ++numberOfCrashes;
        rb.velocity = Vector3.zero;
        yield return new WaitForSeconds(resetDelay);

        GameObject[] waypoints = waypointSpeeds.wayPointObjects;
        int nearestIndex = waypointSpeeds.GetNearestWaypointIndex(rb.position);
        Vector3 resetPosition = waypoints[nearestIndex].transform.position;
        Vector3 nextPosition = waypoints[(nearestIndex + 1) % waypoints.Length].transform.position;
        resetPosition.y = nextPosition.y = rb.position.y;
        rb.position = resetPosition;
        transform.LookAt(nextPosition);
        rb.velocity = Vector3.zero;
        health = maxHealth;
        isResetingCar = false;
    }
}
