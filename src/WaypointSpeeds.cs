using UnityEngine;

/// <summary>
/// The track's waypoints in driving order and the speed to drive from each, with the nearest waypoint to a
/// spot and the time to drive from a spot to a waypoint.
/// </summary>
public class WaypointSpeeds : MonoBehaviour
{
    [Tooltip("The waypoints of one lap, in driving order.")] public GameObject[] wayPointObjects;
    [Tooltip("The speed to drive at from each waypoint to the next, one per waypoint.")] public float[] speeds;

    public int GetNearestWaypointIndex(Vector3 position)
    {
        int nearestIndex = 0;
        for (int i = 1; i < wayPointObjects.Length; ++i)
        {
            if (Vector3.Distance(position, wayPointObjects[i].transform.position) < Vector3.Distance(position, wayPointObjects[nearestIndex].transform.position))
            {
                nearestIndex = i;
            }
        }
        return (nearestIndex);
    }

    /// <summary>
    /// Time to drive from position through the waypoints after fromIndex up to toIndex, round the lap,
    /// each leg at the speed of the waypoint it starts from.
    /// </summary>
    public float GetTimeToReachWaypoint(Vector3 position, int fromIndex, int toIndex)
    {
        int index = (fromIndex + 1) % wayPointObjects.Length;
        float time = Vector3.Distance(position, wayPointObjects[index].transform.position) / speeds[fromIndex];
        while (index != toIndex)
        {
            int nextIndex = (index + 1) % wayPointObjects.Length;
            time += Vector3.Distance(wayPointObjects[index].transform.position, wayPointObjects[nextIndex].transform.position) / speeds[index];
            index = nextIndex;
        }
        return (time);
    }
}
