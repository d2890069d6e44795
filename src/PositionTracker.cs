using System;
using UnityEngine;

/// <summary>
/// Tracks one car's lap, checkpoint order and a position score used for ranking, and ends the race
/// for that car on its final lap.
/// </summary>
public class PositionTracker : MonoBehaviour
{
    [Tooltip("The rigidbody of the car this script is attached to.")] public Rigidbody carRb;
    public int lastCrossedCheckpoint = -1; public int currentLap;
    public float positionalScore; // Score that depends on lap, checkpoint, and distance to next waypoint
    WaypointSpeeds waypointSpeedsScript; // References the parent waypoint speed object to get the waypoint objects

    public GameObject[] checkPointObjects; public int nearestIndex; // Keep track of waypoint this car is closest to
    OnScreenUI onScreenUI; // To communicate when the race has finished
    ResultPage resultPage; // To see when we should finish displaying onscreen UI and show a results page

    void Start()
    {
        lastCrossedCheckpoint = -1;
        currentLap = 0;

        carRb = GetComponent<Rigidbody>();

        waypointSpeedsScript = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        checkPointObjects = GameObject.FindGameObjectsWithTag("Checkpoint");
    }

    void Update()
    {
        positionalScore = GetPositionalScore();

        if(onScreenUI == null)
        {
            GameObject onScreenUIObject = GameObject.FindGameObjectWithTag("OnScreenUI");
            if (onScreenUIObject != null && onScreenUIObject.activeSelf)
            {
                onScreenUI = onScreenUIObject.GetComponent<OnScreenUI>();
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // If this is a checkpoint 
        if (other.tag.Equals("Checkpoint"))
        {
            // Checkpoint objects must be named by number; a name that is not an integer makes
            // Parse throw.
            int checkPointNumber = Int32.Parse(other.name);
            // And it's the correct checkpoint then increment lap and lastcrossedCheckpoint
            if(checkPointNumber == (lastCrossedCheckpoint + 1) % checkPointObjects.Length)
            {
                ++lastCrossedCheckpoint;
                lastCrossedCheckpoint %= checkPointObjects.Length;
                // Wrapping to checkpoint 0 marks a new lap; the first crossing of 0 at the start
                // takes the lap from 0 to 1.
                if(lastCrossedCheckpoint == 0)
                {
                    ++currentLap;
                    positionalScore = GetPositionalScore();

                    // The lap counter already reached 1 on leaving the line, so finishing
                    // numberOfLaps laps makes it numberOfLaps + 1.
                    if (currentLap == 1 + onScreenUI.numberOfLaps)
                    {
                        // Finish race
                        ResultPage resultPage = ResultPage.singleton;
                        // Each finishing car adds its time in finish order, so the list order is
                        // the finishing order.
                        resultPage.AddCarTime(onScreenUI.GetTimeAsString());

                        CarController carControllerOfThisCar = gameObject.GetComponent<CarController>();
                        CarAiInput carAiInput = gameObject.GetComponent<CarAiInput>();
                        // Only the player's car runs the results step, because after finishing
                        // every car's input is switched to AI.
                        if (carControllerOfThisCar.carInput != carAiInput) // This check kills two birds: It guards against the player entering triggers multiple times, but it also increases code flexibility if a player can split screen without severely bloating code
                        {
                            resultPage.SetPlayerPosition();
                            resultPage.SetTimeOfPlayer(onScreenUI.GetTimeAsString());
                            resultPage.SetTimeUsed(onScreenUI.timeUsed);
                            resultPage.SetNumberOfCrashes(carControllerOfThisCar.numberOfCrashes);
                            onScreenUI.HideAllChildren();
                            StartCoroutine(resultPage.RaceFinished());
                        }

                        // Lock controlPower, then to random inputs for this
                        carAiInput.maxVerticalInput = 0.3f;
                        gameObject.GetComponent<CarController>().carInput = carAiInput; // Make sure we have the correct input
                        gameObject.GetComponent<CarAiInput>().enabled = true; // Make sure the ai decides to do random stuff
                    }
                }
            }
        }
    }

    public int GetNearestWaypointIndex()
    {
        return (waypointSpeedsScript.GetNearestWaypointIndex(carRb.position));
    }

    /// <summary>
    /// Score = lap × 1000 + nearest waypoint index + a fraction that grows toward the next
    /// waypoint; e.g. lap 2, waypoint 15, 4 units away gives 2015.25. Assumes under 1000 waypoints
    /// per lap.
    /// </summary>
    float GetPositionalScore()
    {
        float lapLead = currentLap * 1000;
        nearestIndex = GetNearestWaypointIndex();

        lapLead += nearestIndex;

        Vector3 nextWaypoint = waypointSpeedsScript.wayPointObjects[(nearestIndex + 1) % waypointSpeedsScript.wayPointObjects.Length].transform.position;
        // Max with 1 keeps the fraction at most 1, so it never outweighs one waypoint step.
        lapLead += 1 / Mathf.Max(1, Vector3.Distance(carRb.position, nextWaypoint));

        return (lapLead);
    }
}
