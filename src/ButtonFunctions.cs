/*
 * Drives the menu and in-game buttons: it shows and hides menu panels, keeps the cash and star
 * counters in step with PlayerPrefs, and handles buying cars, upgrades, pausing and scene loads.
 * Persistent state lives in PlayerPrefs keys such as amountOfCash, numberOfStars,
 * currentlySelectedCar and boughtCar plus a car index, and this class reads and writes them
 * directly instead of caching them. Car prices and upgrades come from the CarManager found by tag
 * on each call. The pause menu's Time.timeScale of 0 is undone by ResumeGame, LoadScene and
 * ReloadScene. Start runs the buy-button check and the one-time cash and rate-us prompts, and
 * Update redraws the counters every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Advertisements;

public class ButtonFunctions : MonoBehaviour
{
    [Tooltip("The object that is parent to all the objects in the upgrade menu.")]
    public GameObject upgradeMenu;
    [Tooltip("The object that is parent to all the objects in the buy cash menu.")]
    public GameObject buyCashMenu;
    [Tooltip("The object that is parent to all the objects in the stars menu.")]
    public GameObject starsMenu;
    [Tooltip("The object that is parent to all the pause objects.")]
    public GameObject pauseMenu;
    [Tooltip("The text that displays how much cash you have in total.")]
    public TextMeshProUGUI cashText;
    [Tooltip("The text that displays how many stars you have in total.")]
    public TextMeshProUGUI starsText;
    [Tooltip("The object that is parent to the buy car menu.")]
    public GameObject buyCarMenu;
    [Tooltip("The text that shows how much the car costs to unlock.")]
    public TextMeshProUGUI unlockCostText;
    [Tooltip("The object that is parent to all the objects in the menu for the cash reminder.")]
    public GameObject reminderObj;
    [Tooltip("The object that is parent to all the objects in the rate us menu.")]
    public GameObject rateUsObj;
    /// <summary>
    /// Found by the Player tag on the first PauseGame call and reused after that.
    /// </summary>
    CarController playerCarController;

    void Start()
    {
        ToggleBuyButtonIfNecessary();
        ShowCashReminder();
        ShowRateUsMenu();
    }

    void Update()
    {
        // Runs every frame, so PlayerPrefs changes made anywhere, such as purchases, appear
        // without an explicit refresh.
        UpdateCashAndStarsTexts();      
    }

    void ShowCashReminder()
    {
        // Scenes without the reminder panel leave this field unset and skip the check.
        if(reminderObj == null)
        {
            return;
        }
        // Shown once: after at least one recorded game the flag is saved as 1, so later calls
        // never show it again.
        if(PlayerPrefs.GetInt("shouldRemindPlayerAboutCash", 0) == 0 && PlayerPrefs.GetInt("gamesPlayed", 0) >= 1)
        {
            PlayerPrefs.SetInt("shouldRemindPlayerAboutCash", 1);
            reminderObj.SetActive(true);
        }
    }

    void ShowRateUsMenu()
    {
        if (rateUsObj == null)
        {
            return;
        }
        // Same one-time pattern as the cash reminder, triggered once the player has 15 or more
        // stars.
        if (PlayerPrefs.GetInt("shouldAskPlayerToRateUs", 0) == 0 && PlayerPrefs.GetInt("numberOfStars", 0) >= 15)
        {
            PlayerPrefs.SetInt("shouldAskPlayerToRateUs", 1);
            rateUsObj.SetActive(true);
        }
    }

    public void UpdateCashAndStarsTexts()
    {
        if (cashText != null)
        {
            // -1 marks a missing key, so the first read seeds a starting balance of 5000 and
            // stores it.
            int cash = PlayerPrefs.GetInt("amountOfCash", -1);
            if (cash == -1)
            {
                cash = 5000;
                PlayerPrefs.SetInt("amountOfCash", cash);
            }
            string cashString = string.Empty;
            // Builds comma groups by appending each digit separately, which keeps zeros inside a
            // group: 1234567 gives 1,234,567 and 1005 gives 1,005.
            if (cash >= 1000000)
            {
                cashString = cashString + cash / 1000000 + ",";
                cashString += (cash % 1000000 / 100000);
                cashString += (cash % 100000 / 10000);
                cashString += (cash % 10000 / 1000);
                cashString += ",";
                cashString += (cash % 1000 / 100);
                cashString += (cash % 100 / 10);
                cashString += (cash % 10);
            }
            else if (cash >= 1000)
            {
                cashString += (cash / 1000);
                cashString += ",";
                cashString += (cash % 1000 / 100);
                cashString += (cash % 100 / 10);
                cashString += (cash % 10);
            }
            else
            {
                // Below 1000 no separator is needed.
                cashString = cash.ToString();
            }
            cashText.text = cashString;
        }
        if (starsText != null)
        {
            starsText.text = PlayerPrefs.GetInt("numberOfStars", 0).ToString();
        }
    }

    public void ToggleBuyButtonIfNecessary()
    {
        if(buyCarMenu == null)
        {
            return;
        }
        // A CarManager-tagged object must exist in any scene that has a buy menu, or GetComponent
        // is called on null.
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int cost = carManager.GetCostOfCar();
        // Ownership is stored per car as boughtCar plus the selected index, for example boughtCar2
        // = 1, and a missing key counts as not owned.
        if (PlayerPrefs.GetInt("boughtCar" + PlayerPrefs.GetInt("currentlySelectedCar"), 0) == 1)
        {
            buyCarMenu.SetActive(false);
        }
        else
        {
            buyCarMenu.SetActive(true);
            // Costs under 10000 get a space after the colon, and larger costs are written without
            // it.
            if (cost < 10000)
            {
                unlockCostText.text = "Unlock: " + cost;
            }
            else
            {
                unlockCostText.text = "Unlock:" + cost;
            }
        }
    }

    public void BuyCar()
    {
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int cost = carManager.GetCostOfCar();
        // Only an unowned car is bought, and only when stored cash covers the cost; otherwise
        // nothing changes and the panel stays open.
        if (PlayerPrefs.GetInt("boughtCar" + PlayerPrefs.GetInt("currentlySelectedCar"), 0) == 0)
        {
            if (PlayerPrefs.GetInt("amountOfCash") >= cost)
            {
                // Cash is lowered and the car marked owned in the same call, so 12000 cash and a
                // 9000 cost leave 3000.
                PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") - cost);
                PlayerPrefs.SetInt("boughtCar" + PlayerPrefs.GetInt("currentlySelectedCar"), 1);
                buyCarMenu.SetActive(false);
            }
        }
        else
        {
            // Already owned: just hide the panel.
            buyCarMenu.SetActive(false);
        }
    }

    public void ShowBuyCashMenu()
    {
        buyCashMenu.SetActive(true);
    }

    public void ShowStarsMenu()
    {
        starsMenu.SetActive(true);
    }

    public void PauseGame()
    {
        if(playerCarController == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            playerCarController = player.GetComponent<CarController>();
        }
        // Pausing is ignored while the car is being reset.
        if(playerCarController.isResetingCar)
        {
            return;
        }
        // A timeScale of 0 stops physics and scaled time until ResumeGame, LoadScene or
        // ReloadScene sets it back to 1.
        Time.timeScale = 0;
        pauseMenu.SetActive(true);
    }

    public void ResumeGame()
    {
        Time.timeScale = 1;
        pauseMenu.SetActive(false);
    }

    public void BackButton(string levelToLoad)
    {
        // Back first closes an open cash or stars overlay, and only leaves the scene when neither
        // is showing.
        if(buyCashMenu.activeSelf || starsMenu.activeSelf)
        {
            buyCashMenu.SetActive(false);
            starsMenu.SetActive(false);
        }
        else
        {
            LoadScene(levelToLoad);
        }
    }

    public void LoadScene(string levelToLoad)
    {
        // The pause menu stops time; the scene that is loaded runs again.
        Time.timeScale = 1;
        SceneManager.LoadScene(levelToLoad);
    }

    public void SetSelectedDifficulty(string difficulty)
    {
        PlayerPrefs.SetString("difficulty", difficulty);
    }

    public void ReloadScene()
    {
        // Each restart adds one to the persistent count of games without a win.
        PlayerPrefs.SetInt("gamesWithoutWin", PlayerPrefs.GetInt("gamesWithoutWin", 0) + 1);
        Time.timeScale = 1;
        // Reloads the current scene by its build index.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void LoadPrivacyPolicy()
    {
        Application.OpenURL("https://privacy.example/privacy-policy");
    }

    public void RateOnGooglePlay()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
    }

    public void StartAnimationForUpgradeButton(RectTransform rectTransform)
    {
        StartCoroutine(AnimationForUpgradeButtons(rectTransform));
    }

    IEnumerator AnimationForUpgradeButtons(RectTransform rectTransform)
    {
        // Scales the button up and back over 0.2 seconds of scaled time: the sine factor is 0 at t
        // = 0, 1 at t = 0.1 (scale 1.1), and near 0 again at 0.2.
        Vector3 smallScale = new Vector3(1.0f, 1.0f, 1.0f);
        Vector3 bigScale = new Vector3(1.1f, 1.1f, 1.1f);
        float durationOfAnimation = 0.2f;
        for (float t = 0f; t < durationOfAnimation; t += Time.deltaTime)
        {
            float lerpFactor = Mathf.Sin(t / durationOfAnimation * Mathf.PI);
            rectTransform.localScale = Vector3.Lerp(smallScale, bigScale, lerpFactor);
            yield return new WaitForEndOfFrame();
        }
        // The last frame can stop short of t = 0.2, so the scale is set to exactly 1 at the end.
        rectTransform.localScale = smallScale;
    }

    public void EnableUpgradeMenu()
    {
        upgradeMenu.SetActive(true);
    }

    public void UpgradeButton()
    {
        UpgradeMenu upgradeMenuScript = upgradeMenu.GetComponent<UpgradeMenu>();
        // -1 means nothing is selected and returns before any refresh; 0, 1 and 2 map to engine,
        // handling and health, and any other value only refreshes the texts.
        switch(upgradeMenuScript.selectedButton)
        {
            case (-1):
                return;
            case (0):
                UpgradeEngine();
                break;
            case (1):
                UpgradeHandling();
                break;
            case (2):
                UpgradeHealth();
                break;
            default:
                break;
        }
        // Refreshes after the upgrade so the cash counter and the upgrade menu show the new
        // values.
        UpdateCashAndStarsTexts();
        upgradeMenuScript.UpdateUpgradeTexts();
    }

    void UpgradeEngine()
    {
        // Each upgrade helper only checks that stored cash covers the cost and changes no
        // PlayerPrefs itself before calling CarManager.
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int cost = carManager.GetEngineUpgradeCost();
        int currentCash = PlayerPrefs.GetInt("amountOfCash");
        if (currentCash >= cost)
        {
            carManager.UpgradeSelectedCarsEngine();
        }
    }

    void UpgradeHandling()
    {
        // Same check as UpgradeEngine, applied to handling.
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int cost = carManager.GetHandlingUpgradeCost();
        int currentCash = PlayerPrefs.GetInt("amountOfCash");
        if (currentCash >= cost)
        {
            carManager.UpgradeSelectedCarsHandling();
        }
    }

    void UpgradeHealth()
    {
        // Same check as UpgradeEngine, applied to health.
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int cost = carManager.GetHealthUpgradeCost();
        int currentCash = PlayerPrefs.GetInt("amountOfCash");
        if (currentCash >= cost)
        {
            carManager.UpgradeSelectedCarsHealth();
        }
    }
}
