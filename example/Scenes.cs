// The host's part of the game's two scenes: their objects, tags, layers and field values, built in code as
// Unity would load them from the scene files, which this project does not have.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// With 12 waypoints the track is split into 30° steps, each about 20.7 apart on the circle of
    /// radius 40.
    /// </summary>
    public const float TrackRadius = 40;
    public const int NumberOfWaypoints = 12;

    public static void Register()
    {
        SceneManager.RegisterScene("MainMenu", BuildMainMenu);
        SceneManager.RegisterScene("Level1", BuildLevel1);
    }

    static void BuildMainMenu()
    {
        Transform canvas = Ui("Canvas", null).transform;
        // Both scenes have a Canvas with ButtonFunctions; each is built after the previous scene's
        // objects are destroyed.
        ButtonFunctions buttons = canvas.gameObject.AddComponent<ButtonFunctions>();
        canvas.gameObject.AddComponent<IAPHandler>();
        buttons.cashText = Text("CashText", canvas, "");
        buttons.starsText = Text("StarsText", canvas, "");
        buttons.buyCarMenu = Ui("BuyCarMenu", canvas);
        buttons.unlockCostText = Text("UnlockCostText", buttons.buyCarMenu.transform, "");
        buttons.buyCashMenu = Text("BuyCashMenu", canvas, "Cash store: 10,000 | 22,000 | 57,500 | 125,000 | 300,000", false).gameObject;
        buttons.starsMenu = Text("StarsMenu", canvas, "Win, beat the time and race without resets for stars", false).gameObject;
        buttons.reminderObj = Text("CashReminder", canvas, "Spend your cash on upgrades in the garage", false).gameObject;
        buttons.rateUsObj = Text("RateUsMenu", canvas, "Enjoying the races? Rate us!", false).gameObject;

        buttons.upgradeMenu = Ui("UpgradeMenu", canvas, false);
        UpgradeMenu upgradeMenu = buttons.upgradeMenu.AddComponent<UpgradeMenu>();
        upgradeMenu.engineText = Text("EngineText", upgradeMenu.transform, "");
        upgradeMenu.handlingText = Text("HandlingText", upgradeMenu.transform, "");
        upgradeMenu.healthText = Text("HealthText", upgradeMenu.transform, "");
        Ui("EngineButton", upgradeMenu.transform);
        Ui("HandlingButton", upgradeMenu.transform);
        Ui("HealthButton", upgradeMenu.transform);

        // UpgradeMenu finds the CarManager by this tag, and CarManager.Start calls buttonFunctions
        // at once, so both must be set here.
        new GameObject("CarManager") { tag = "CarManager" }.AddComponent<CarManager>().buttonFunctions = buttons;
    }

    static void BuildLevel1()
    {
        // The ground box is 1 high, centred at -0.5, so its top is at y 0.
        Box(Make("Ground", new Vector3(0, -0.5f, 0)), new Vector3(400, 1, 400)).gameObject.layer = LayerMask.NameToLayer("Ground");

        // A round track, driven clockwise from its west side, with four checkpoints across it.
        WaypointSpeeds waypointSpeeds = Make("Waypoints", Vector3.zero, "WaypointParent").AddComponent<WaypointSpeeds>();
        waypointSpeeds.wayPointObjects = new GameObject[NumberOfWaypoints];
        waypointSpeeds.speeds = new float[NumberOfWaypoints];
        for (int i = 0; i < NumberOfWaypoints; ++i)
        {
            // Waypoint i sits at i × 30°: waypoint 0 at (-40, 0.6, 0) on the west, waypoint 3 at
            // (0, 0.6, 40) on the north, so the order runs west, north, east, south.
            float angle = i * 2 * Mathf.PI / NumberOfWaypoints;
            Vector3 position = new Vector3(-TrackRadius * System.MathF.Cos(angle), 0.6f, TrackRadius * Mathf.Sin(angle));
            waypointSpeeds.wayPointObjects[i] = Make("Waypoint" + i, position);
            waypointSpeeds.wayPointObjects[i].transform.SetParent(waypointSpeeds.transform);
            // Speeds repeat 18, 19, 20 round the lap.
            waypointSpeeds.speeds[i] = 18 + i % 3;
            // Checkpoints at waypoints 0, 3, 6 and 9, named "0" to "3" in driving order.
            if (i % 3 == 0)
            {
                // At 0 and 6 (west and east) the track runs north–south, so the box is 30 wide in
                // x; at 3 and 9 it runs east–west, so it is 30 deep in z.
                Vector3 across = i % 6 == 0 ? new Vector3(30, 10, 1) : new Vector3(1, 10, 30);
                Box(Make((i / 3).ToString(), position, "Checkpoint"), across).isTrigger = true;
            }
        }

        GameObject sparksParent = Make("SparksParent", Vector3.zero, "SparksParent");
        // Sparks must exist before any Car is made, since Car finds it by name.
        Make("Sparks", Vector3.zero).transform.SetParent(sparksParent.transform);
        // The grid sits south of waypoint 0 (z -6 and -14), 3 either side of the track line,
        // facing north, the way to waypoint 1 at about (-34.6, 0.6, 20).
        GameObject player = Car("PlayerCar", "Player", new Vector3(-TrackRadius - 3, 0.6f, -6));
        player.AddComponent<CarPlayerInput>();
        // The player's car keeps its CarAiInput component but disabled, so it does not steer the
        // car.
        player.GetComponent<CarAiInput>().enabled = false;
        Car("Rival1", "Car", new Vector3(-TrackRadius + 3, 0.6f, -6));
        Car("Rival2", "Car", new Vector3(-TrackRadius - 3, 0.6f, -14));
        Car("Rival3", "Car", new Vector3(-TrackRadius + 3, 0.6f, -14));
        for (int i = 0; i < 3; ++i) { Make("Tree" + i, new Vector3(60 + 10 * i, 20, 10 * i)).AddComponent<TreePositioning>(); }

        Transform canvas = Ui("Canvas", null).transform;
        ButtonFunctions buttons = canvas.gameObject.AddComponent<ButtonFunctions>();
        buttons.pauseMenu = Text("PauseMenu", canvas, "Paused", false).gameObject;

        OnScreenUI onScreenUI = Ui("OnScreenUI", canvas, false, "OnScreenUI").AddComponent<OnScreenUI>();
        // Two laps, matching the two lap banners below.
        onScreenUI.numberOfLaps = 2;
        onScreenUI.positionText = Text("PositionText", onScreenUI.transform, "");
        onScreenUI.lapText = Text("LapText", onScreenUI.transform, "");
        onScreenUI.timeText = Text("TimeText", onScreenUI.transform, "");
        onScreenUI.leadOverPlayerText = Text("LeadText", onScreenUI.transform, "");
        onScreenUI.redHealthBar = Ui("RedHealthBar", onScreenUI.transform).GetComponent<RectTransform>();
        onScreenUI.yellowHealthBar = Ui("YellowHealthBar", onScreenUI.transform).GetComponent<RectTransform>();
        // The yellow bar follows health faster than the red one.
        onScreenUI.yellowLerpFactor = 0.2f;
        onScreenUI.redLerpFactor = 0.05f;

        NewLapText newLapText = Ui("LapBanners", canvas).AddComponent<NewLapText>();
        // Entry 0 is an empty object, so the "Lap 1" and "Final lap" banners sit at entries 1 and
        // 2.
        newLapText.lapObjects = new[] { Ui("Lap0", newLapText.transform), Text("Lap1Banner", newLapText.transform, "Lap 1", false).gameObject, Text("Lap2Banner", newLapText.transform, "Final lap", false).gameObject };

        ResultPage resultPage = Ui("ResultPage", canvas).AddComponent<ResultPage>();
        resultPage.playerPositionText = Text("PlayerPositionText", canvas, "");
        resultPage.raceStatsMenu = Ui("RaceStatsMenu", canvas, false);
        resultPage.leftText = Text("LeftText", resultPage.raceStatsMenu.transform, "");
        resultPage.rightText = Text("RightText", resultPage.raceStatsMenu.transform, "");
        resultPage.behindPlayerTime = Ui("BehindPlayerTime", resultPage.raceStatsMenu.transform).AddComponent<Image>();
        resultPage.starImages = new Image[3];
        for (int i = 0; i < 3; ++i) { resultPage.starImages[i] = Ui("Star" + i, resultPage.raceStatsMenu.transform).AddComponent<Image>(); }
        // These sprites carry only a name, enough to tell which star is shown.
        resultPage.grayStar = new Sprite { name = "GrayStar" };
        resultPage.yellowStar = new Sprite { name = "YellowStar" };
        resultPage.levelNumber = 1;

        // The camera starts where the pan starts, at PanStart.
        GameObject cameraObject = Make("MainCamera", new Vector3(20, 5, -50), "MainCamera");
        cameraObject.AddComponent<Camera>();
        CameraFollow cameraFollow = cameraObject.AddComponent<CameraFollow>();
        cameraFollow.carRb = player.GetComponent<Rigidbody>();
        cameraFollow.lookAtTarget = player.transform;
        cameraFollow.distanceBehindCar = 8;
        cameraFollow.distanceAboveCar = 3;
        cameraFollow.positionLerpFactor = 0.2f;
        cameraFollow.panSpeed = 30;
        // The pan ends south of the grid at x -40, the track's west side.
        cameraFollow.beforeGamePositions = new[] { Make("PanStart", new Vector3(20, 5, -50)).transform, Make("PanMiddle", new Vector3(-20, 5, -50)).transform, Make("PanEnd", new Vector3(-TrackRadius, 5, -30)).transform };
        cameraFollow.blackScreen = Ui("BlackScreen", canvas, true, "BlackScreen").AddComponent<Image>();
        // Fully transparent, so the black screen hides nothing at the start.
        cameraFollow.blackScreen.color = new Color(0, 0, 0, 0);
        cameraFollow.countdownText = Text("CountdownText", canvas, "");
        cameraFollow.onScreenUI = onScreenUI;
        cameraFollow.havingTroubleMenu = Text("HavingTroubleMenu", canvas, "Having trouble? Take 15% more power for this race?", false).gameObject;
        cameraFollow.tutorialMenu = Ui("TutorialMenu", canvas, false);
        cameraFollow.instructionsText = Text("InstructionsText", cameraFollow.tutorialMenu.transform, "");
        cameraFollow.tapAnywhereText = Text("TapAnywhereText", cameraFollow.tutorialMenu.transform, "");
    }

    // Every car is held by its constraints until GO; only rivals' AI input is enabled.
    static GameObject Car(string name, string tag, Vector3 position)
    {
        GameObject car = Make(name, position, tag);
        Rigidbody rb = car.AddComponent<Rigidbody>();
        rb.drag = 1;
        rb.constraints = RigidbodyConstraints.FreezeAll;
        // The box is 4 long in z, the car's forward axis, and 1 high, so a car at y 0.6 clears the
        // ground by 0.1.
        Box(car, new Vector3(2, 1, 4));
        car.AddComponent<CarController>();
        car.AddComponent<CarAiInput>();
        car.AddComponent<PositionTracker>();
        SparksOnCollissions sparks = car.AddComponent<SparksOnCollissions>();
        sparks.sparksEffectObj = GameObject.Find("Sparks");
        sparks.rb = rb;
        // Collisions slower than this threshold are meant to make no sparks.
        sparks.threshholdVelocity = 1;
        sparks.maxNumberOfSparksObjects = 5;
        return car;
    }

    static GameObject Make(string name, Vector3 position, string tag = "Untagged")
    {
        // "Untagged" is also a new GameObject's own tag, so untagged calls change nothing.
        GameObject g = new GameObject(name) { tag = tag };
        g.transform.position = position;
        return g;
    }

    static BoxCollider Box(GameObject g, Vector3 size)
    {
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    static GameObject Ui(string name, Transform parent, bool active = true, string tag = "Untagged")
    {
        GameObject g = Make(name, Vector3.zero, tag);
        // Added before parenting, so the RectTransform is the transform that is moved under the
        // parent.
        g.AddComponent<RectTransform>();
        g.transform.SetParent(parent);
        // Activated last; an inactive parent still hides an active child.
        g.SetActive(active);
        return g;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text, bool active = true)
    {
        TextMeshProUGUI textMesh = Ui(name, parent, active).AddComponent<TextMeshProUGUI>();
        textMesh.text = text;
        return textMesh;
    }
}
