using UnityEngine;
using TMPro;

/// <summary>
/// The upgrade menu: which upgrade is picked, and the level and cost of each upgrade of the chosen car.
/// </summary>
public class UpgradeMenu : MonoBehaviour
{
    [Tooltip("The picked upgrade: -1 none, 0 engine, 1 handling, 2 health.")] public int selectedButton = -1;
    [Tooltip("The text that shows the engine's level and upgrade cost.")] public TextMeshProUGUI engineText;
    [Tooltip("The text that shows the handling's level and upgrade cost.")] public TextMeshProUGUI handlingText;
    [Tooltip("The text that shows the health's level and upgrade cost.")] public TextMeshProUGUI healthText;

    void Start()
    {
        UpdateUpgradeTexts();
    }

    /// <summary>
    /// Called by the engine (0), handling (1) and health (2) buttons.
    /// </summary>
    public void SelectUpgradeButton(int button)
    {
        selectedButton = button;
        UpdateUpgradeTexts();
    }

    public void UpdateUpgradeTexts()
    {
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        engineText.text = "Level " + carManager.GetUpgradeLevel("engineLevel") + "\nCost: " + carManager.GetEngineUpgradeCost();
        handlingText.text = "Level " + carManager.GetUpgradeLevel("handlingLevel") + "\nCost: " + carManager.GetHandlingUpgradeCost();
        healthText.text = "Level " + carManager.GetUpgradeLevel("healthLevel") + "\nCost: " + carManager.GetHealthUpgradeCost();
    }
}
