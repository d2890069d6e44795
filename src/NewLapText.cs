/*
 * Every frame, shows only the lap object whose index equals the player's current lap and hides all
 * the others, fetching the player's PositionTracker once a "Player" object exists.
 */
using UnityEngine;
using TMPro;

public class NewLapText : MonoBehaviour
{
    [Tooltip("Each slot in the array means that object is shown when player.currentlap == i for index i")] public GameObject[] lapObjects;
    PositionTracker playerPositionTracker;
    
    void Update()
    {
        if (playerPositionTracker == null) 
        { 
            GameObject player = GameObject.FindGameObjectWithTag("Player"); 
            if (player == null) { return; }
            playerPositionTracker = player.GetComponent<PositionTracker>();
        }

        // When the lap is negative or past the end of the array, every object is hidden.
        for (int i = 0; i < lapObjects.Length; ++i)
        {
            if (i == playerPositionTracker.currentLap)
            {
                lapObjects[i].SetActive(true);
            }
            else
            {
                lapObjects[i].SetActive(false);
            }
        }
    }
}
