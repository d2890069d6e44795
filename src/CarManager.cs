using UnityEngine;

/// <summary>
/// Knows which car is chosen, what each car and upgrade costs, and buys upgrades for the chosen car. The
/// levels are saved per car as "engineLevel", "handlingLevel" and "healthLevel" followed by its number.
/// </summary>
public class CarManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by the selected car number, which must be below the length of this array.
    /// </summary>
    [Tooltip("What each car costs to unlock, by car number; the first car is owned from the start.")] public int[] carCosts = { 0, 8000, 15000, 30000 };
    [Tooltip("What the engine upgrade costs at level 0; each level adds as much again.")] public int engineUpgradeCost = 1000;
    [Tooltip("What the handling upgrade costs at level 0; each level adds as much again.")] public int handlingUpgradeCost = 800;
    [Tooltip("What the health upgrade costs at level 0; each level adds as much again.")] public int healthUpgradeCost = 600;
    [Tooltip("The menu's buttons, told when another car is chosen.")] public ButtonFunctions buttonFunctions;

    void Start()
    {
        // Car 0 is marked as bought on every start.
        PlayerPrefs.SetInt("boughtCar0", 1);
        // With nothing saved the selected car is 0.
        SelectCar(PlayerPrefs.GetInt("currentlySelectedCar"));
    }

    public void SelectCar(int car)
    {
        PlayerPrefs.SetInt("currentlySelectedCar", car);
        // buttonFunctions must be set before Start, as this is first called from there.
        buttonFunctions.ToggleBuyButtonIfNecessary();
    }

    public int GetCostOfCar()
    {
        return (carCosts[PlayerPrefs.GetInt("currentlySelectedCar")]);
    }

    public int GetUpgradeLevel(string levelKey)
    {
        return (PlayerPrefs.GetInt(levelKey + PlayerPrefs.GetInt("currentlySelectedCar")));
    }

    public int GetEngineUpgradeCost()
    {
        // Cost grows with level: engine at level 2 costs 1000 × 3 = 3000.
        return (engineUpgradeCost * (GetUpgradeLevel("engineLevel") + 1));
    }

    public int GetHandlingUpgradeCost()
    {
        return (handlingUpgradeCost * (GetUpgradeLevel("handlingLevel") + 1));
    }

    public int GetHealthUpgradeCost()
    {
        return (healthUpgradeCost * (GetUpgradeLevel("healthLevel") + 1));
    }

    public void UpgradeSelectedCarsEngine()
    {
        Upgrade("engineLevel", GetEngineUpgradeCost());
    }

    public void UpgradeSelectedCarsHandling()
    {
        Upgrade("handlingLevel", GetHandlingUpgradeCost());
    }

    public void UpgradeSelectedCarsHealth()
    {
        Upgrade("healthLevel", GetHealthUpgradeCost());
    }

    void Upgrade(string levelKey, int cost)
    {
        // cost was worked out at the current level, before this raises it by one.
        PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") - cost);
        PlayerPrefs.SetInt(levelKey + PlayerPrefs.GetInt("currentlySelectedCar"), GetUpgradeLevel(levelKey) + 1);
    }
}
