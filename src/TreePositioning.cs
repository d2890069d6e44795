/*
 * At start, drops this object onto the Ground-layer surface below it, applies an offset and gives
 * it a random yaw; without a hit it stays where it is.
 */
using UnityEngine;

public class TreePositioning : MonoBehaviour
{
    [Tooltip("How to change the position of the tree so that it stands on the ground.")][SerializeField] Vector3 displaceMentFromHit = Vector3.zero;
    
    void Start()
    {
        RaycastHit hitInfo;
        // The ray starts 100 units above, so ground slightly above the object is also found.
        if (Physics.Raycast(transform.position + Vector3.up * 100, Vector3.down, out hitInfo, 10000, 1 << LayerMask.NameToLayer("Ground")))
        {
            transform.position = hitInfo.point + displaceMentFromHit;
            transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
        }
    }
}
