/*
 * Runs the race camera and the pre-race sequence. Start launches a coroutine that pans the camera
 * across preset points, fades a black screen out and back in while switching to chase mode, may
 * wait on an offer menu, counts down 3-2-1, and then releases every car. Once shouldFollowPlayer
 * is set, FixedUpdate places the camera behind and above the car's rigidbody, pulls it in front of
 * Ground-layer geometry in the way, and eases it toward that point. GainExtraSpeed sets the
 * startRace flag that ends the coroutine's wait on the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CameraFollow : MonoBehaviour
{
    public Rigidbody carRb;
    public Transform lookAtTarget;
    public float distanceBehindCar;
    public float distanceAboveCar;
    /// <summary>
    /// Fraction of the remaining gap the camera closes each physics step; 1 makes it snap straight
    /// to the target.
    /// </summary>
    public float positionLerpFactor;
    /// <summary>
    /// Element 0 is the starting pose, so the array needs at least one entry; the camera pans
    /// through the rest in order.
    /// </summary>
    [Tooltip("Each gameobject in the array represents one position that the camera should move towards before the game starts.")] public Transform[] beforeGamePositions;
    public float panSpeed;
    [Tooltip("The black screen used for fade transitions.")] public Image blackScreen;
    [Tooltip("The text object that shows the count down before the race stars.")] public TextMeshProUGUI countdownText;
    [Tooltip("The parent to all the UI elements that are seen on the screen during gameplay.")] public OnScreenUI onScreenUI;
    [Tooltip("The menu that lets the user watch a rewarded ad")] public GameObject havingTroubleMenu;
    [Tooltip("The parent object to all objects that are part of the tutorial")] public GameObject tutorialMenu;
    public TextMeshProUGUI instructionsText;
    public TextMeshProUGUI tapAnywhereText;
    /// <summary>
    /// Set by the coroutine after the screen is fully black, which turns on the chase logic in
    /// FixedUpdate.
    /// </summary>
    public bool shouldFollowPlayer;
    /// <summary>
    /// Set only by GainExtraSpeed; the coroutine polls it while the trouble menu is open.
    /// </summary>
    bool startRace;

    void Start()
    {
        StartCoroutine(PanCameraBeforeGame());
    }

    void FixedUpdate()
    {
        // Runs in FixedUpdate so the camera moves in step with the rigidbody it follows.
        if (!shouldFollowPlayer || carRb == null) {return;}
        FollowPlayer();
    }

    void FollowPlayer()
    {        
        Vector3 forward = carRb.transform.forward;
        forward.Normalize();
        // Example: car at the origin, upright and facing +z, with distanceBehindCar 5 and
        // distanceAboveCar 2, gives a target of (0, 2, -5).
        Vector3 targetFromCam = carRb.position - (forward * distanceBehindCar) + (carRb.transform.up * distanceAboveCar);

        // Lifted 0.1 units along the car's up axis so the ray begins slightly above the car's
        // pivot.
        Vector3 raycastSource = carRb.position + (carRb.transform.up * 0.1f);

        RaycastHit hitInfo;
        // Casts from the car toward the desired camera point, no farther than that point, against
        // the Ground layer only; a hit means terrain lies between the car and the camera.
        if(Physics.Raycast(raycastSource, targetFromCam - raycastSource, out hitInfo, Vector3.Distance(raycastSource, targetFromCam), 1 << LayerMask.NameToLayer("Ground")))
        {
            // Pushed off the surface along its normal by the near clip distance so the near plane
            // does not cut into the ground.
            targetFromCam = hitInfo.point + (hitInfo.normal * Camera.main.nearClipPlane);
        }

        // Example: with a factor of 0.1 and a 10-unit gap, the camera moves 1 unit this step and
        // 0.9 the next.
        Vector3 newPos = Vector3.Lerp(transform.position, targetFromCam, positionLerpFactor);
        transform.position = newPos;

        Vector3 up = carRb.transform.up;
        // Shrinking the horizontal parts keeps the roll near world up when the car tilts; an up of
        // (0.6, 0.8, 0) becomes (0.06, 0.8, 0), which is nearly vertical.
        up.x /= 10;
        up.z /= 10;

        transform.LookAt(lookAtTarget, up);
    }

    /// <summary>
    /// Each segment moves the camera horizontally at panSpeed per fixed step, keeps it 1.5 units
    /// above the ground and blends its rotation. A segment ends once the horizontal distance to the
    /// target is 1 unit or less.
    /// </summary>
    public IEnumerator PanCameraBeforeGame()
    {    
        float thresholdDistance = 1;   
        float heightOffGround = 1.5f;
        transform.position = beforeGamePositions[0].position; transform.rotation = beforeGamePositions[0].rotation;

        Vector3 newPos = Vector3.zero;
        for (int targetIndex = 1; targetIndex < beforeGamePositions.Length; ++targetIndex)
        {
            float currentDist = float.MaxValue;
            while (currentDist > thresholdDistance)
            {
                // Height is zeroed so the pan is purely horizontal; the vertical position comes
                // from the ground probe below.
                Vector3 displacement = beforeGamePositions[targetIndex].position - transform.position; displacement.y = 0;
                Vector3 movement = displacement.normalized * panSpeed * Time.fixedDeltaTime;
                // Step length divided by remaining distance. With panSpeed 10 and a 0.02 fixed
                // step, the move is 0.2; with 4 units left, t is 0.05. As the gap shrinks, t
                // grows, so the rotation arrives about when the position does. Quaternion.Lerp
                // clamps t above 1.
                float t = movement.magnitude / displacement.magnitude;

                newPos = transform.position + movement;
                newPos.y = GetHeightOfGround() + heightOffGround;
                transform.position = newPos;
                transform.rotation = Quaternion.Lerp(transform.rotation, beforeGamePositions[targetIndex].rotation, t);

                float xDif = newPos.x - beforeGamePositions[targetIndex].position.x; float zDif = newPos.z - beforeGamePositions[targetIndex].position.z;
                // Distance is measured in the xz plane only, matching the horizontal-only
                // movement.
                currentDist = Mathf.Sqrt(xDif * xDif + zDif * zDif);

				// Only allow the tutorial to be seen once
				if (PlayerPrefs.GetInt("isFirstGame", 0) == 0)
				{
					// Checked inside the pan loop, so on a first game the pan halts after its
					// first step while the tutorial runs; it needs at least two pan points to be
					// reached at all.
					Tutorial tutorialComponent = gameObject.AddComponent<Tutorial>();
					tutorialComponent.instructionText = instructionsText;
					tutorialComponent.tapAnywhereText = tapAnywhereText;
					tutorialMenu.SetActive(true);
					// Unity's overloaded == treats a destroyed component as null, so this waits
					// until the Tutorial component is destroyed.
					while (tutorialComponent != null) { yield return null; }
					tutorialMenu.SetActive(false);
					PlayerPrefs.SetInt("isFirstGame", 1);
				}

                yield return new WaitForFixedUpdate();
            }
        }

		// Finish count down after cars are hidden behind black screen
        float opacityOfBlackScreen = 0;
        // Alpha rises by fixedDeltaTime / 0.5 each step; with a 0.02 step that is 0.04, so the
        // fade takes 25 steps.
        float transitionTime = 0.5f;
        while (opacityOfBlackScreen < 1)
        {
            opacityOfBlackScreen += (1 / transitionTime) * Time.fixedDeltaTime;
            blackScreen.color = new Color(0, 0, 0, opacityOfBlackScreen);
            yield return new WaitForFixedUpdate();
        }

        // While the screen is black, the HUD appears and chase mode starts with a lerp factor of 1
        // for one step, so the camera jumps to its chase spot unseen.
        onScreenUI.gameObject.SetActive(true);
        shouldFollowPlayer = true;
        float oldLerpFactor = positionLerpFactor;
        positionLerpFactor = 1;
        yield return new WaitForFixedUpdate();

        opacityOfBlackScreen = 1;
        while (opacityOfBlackScreen > 0)
        {
            opacityOfBlackScreen -= (1 / transitionTime) * Time.fixedDeltaTime;
            blackScreen.color = new Color(0, 0, 0, opacityOfBlackScreen);
            yield return new WaitForFixedUpdate();
        }
        // Restored after the fade-in so normal smoothing resumes.
        positionLerpFactor = oldLerpFactor;

        // Shown after four or more races without a win. Storing 1 means ResultPage's increment per
        // loss brings it back to 4 after three more losses. Blocks until GainExtraSpeed sets
        // startRace.
        if (PlayerPrefs.GetInt("gamesWithoutWin", 0) >= 4)
        {
            PlayerPrefs.SetInt("gamesWithoutWin", 1);
            havingTroubleMenu.SetActive(true);
            while (!startRace)
            {
                yield return null;
            }
            havingTroubleMenu.SetActive(false);
        }

        yield return new WaitForSeconds(0.25f); // slightly longer delay to smooth things out
        countdownText.text = "3";
        yield return new WaitForSeconds(1);
        countdownText.text = "2";
        yield return new WaitForSeconds(1);
        countdownText.text = "1";
        yield return new WaitForSeconds(1);
        countdownText.text = "GO";
        yield return new WaitForSeconds(0.5f);
        countdownText.text = string.Empty;

        // Objects tagged "Car" get AI input and the "Player" gets player input; each needs a
        // Rigidbody and a CarController. Clearing constraints lets them move, and shouldTick
        // starts the race timer.
        GameObject[] carObjects = GameObject.FindGameObjectsWithTag("Car");
        foreach (GameObject g in carObjects)
        {
            Rigidbody rb = g.GetComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.None;
            CarController carController = g.GetComponent<CarController>();
            carController.carInput = g.GetComponent<CarAiInput>();
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Rigidbody rbPlayer = player.GetComponent<Rigidbody>();
        rbPlayer.constraints = RigidbodyConstraints.None;
        CarController carControllerPlayer = player.GetComponent<CarController>();
        carControllerPlayer.carInput = player.GetComponent<CarPlayerInput>();

        onScreenUI.shouldTick = true;
    }

    /// <summary>
    /// Always sets startRace to release the coroutine. When passed true, it multiplies the player's
    /// drive, brake and reverse forces by 1.15, so 1000 becomes 1150; every such call compounds.
    /// </summary>
    public void GainExtraSpeed(bool yesOrNo) 
    {
        startRace = true;
        if (yesOrNo)
        {

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player == null) { Debug.LogError("Player == null"); return; }
            CarController carControllerPlayer = player.GetComponent<CarController>();
            carControllerPlayer.driveForce *= 1.15f;
            carControllerPlayer.brakeForce *= 1.15f;
            carControllerPlayer.reverseForce *= 1.15f;
        }

    }

    /// <summary>
    /// Casts down from 50 units above the camera over 100 units, so ground within 50 above or below
    /// is found; returns 0 when nothing is hit.
    /// </summary>
    float GetHeightOfGround()
    {
        RaycastHit hitInfo;
        if (Physics.Raycast(transform.position + Vector3.up * 50, Vector3.down, out hitInfo, 100, 1 << LayerMask.NameToLayer("Ground")))
        {
            return (hitInfo.point.y);
        }
        return (0);
    }
}
