/*
 * Collects finish times and the player's results, then runs the end-of-race screen. Each finishing
 * car appends its time, so list order is finishing order; when the player finishes, the count of
 * times so far is the player's place. RaceFinished shows the place, updates the saved counters for
 * games, losses, cash and stars, fills the result texts, and then blinks a red highlight behind
 * the player's row until disabled. Other scripts reach it through the static singleton that Start
 * assigns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ResultPage : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is null until then, and the last instance to start wins.
    /// </summary>
    public static ResultPage singleton; // Can only be one result page, and we need to get it from PositionTracker script
    [Tooltip("The text object that shows the text on the left half of the screen.")] public TextMeshProUGUI leftText;
    [Tooltip("The text object that shows the text on the right half of the screen.")] public TextMeshProUGUI rightText;
    [Tooltip("The gameobject that is parent to all the objects that are shown after a race is completed.")] public GameObject raceStatsMenu;
    [Tooltip("Position of player text.")] public TextMeshProUGUI playerPositionText;
    [Tooltip("The object that shows which time was the player's.")] public Image behindPlayerTime;
    [Tooltip("The images that show if you got a star for the race.")] public Image[] starImages;
    public Sprite grayStar; public Sprite yellowStar;
    [Tooltip("The number of the level.")] public int levelNumber;
    /// <summary>
    /// Indexed by place minus one; six entries cover places 1 to 6.
    /// </summary>
    [Tooltip("How much cash you gain for each position on easy mode.")] public int[] easyPricesPerPosition = {  500, 400, 300, 200, 100, 0 };
    [Tooltip("How much cash you gain for each position on medium mode.")] public int[] mediumPricesPerPosition = {  1000, 800, 600, 400, 200, 0 };
    [Tooltip("How much cash you gain for each position on hard mode.")] public int[] hardPricesPerPosition = { 2000, 1600, 1200, 800, 400, 0 };
    /// <summary>
    /// Seconds, compared against the recorded timeUsed.
    /// </summary>
    [Tooltip("The time you need to clear the level in to get a star on easy mode.")] public float timeNeededForStarEasy = 100; 
    [Tooltip("The time you need to clear the level in to get a star on medium mode.")] public float timeNeededForStarMedium = 90; 
    [Tooltip("The time you need to clear the level in to get a star on hard mode.")] public float timeNeededForStarHard = 80;
    int playerPosition; string timeOfPlayerAsString;
    int numberOfCrashes; float timeUsed;
    List<string> timesOfCars = new List<string>();
    
    void Start()
    {
        singleton = this;
    }

    public void SetPlayerPosition(int place)
    {
        playerPosition = place;
    }

    public void SetPlayerPosition()
    {
        // Counts the player's own time, so it must run after AddCarTime; the third time recorded
        // gives 3.
        playerPosition = timesOfCars.Count;
    }

    public void SetTimeOfPlayer(string time)
    {
        timeOfPlayerAsString = time;
    }

    public void SetNumberOfCrashes(int num)
    {
        numberOfCrashes = num;
    }

    public void SetTimeUsed(float time)
    {
        timeUsed = time;
    }

    public void AddCarTime(string timeToAdd)
    {
        timesOfCars.Add(timeToAdd);
    }

    public IEnumerator RaceFinished()
    {
        RectTransform blackScreen = GameObject.FindGameObjectWithTag("BlackScreen").GetComponent<RectTransform>();
        // Scaling to zero hides the black overlay from the start sequence.
        blackScreen.localScale = Vector3.zero;

        PlayerPrefs.SetInt("gamesPlayed", PlayerPrefs.GetInt("gamesPlayed", 0) + 1);

        string positionText = playerPosition.ToString();
        if (playerPosition == 1) 
        { 
            positionText += "st"; 
            // A win clears the loss streak and a loss adds one; the camera script shows the
            // trouble menu when this reaches 4.
            PlayerPrefs.SetInt("gamesWithoutWin", 0);
        }
        else 
        { 
            PlayerPrefs.SetInt("gamesWithoutWin", PlayerPrefs.GetInt("gamesWithoutWin", 0) + 1);
            if (playerPosition == 2) { positionText += "nd"; }
            else if (playerPosition == 3) { positionText += "rd"; }
            else { positionText += "th"; } 
        }

        playerPositionText.text = positionText;

        yield return new WaitForSeconds(4);
        playerPositionText.text = string.Empty;

        Debug.Log(playerPosition);
        // Any saved difficulty other than "easy" or "medium" uses the hard prices.
        string difficulty = PlayerPrefs.GetString("difficulty");
        int cashGained;
        if (difficulty.Equals("easy"))
        {
            cashGained = easyPricesPerPosition[playerPosition - 1];
        }
        else if (difficulty.Equals("medium"))
        {
            cashGained = mediumPricesPerPosition[playerPosition - 1];
        }
        else
        {
            cashGained = hardPricesPerPosition[playerPosition - 1];
        }

        // Flat 200 bonus on top of the place prize; medium second place gives 800 + 200 = 1000.
        cashGained+= 200;

        // A missing cash key reads as 0, so the first payout starts from zero.
        PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + cashGained);
        SetTexts(cashGained);
        SetStarsGained();
        raceStatsMenu.SetActive(true);

        // Each place lowers the highlight by 80 units; third place gives -160, so the offsets
        // become 245 and -245.
        int changeInY = (playerPosition - 1) * -80;
        RectTransform rectTransform = behindPlayerTime.GetComponent<RectTransform>();
        rectTransform.offsetMin = new Vector2(2.5f, 405 + changeInY);
        rectTransform.offsetMax = new Vector2(0, -85 + changeInY);
        // Fades the highlight in and then out, 0.2 seconds each way, repeating while the component
        // is enabled.
        float transitionTime = 0.2f;
        while (enabled)
        {
            float opacity = 0;
            while (opacity < 1)
            {
                opacity += (1 / transitionTime) * Time.fixedDeltaTime;
                behindPlayerTime.color = new Color(1, 0, 0, opacity);
                yield return new WaitForFixedUpdate();
            }

            opacity = 1;
            while (opacity > 0)
            {
                opacity -= (1 / transitionTime) * Time.fixedDeltaTime;
                behindPlayerTime.color = new Color(1, 0, 0, opacity);
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Awards three stars: a win, a time at or under the difficulty's limit, and zero crashes. Each
    /// star is saved under the level number, difficulty and star slot, such as "2mediumstar1", and
    /// numberOfStars grows only the first time that key is earned.
    /// </summary>
    void SetStarsGained()
    {
        if (playerPosition == 1)
        {
            starImages[0].sprite = yellowStar;
            int won = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star0", 0);
            if (won == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star0", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[0].sprite = grayStar;
        }

        // Any saved difficulty other than "medium" or "hard" uses the easy limit.
        float timeNeeded = timeNeededForStarEasy;
        string difficulty = PlayerPrefs.GetString("difficulty");
        if (difficulty.Equals("medium"))
        {
            timeNeeded = timeNeededForStarMedium;
        }
        else if (difficulty.Equals("hard"))
        {
            timeNeeded = timeNeededForStarHard;
        }

        Debug.Log(timeUsed + "  " + timeNeeded);
        if (timeUsed <= timeNeeded)
        {
            starImages[1].sprite = yellowStar;
            int won = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star1", 0);
            if (won == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star1", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[1].sprite = grayStar;
        }

        if (numberOfCrashes == 0)
        {
            starImages[2].sprite = yellowStar;
            int won = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star2", 0);
            if (won == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star2", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[2].sprite = grayStar;
        }
    }

    public void SetTexts(int cashGained)
    {
        string positionAsText = playerPosition.ToString();
        if (playerPosition == 1) { positionAsText += "st"; } else if (playerPosition == 2) { positionAsText += "nd"; } else if (playerPosition == 3) { positionAsText += "rd"; } else { positionAsText += "th"; }

        leftText.text = "\nFinish: " + positionAsText +
                        "\n\n\n\nTime: " + timeOfPlayerAsString +
                        "\n\n\n\nCar resets: " + numberOfCrashes +
                        "\n\n\nCash gained: " + cashGained;

        // Pads to six rows with placeholders so every index read below exists; times after the
        // sixth are not shown.
        while (timesOfCars.Count < 6)
        {
            timesOfCars.Add("--:--:--");
        }

        rightText.text = "Time\n\n" + timesOfCars[0] + "\n\n" + timesOfCars[1] + "\n\n" + timesOfCars[2] + "\n\n" + timesOfCars[3] + "\n\n" + timesOfCars[4] + "\n\n" + timesOfCars[5];
    }
}
