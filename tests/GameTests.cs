using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scenes through the host's commands, one short test a job,
/// then the rules the jobs rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Runs once, before the first test and so before any Load.
    /// </summary>
    static GameTests() { Scenes.Register(); }

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one. A test that ends
    /// paused, holding an axis or with paid purchases on would otherwise leak that state into the
    /// next.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Horizontal", 0);
        UnityPurchasing.paysForPurchases = false;
    }

    static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // One frame runs after loading, so the new scene's first frame has run before a test reads
        // Screen or finds objects.
        Engine.Frame();
    }

    static void Do(params string[] commands) { foreach (string command in commands) { Host.Do(command); } }
    static string Screen => Host.Screen();
    static int Cash => PlayerPrefs.GetInt("amountOfCash");
    static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    // A race after the tutorial, run until the cars are freed at GO.
    static CarController RaceFromGo()
    {
        PlayerPrefs.SetInt("isFirstGame", 1);
        Load("Level1");
        // No timeout: if the scene never clears the constraints, the test hangs here. The pan test
        // shows they clear when the countdown reaches GO.
        while (Find<Rigidbody>("PlayerCar").constraints != RigidbodyConstraints.None) { Engine.Frame(); }
        return Find<CarController>("PlayerCar");
    }

    static void CrossCheckpoints(string car, params int[] checkpoints)
    {
        foreach (int checkpoint in checkpoints)
        {
            // Checkpoints are objects named by their number. One frame runs after each move, so
            // each one is met on its own frame and in the order given.
            Find<Transform>(car).position = GameObject.Find(checkpoint.ToString()).transform.position;
            Engine.Frame();
        }
    }

    // The player runs into Rival1 from behind at speed.
    static void Ram()
    {
        Transform player = Find<Transform>("PlayerCar");
        // The rival is set still 5 units ahead on z. The player faces +z at 25 units a second, so
        // the 0.4 s run covers 10 units, enough to close the gap.
        Find<Transform>("Rival1").position = player.position + new Vector3(0, 0, 5);
        Find<Rigidbody>("Rival1").velocity = Vector3.zero;
        player.rotation = Quaternion.identity;
        Find<Rigidbody>("PlayerCar").velocity = new Vector3(0, 0, 25);
        Engine.Run(0.4f);
    }

    [Fact]
    public void FirstStartGrantsCashAndTheMenuShowsCashAndStars()
    {
        Load("MainMenu");
        // Prefs were cleared, so the 5,000 shown is the first-start grant. No cash reminder shows
        // on that first start.
        Assert.Contains("CashText: 5,000", Screen);
        Assert.Contains("StarsText: 0", Screen);
        Assert.DoesNotContain("CashReminder", Screen);
        PlayerPrefs.SetInt("amountOfCash", 1234567);
        PlayerPrefs.SetInt("numberOfStars", 7);
        // One frame is enough for the menu to show prefs changed behind its back.
        Engine.Frame();
        Assert.Contains("CashText: 1,234,567", Screen);
        Assert.Contains("StarsText: 7", Screen);
    }

    [Theory]
    [InlineData(999, "999")]
    [InlineData(1005, "1,005")]
    [InlineData(20000005, "20,000,005")]
    public void CashTextPadsEachGroupOfThousands(int cash, string shown)
    {
        PlayerPrefs.SetInt("amountOfCash", cash);
        Load("MainMenu");
        // The trailing newline makes the whole figure match. For example, 1005 must read "1,005",
        // with its last group padded to three digits, and nothing may follow it.
        Assert.Contains("CashText: " + shown + "\n", Screen);
    }

    [Fact]
    public void ChoosingAndBuyingACar()
    {
        Load("MainMenu");
        Assert.DoesNotContain("UnlockCostText", Screen);
        Do("SelectCar 1");
        Assert.Equal(1, PlayerPrefs.GetInt("currentlySelectedCar"));
        Assert.Contains("UnlockCostText: Unlock: 8000", Screen);
        // Car 1 costs 8000. With 5000 the purchase changes nothing. With 9000 it leaves 1000 and
        // the unlock text goes.
        Do("BuyCar");
        Assert.Equal(5000, Cash);
        Assert.Contains("UnlockCostText: Unlock: 8000", Screen);
        PlayerPrefs.SetInt("amountOfCash", 9000);
        Do("BuyCar");
        Assert.Equal(1000, Cash);
        Assert.DoesNotContain("UnlockCostText", Screen);
    }

    [Fact]
    public void UpgradesCostCashRaiseTheLevelAndStrengthenThePlayersCar()
    {
        Load("MainMenu");
        Do("EnableUpgradeMenu", "SelectUpgradeButton 0", "UpgradeButton", "SelectUpgradeButton 1", "UpgradeButton", "SelectUpgradeButton 2", "UpgradeButton");
        Assert.Contains("EngineText: Level 1 | Cost: 2000", Screen);
        Assert.Contains("HandlingText: Level 1 | Cost: 1600", Screen);
        Assert.Contains("HealthText: Level 1 | Cost: 1200", Screen);
        // The 2,400 spent fits level-0 costs of 1000, 800 and 600, if each cost doubles at level 1
        // as the engine's does (1000 to 2000).
        Assert.Contains("CashText: 2,600", Screen);

        Do("StartAnimationForUpgradeButton EngineButton", "wait 0.1");
        // The button grows past 1.05 within 0.1 s and is back to exactly 1 by 0.3 s.
        Assert.True(Find<RectTransform>("EngineButton").localScale.x > 1.05f);
        Do("wait 0.2");
        Assert.Equal(1, Find<RectTransform>("EngineButton").localScale.x);

        CarController player = RaceFromGo(), rival = Find<CarController>("Rival1");
        // One level of each upgrade makes the player's car 10% stronger than the rival's base
        // values, checked to three decimals.
        Assert.Equal(rival.driveForce * 1.1f, player.driveForce, 3);
        Assert.Equal(rival.turnRate * 1.1f, player.turnRate, 3);
        Assert.Equal(rival.maxHealth * 1.1f, player.health, 3);
    }

    [Fact]
    public void UpgradeWithTooLittleCashChangesNothing()
    {
        PlayerPrefs.SetInt("amountOfCash", 900);
        Load("MainMenu");
        // The first UpgradeButton comes before any upgrade is chosen. Neither press may change
        // cash or level, because 900 is below the 1000 engine cost.
        Do("EnableUpgradeMenu", "UpgradeButton", "SelectUpgradeButton 0", "UpgradeButton");
        Assert.Equal(900, Cash);
        Assert.Contains("EngineText: Level 0 | Cost: 1000", Screen);
    }

    [Theory]
    [InlineData("PurchaseCASH_10_000", 10000)]
    [InlineData("PurchaseCASH_22_000", 22000)]
    [InlineData("PurchaseCASH_57_500", 57500)]
    [InlineData("PurchaseCASH_125_000", 125000)]
    [InlineData("PurchaseCASH_300_000", 300000)]
    public void StoreAddsCashOnlyForAPaidPurchase(string product, int cash)
    {
        Load("MainMenu");
        // The first attempt goes through the stub's unpaid path, so cash stays at 5000. The same
        // command after the switch adds the pack's amount.
        Do("ShowBuyCashMenu", product);
        Assert.Equal(5000, Cash);
        UnityPurchasing.paysForPurchases = true;
        Do(product);
        Assert.Equal(5000 + cash, Cash);
    }

    [Fact]
    public void MenusBackButtonDifficultyAndLinks()
    {
        Load("MainMenu");
        Do("ShowStarsMenu");
        Assert.Contains("StarsMenu:", Screen);
        // From a submenu, BackButton only closes that menu and the scene stays MainMenu. At 552,
        // with no menu open, the same command loads Level1.
        Do("BackButton Level1", "ShowBuyCashMenu");
        Assert.DoesNotContain("StarsMenu:", Screen);
        Assert.Contains("BuyCashMenu:", Screen);
        Do("BackButton Level1");
        Assert.DoesNotContain("BuyCashMenu:", Screen);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Do("SetSelectedDifficulty hard");
        Assert.Equal("hard", PlayerPrefs.GetString("difficulty"));
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Links are read from console output, which is swapped in around the two commands and then
        // restored.
        Console.SetOut(output);
        Do("LoadPrivacyPolicy", "RateOnGooglePlay");
        Console.SetOut(console);
        Assert.Contains("privacy-policy", output.ToString());
        Assert.Contains("store/apps", output.ToString());

        Do("BackButton Level1");
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CashReminderAndRateUsShowOnce()
    {
        PlayerPrefs.SetInt("gamesPlayed", 1);
        PlayerPrefs.SetInt("numberOfStars", 15);
        Load("MainMenu");
        Assert.Contains("CashReminder:", Screen);
        Assert.Contains("RateUsMenu:", Screen);
        // Prefs are not cleared between the two loads, so the second load shows that each popup is
        // remembered after it has been shown once.
        Load("MainMenu");
        Assert.DoesNotContain("CashReminder:", Screen);
        Assert.DoesNotContain("RateUsMenu:", Screen);
    }

    [Fact]
    public void PanReachesEachPositionTutorialHoldsItThenCountdownFreesTheCars()
    {
        Load("Level1");
        Transform camera = Find<Transform>("MainCamera");
        Do("wait 2");
        Assert.Contains("InstructionsText:", Screen);
        Vector3 held = camera.position;
        Do("tap", "tap", "tap");
        // Three taps leave the camera where it was. The fourth tap closes the instructions.
        Assert.Equal(held, camera.position);
        Do("tap");
        Assert.DoesNotContain("InstructionsText:", Screen);

        Vector3[] pans = { Find<Transform>("PanMiddle").position, Find<Transform>("PanEnd").position };
        float[] nearest = { float.MaxValue, float.MaxValue };
        string countdown = "";
        while (Find<Rigidbody>("PlayerCar").constraints != RigidbodyConstraints.None)
        {
            Engine.Frame();
            for (int i = 0; i < 2; ++i) { nearest[i] = Math.Min(nearest[i], Vector3.Distance(new Vector3(camera.position.x, pans[i].y, camera.position.z), pans[i])); }
            string text = Find<TMPro.TextMeshProUGUI>("CountdownText").text;
            // Text is added only when it differs from the end of what was collected, and empty
            // text is skipped. So frames showing "3", "3", "2" add "32".
            if (text.Length > 0 && !countdown.EndsWith(text)) { countdown += text; }
        }
        Assert.All(nearest, distance => Assert.True(distance <= 1));
        Assert.Equal("321GO", countdown);
        Assert.All(GameObject.FindGameObjectsWithTag("Car"), car => Assert.IsType<CarAiInput>(car.GetComponent<CarController>().carInput));
        // Together with the line above, this only passes if PlayerCar does not carry the Car tag.
        Assert.IsType<CarPlayerInput>(Find<CarController>("PlayerCar").carInput);
        Assert.Equal(1, PlayerPrefs.GetInt("isFirstGame"));
        Engine.Frame();
        // One frame after release, the race timer has started.
        Assert.True(Find<OnScreenUI>("OnScreenUI").timeUsed > 0);
    }

    [Fact]
    public void BoostOfferAfterFourRacesWithoutAWin()
    {
        PlayerPrefs.SetInt("isFirstGame", 1);
        PlayerPrefs.SetInt("gamesWithoutWin", 4);
        Load("Level1");
        // With four races without a win, the offer shows 8 s in and the player's car stays frozen.
        Do("wait 8");
        Assert.Contains("HavingTroubleMenu:", Screen);
        Assert.Equal(RigidbodyConstraints.FreezeAll, Find<Rigidbody>("PlayerCar").constraints);
        CarController player = Find<CarController>("PlayerCar");
        float drive = player.driveForce, brake = player.brakeForce, reverse = player.reverseForce;
        Do("GainExtraSpeed true", "wait 4");
        Assert.DoesNotContain("HavingTroubleMenu:", Screen);
        Assert.Equal(RigidbodyConstraints.None, Find<Rigidbody>("PlayerCar").constraints);
        // Accepting the boost multiplies all three forces by 1.15, frees the car and resets the
        // count of races without a win to 1.
        Assert.Equal(new[] { drive * 1.15f, brake * 1.15f, reverse * 1.15f }, new[] { player.driveForce, player.brakeForce, player.reverseForce });
        Assert.Equal(1, PlayerPrefs.GetInt("gamesWithoutWin"));
    }

    [Fact]
    public void HeldControlsDriveThePlayerRivalsFollowTheWaypointsCameraFollows()
    {
        CarController player = RaceFromGo();
        Vector3 start = player.transform.position;
        Do("hold Vertical 1", "wait 2");
        // Full throttle for 2 s moves the car more than 15 units along z.
        Assert.True(player.transform.position.z - start.z > 15);
        Do("hold Horizontal 1", "wait 0.5");
        Assert.True(player.transform.forward.x > 0.3f);
        Do("hold Horizontal 0", "hold Vertical -1", "wait 3");
        // Reverse held for 3 s makes the velocity point against the car's facing. The camera still
        // stays within 12 units.
        Assert.True(Vector3.Dot(player.GetComponent<Rigidbody>().velocity, player.transform.forward) < 0);
        Assert.True(Vector3.Distance(Find<Transform>("MainCamera").position, player.transform.position) < 12);

        Do("wait 5");
        foreach (GameObject rival in GameObject.FindGameObjectsWithTag("Car"))
        {
            Vector3 position = rival.transform.position;
            // The Car tag covers the rivals here. After 5 more seconds each must be within 4 units
            // of the track's radius and moving at 16 to 20.5.
            Assert.InRange(new Vector3(position.x, 0, position.z).magnitude, Scenes.TrackRadius - 4, Scenes.TrackRadius + 4);
            Assert.InRange(rival.GetComponent<Rigidbody>().velocity.magnitude, 16, 20.5f);
        }
    }

    [Fact]
    public void HudShowsPositionLapTimeLeadHealthBarsAndLapBanner()
    {
        CarController player = RaceFromGo();
        Do("hold Vertical 1", "wait 2");
        // After the 2 s hold the middle time field must read 1 or 2. The lead is a sign followed
        // by one decimal.
        Assert.Matches(@"PositionText: Pos [1-4]/4\nLapText: Lap 1/2\nTimeText: 00:0[12]:\d\d\nLeadText: [-+] \d+\.\d\n", Screen);
        Assert.Contains("Lap1Banner: Lap 1", Screen);

        player.health = player.maxHealth / 2;
        Do("wait 0.5");
        RectTransform yellow = Find<RectTransform>("YellowHealthBar"), red = Find<RectTransform>("RedHealthBar");
        // At half health the yellow bar is near half width. The red bar still lags more than 0.1
        // above it after 0.5 s.
        Assert.InRange(yellow.anchorMax.x, 0.49f, 0.52f);
        Assert.True(red.anchorMax.x > yellow.anchorMax.x + 0.1f);
    }

    [Fact]
    public void RankingGivesTiesToThePlayerAndTheLeadIsTimedAlongTheWaypoints()
    {
        PlayerPrefs.SetInt("isFirstGame", 1);
        Load("Level1");
        Do("wait 4");
        GameObject[] waypoints = Find<WaypointSpeeds>("Waypoints").wayPointObjects;
        void Place(string car, int waypoint) { Find<Transform>(car).position = waypoints[waypoint].transform.position; }
        Place("PlayerCar", 4);
        Place("Rival1", 4);
        Place("Rival2", 1);
        Place("Rival3", 1);
        Engine.Frame();
        // Player and Rival1 share waypoint 4, and the tie ranks the player first.
        Assert.Contains("PositionText: Pos 1/4", Screen);
        Place("Rival1", 2);
        Engine.Frame();
        // With Rival1 two waypoints back, the lead reads "- 2.2". With it one ahead (673) it reads
        // "+ 1.1", so minus means the player leads.
        Assert.Contains("LeadText: - 2.2", Screen);
        Place("Rival1", 5);
        Engine.Frame();
        Assert.Contains("PositionText: Pos 2/4", Screen);
        Assert.Contains("LeadText: + 1.1", Screen);
    }

    [Fact]
    public void CheckpointsInOrderCountLapsAndThePlayersFinishShowsTheResults()
    {
        PlayerPrefs.SetString("difficulty", "medium");
        RaceFromGo();
        // Rival1 completes both laps before the player, so the player's closing 0 at 687 finishes
        // second.
        CrossCheckpoints("Rival1", 0, 1, 2, 3, 0, 1, 2, 3, 0);
        CrossCheckpoints("PlayerCar", 0, 1, 2, 3, 0, 1, 2, 3);
        Assert.Contains("LapText: Lap 2/2", Screen);
        CrossCheckpoints("PlayerCar", 0);
        Assert.Contains("PlayerPositionText: 2nd", Screen);
        Do("wait 4");
        // On medium, second place pays 1000 and earns 2 stars, shown as one gray star and two
        // yellow.
        Assert.Matches(@"LeftText: Finish: 2nd \| Time: 00:00:\d\d \| Car resets: 0 \| Cash gained: 1000", Screen);
        Assert.Matches(@"RightText: Time \| 00:00:\d\d \| 00:00:\d\d \| --:--:-- \|", Screen);
        Assert.Equal(1000, Cash);
        Assert.Equal(2, PlayerPrefs.GetInt("numberOfStars"));
        Assert.Equal(new[] { "GrayStar", "YellowStar", "YellowStar" }, Find<ResultPage>("ResultPage").starImages.Select(star => star.sprite.name));
        Assert.Equal(new Vector2(2.5f, 325), Find<RectTransform>("BehindPlayerTime").offsetMin);
        float[] opacity = Enumerable.Range(0, 20).Select(_ => { Engine.Frame(); return Find<UnityEngine.UI.Image>("BehindPlayerTime").color.a; }).ToArray();
        // Over 20 frames the row's alpha peaks above 0.9 and drops below 0.1 within the last ten
        // frames.
        Assert.True(opacity.Max() > 0.9f && opacity.Skip(10).Min() < 0.1f);
    }

    [Fact]
    public void CheckpointsOutOfOrderCountNothing()
    {
        RaceFromGo();
        // Skipping checkpoint 1 means the later 2, 3 and 0 count for nothing, so the lap stays 1.
        CrossCheckpoints("PlayerCar", 0, 2, 3, 0);
        Assert.Equal(1, Find<PositionTracker>("PlayerCar").currentLap);
        Assert.Equal(0, Find<PositionTracker>("PlayerCar").lastCrossedCheckpoint);
    }

    static void Finish(int place, float time, int crashes)
    {
        Load("Level1");
        ResultPage page = Find<ResultPage>("ResultPage");
        page.SetPlayerPosition(place);
        page.SetTimeUsed(time);
        page.SetNumberOfCrashes(crashes);
        // Finish skips the race: it sets the results, starts the page's finish coroutine and waits
        // 4 s for it.
        page.StartCoroutine(page.RaceFinished());
        Do("wait 4");
    }

    [Theory]
    [InlineData("easy", 2, 600)]
    [InlineData("medium", 1, 1200)]
    [InlineData("", 4, 1000)]
    public void ResultsPayCashByDifficultyAndPlace(string difficulty, int place, int cash)
    {
        PlayerPrefs.SetInt("amountOfCash", 0);
        PlayerPrefs.SetString("difficulty", difficulty);
        Finish(place, 50, 0);
        // Easy second place pays 600 and medium first place 1200. An empty difficulty in fourth
        // place pays 1000.
        Assert.Equal(cash, Cash);
        Assert.Contains("Cash gained: " + cash, Screen);
    }

    [Fact]
    public void StarsAreSavedOncePerLevelAndDifficulty()
    {
        PlayerPrefs.SetString("difficulty", "hard");
        Finish(2, 81, 1);
        // On hard, second place in 81 s with one crash earns no star, and all three images stay
        // gray.
        Assert.Equal(0, PlayerPrefs.GetInt("numberOfStars"));
        Assert.All(Find<ResultPage>("ResultPage").starImages, star => Assert.Equal("GrayStar", star.sprite.name));
        Finish(1, 80, 0);
        Finish(1, 80, 0);
        // A win in 80 s with no crash earns 3 stars once. Repeating it adds none, while easy
        // counts apart and adds 3 more, giving 6.
        Assert.Equal(3, PlayerPrefs.GetInt("numberOfStars"));
        PlayerPrefs.SetString("difficulty", "easy");
        Finish(1, 80, 0);
        Assert.Equal(6, PlayerPrefs.GetInt("numberOfStars"));
    }

    [Fact]
    public void HitsCostHealthSparkAndAWreckIsResetOntoTheTrack()
    {
        CarController player = RaceFromGo();
        Ram();
        // A first ram costs some health but does not wreck, and it leaves exactly 10 spark clones.
        Assert.InRange(player.health, 1, 99);
        Assert.Equal(10, GameObject.FindGameObjectWithTag("SparksParent").transform.Cast<Transform>().Count(t => t.name == "Sparks(Clone)"));

        player.health = 1;
        Ram();
        Assert.True(player.isResetingCar);
        Assert.Equal(1, player.numberOfCrashes);
        Do("PauseGame");
        // Pausing while the car is being reset leaves time running.
        Assert.Equal(1, Time.timeScale);
        while (player.isResetingCar) { Engine.Frame(); }
        Assert.False(player.isResetingCar);
        Assert.Equal(player.maxHealth, player.health);
        GameObject[] waypoints = Find<WaypointSpeeds>("Waypoints").wayPointObjects;
        int nearest = Array.FindIndex(waypoints, w => Vector3.Distance(w.transform.position, player.transform.position) < 0.01f);
        Vector3 toNext = (waypoints[(nearest + 1) % waypoints.Length].transform.position - player.transform.position).normalized;
        // The wreck returns with full health exactly on a waypoint, facing the next one. The
        // modulo wraps the last waypoint to the first.
        Assert.True(nearest >= 0 && Vector3.Dot(player.transform.forward, toNext) > 0.99f);
    }

    [Fact]
    public void PauseResumeRetryAndBackToTheMenu()
    {
        RaceFromGo();
        Do("PauseGame", "wait 1");
        Assert.Contains("PauseMenu: Paused", Screen);
        // Paused for 1 s, the timer is still under a second. After 1 s resumed it shows 00:01.
        Assert.Matches("TimeText: 00:00:0", Screen);
        Do("ResumeGame", "wait 1");
        Assert.DoesNotContain("PauseMenu", Screen);
        Assert.Matches("TimeText: 00:01:0", Screen);
        Do("PauseGame", "ReloadScene", "wait 0.1");
        // Retrying counts as a race without a win. The HUD is hidden 0.1 s in and back after 4 s.
        Assert.Equal(1, PlayerPrefs.GetInt("gamesWithoutWin"));
        Assert.DoesNotContain("TimeText", Screen);
        Do("wait 4");
        Assert.Contains("TimeText", Screen);
        Do("LoadScene MainMenu");
        Assert.Contains("CashText: 5,000", Screen);
    }

    [Fact]
    public void TreesStandOnTheGroundWithARandomYaw()
    {
        Load("Level1");
        Transform[] trees = Enumerable.Range(0, 3).Select(i => Find<Transform>("Tree" + i)).ToArray();
        Assert.All(trees, tree => Assert.Equal(0, tree.position.y));
        Assert.All(trees, tree => Assert.Equal(0, tree.forward.y, 4));
        // All three trees sit at height 0 with level facing, but not all face the same way.
        Assert.True(trees.Select(tree => tree.forward.x).Distinct().Count() > 1);
    }
}
