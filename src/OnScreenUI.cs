/*
 * Drives the in-race HUD. Start caches the player's CarController and PositionTracker, the
 * opponents' trackers and rigidbodies, and the waypoint script. Each frame it advances the timer
 * while shouldTick is set, ranks the player by comparing positionalScore values, and writes the
 * position, lap, time and gap texts. A coroutine eases two health-bar layers toward the car's
 * health each physics step. The gap is the difference in estimated time for the player and a
 * neighbouring car to reach the same waypoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class OnScreenUI : MonoBehaviour
{
    [Tooltip("How many laps have to be completed to finish the race.")] public int numberOfLaps;
    [Tooltip("The text object that shows what position you are in.")] public TextMeshProUGUI positionText;
    [Tooltip("The text object that shows what lap you are on.")] public TextMeshProUGUI lapText;
    [Tooltip("The text object that shows how much time has passed for this race.")] public TextMeshProUGUI timeText;
    [Tooltip("The text object that shows how much time is between you and the player in front of you.")] public TextMeshProUGUI leadOverPlayerText;
    [Tooltip("The RectTransform of the red part of the health bar.")] public RectTransform redHealthBar;
    [Tooltip("The RectTransform of the yellow part of the health bar.")] public RectTransform yellowHealthBar;
    [Tooltip("How quickly the yellow bar should lerp to it's correct size.")] public float yellowLerpFactor;
    [Tooltip("How quickly the red bar should lerp to it's correct size.")] public float redLerpFactor;
    [Tooltip("The script that keeps track of how fast the cars should be travelling at each point of the track.")] public WaypointSpeeds wayPointSpeedsScript;
    /// <summary>
    /// Set to true by the camera script when the countdown ends.
    /// </summary>
    [Tooltip("True when and only when the timer should tick.")] public bool shouldTick;
    /// <summary>
    /// Yellow follows the real health and red follows yellow, so red trails behind and shows recent
    /// damage.
    /// </summary>
    float oldHealthRatio = 1; float currentHealthRatio = 1; // For health bar lerping
    public float timeUsed;
    /// <summary>
    /// Holds the lead in seconds only while the player is first; otherwise it is -1.
    /// </summary>
    public float timeLead;
    public int playerPosition;
    CarController playerCarController;
    PositionTracker[] opponentPositionScripts;
    PositionTracker playerPositionScript;
    Rigidbody[] opponentRigidBodies;
    Rigidbody playerRigidbody;

    /// <summary>
    /// Requires a "Player"-tagged object to exist when this starts.
    /// </summary>
    void Start()
    {
        // Get player car controller
        playerCarController = GameObject.FindGameObjectWithTag("Player").GetComponent<CarController>();

        StartCoroutine(UpdateHealthBar());
        SetPositionScripts();
    }

    void SetPositionScripts()
    {
        // Every "Car"-tagged object is counted as an opponent, so the player is left out of these
        // arrays and the field size is their length plus one.
        wayPointSpeedsScript = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();

        GameObject[] carObjects = GameObject.FindGameObjectsWithTag("Car");
        opponentPositionScripts = new PositionTracker[carObjects.Length];
        opponentRigidBodies = new Rigidbody[carObjects.Length];
        for (int i = 0; i < carObjects.Length; ++i)
        {
            opponentPositionScripts[i] = carObjects[i].GetComponent<PositionTracker>();
            opponentRigidBodies[i] = carObjects[i].GetComponent<Rigidbody>();
        }

        playerPositionScript = GameObject.FindGameObjectWithTag("Player").GetComponent<PositionTracker>();
        playerRigidbody = GameObject.FindGameObjectWithTag("Player").GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (shouldTick) {timeUsed += Time.deltaTime;}
        
        // Update the positionText
        playerPosition = GetPositionOfPlayer();
        // Example: with 5 opponents and 2 ahead, this reads "Pos 3/6".
        positionText.text = "Pos " + playerPosition + "/" + (opponentPositionScripts.Length + 1);

        // Update the lapText
        lapText.text = "Lap " + GetLapOfPlayer() + "/" + numberOfLaps;

        // Update the timeText
        timeText.text = GetTimeAsString();

        // Update the leadOverPlayerText
        // Also change it's color to green/red 
        leadOverPlayerText.text = GetLeadAsString();
        if (playerPosition == 1) {leadOverPlayerText.color = Color.green;}
        else {leadOverPlayerText.color = Color.red;}
    }

    public int GetPositionOfPlayer()
    {
        // Only opponents scoring strictly higher count as ahead, so the player wins ties.
        float positionalScoreOfPlayer = playerPositionScript.positionalScore;
        int positionGuess = 1;
        
        for (int i = 0; i < opponentPositionScripts.Length; ++i)
        {
            if (opponentPositionScripts[i].positionalScore > positionalScoreOfPlayer)
            {
                ++positionGuess;
            }
        }
        
        return (positionGuess);
    }

    int GetLapOfPlayer()
    {
        return (playerPositionScript.currentLap);
    }

    public string GetTimeAsString()
    {
        // Example: 125.5 seconds gives "2", 5 and 50, padded to "02:05:50"; 100 minutes or more
        // gives three minute digits.
        string minutes = Mathf.FloorToInt(timeUsed / 60).ToString();
        string seconds = (Mathf.FloorToInt(timeUsed) % 60).ToString();
        string centiSeconds = Mathf.FloorToInt((timeUsed - Mathf.Floor(timeUsed)) * 100).ToString();

        if (minutes.Length < 2) {minutes = "0" + minutes;}
        if (seconds.Length < 2) {seconds = "0" + seconds;}
        if (centiSeconds.Length < 2) {centiSeconds = "0" + centiSeconds;}

        return (minutes + ":" + seconds + ":" + centiSeconds);
    }

    public void HideAllChildren()
    {
        // Deactivates the children enumerated from the found Transform, hiding the HUD elements
        // while this object stays active.
        foreach (Transform child in gameObject.GetComponentInChildren<Transform>())
        {
            child.gameObject.SetActive(false);
        }
    }

    IEnumerator UpdateHealthBar()
    {
        float minPossibleValue = 0.01f; // To make sure the health bars aren't collapsed to a single point, causing Unity UI to error
        float maxPossibleValue = 0.99f; // To make sure the health bars aren't filled entirely, causing Unity UI to error
        
        // Loops once per physics step for as long as the component is enabled.
        while (enabled)
        {
            // Example: with yellowLerpFactor 0.2, if health drops from 1 to 0.5, yellow moves to
            // 0.9 next step while red only starts closing on yellow's old value.
            oldHealthRatio = Mathf.Lerp(oldHealthRatio, currentHealthRatio, redLerpFactor);
            currentHealthRatio = Mathf.Lerp(currentHealthRatio, playerCarController.GetRatioOfHealthRemaining(), yellowLerpFactor);

            // Maps a 0 to 1 ratio into 0.01 to 0.99, so a ratio of 0 gives 0.01 and a ratio of 0.5
            // gives 0.5.
            float yellowMaxAnchor = Mathf.Lerp(minPossibleValue, maxPossibleValue, currentHealthRatio);
            float redMaxAnchor = Mathf.Lerp(minPossibleValue, maxPossibleValue, oldHealthRatio);
            // Only the x of anchorMax changes, so the bars shrink and grow horizontally.
            yellowHealthBar.anchorMax = new Vector2(yellowMaxAnchor, yellowHealthBar.anchorMax.y);
            redHealthBar.anchorMax = new Vector2(redMaxAnchor, redHealthBar.anchorMax.y);

            yield return new WaitForFixedUpdate();
        }
    }

    public string GetLeadAsString()
    {
        int nextWayPointIndexForPlayer;
        int opponentIndex;
        // A leader is compared with the car in second, aiming at the waypoint after the player's
        // nearest. Otherwise the player is compared with the car just ahead, aiming at the
        // waypoint after that car's nearest.
        if (playerPosition == 1) // This guards against player being first
        {
            opponentIndex = GetIndexOfOpponentInPosition(2);
            nextWayPointIndexForPlayer = playerPositionScript.nearestIndex + 1;
        }
        else
        {
            opponentIndex = GetIndexOfOpponentInPosition(playerPosition - 1);
            nextWayPointIndexForPlayer = opponentPositionScripts[opponentIndex].nearestIndex + 1;
        }
        // Wraps around the track, so the waypoint after the last one is index 0.
        nextWayPointIndexForPlayer %= wayPointSpeedsScript.wayPointObjects.Length;

        float timeToReachForPlayer = wayPointSpeedsScript.GetTimeToReachWaypoint(playerRigidbody.position, playerPositionScript.nearestIndex, nextWayPointIndexForPlayer);
        float timeToReachForOpponent = wayPointSpeedsScript.GetTimeToReachWaypoint(opponentRigidBodies[opponentIndex].position, opponentPositionScripts[opponentIndex].nearestIndex, nextWayPointIndexForPlayer);
        // The gap is made unsigned here; the sign is shown by the prefix instead.
        float lead = Mathf.Abs(timeToReachForPlayer - timeToReachForOpponent);
        if (playerPosition == 1) {timeLead = lead;} else {timeLead = -1;} // Records how far the player is in front, if this returns -1 then the player was not in the first position
        
        // Rounds to tenths with integers: a lead of 3.46 becomes 35, which reads "3.5".
        int leadTimed10 = Mathf.RoundToInt(lead * 10); // Long inegere divisions
        int leftOfPoint = leadTimed10 / 10;
        int rightOfPoint = leadTimed10 % 10;
        string leadAsText = leftOfPoint + "." + rightOfPoint;
        
        if (playerPosition == 1) { return ("- " + leadAsText); } else { return ("+ " + leadAsText); }
    }

    /// <summary>
    /// Ranks each opponent using the same ties as GetPositionOfPlayer, where the player beats equal
    /// scores and a lower index wins among opponents. Returns the first index whose rank equals
    /// soughtPosition, or 0 when none does, for example when the sought rank is the player's own.
    /// </summary>
    public int GetIndexOfOpponentInPosition(int soughtPosition)
    {
        float positionalScoreOfPlayer = playerPositionScript.positionalScore;
        
        for (int i = 0; i < opponentPositionScripts.Length; ++i)
        {
            int guessedPosition = 1;
            // The player counts as ahead unless this opponent scores strictly higher; ties go to the player.
            if (opponentPositionScripts[i].positionalScore <= positionalScoreOfPlayer)
            {++guessedPosition;} // Because player should never be second

            // Count how many oppenents are ahead of this opponent; of two tied, the lower index is ahead
            for (int j = 0; j < opponentPositionScripts.Length; ++j)
            {
                if (j != i && (opponentPositionScripts[j].positionalScore > opponentPositionScripts[i].positionalScore || (opponentPositionScripts[j].positionalScore == opponentPositionScripts[i].positionalScore && j < i)))
                {++guessedPosition;}
            }

            if (guessedPosition == soughtPosition) {return (i);}
        }

        return (0); // We should never reach this else statement, so just adding the return statement to stop the warning
    }
}
