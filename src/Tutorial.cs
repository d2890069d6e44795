using UnityEngine;
using TMPro;

/// <summary>
/// Shows the first race's driving instructions one at a time; a tap goes on, and after the last one it
/// clears its texts and removes itself, which lets the camera pan go on.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public TextMeshProUGUI instructionText;
    public TextMeshProUGUI tapAnywhereText;
    string[] instructions = { "Hold the gas to drive, and the brake to slow down and reverse.", "Steer left and right to follow the track.", "Hits cost health: with none left your car is put back on the track.", "Cross every checkpoint in order to complete a lap." };
    int currentInstruction;

    void Start()
    {
        ShowInstruction();
    }

    void Update()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }
        ++currentInstruction;
        if (currentInstruction < instructions.Length)
        {
            ShowInstruction();
            return;
        }
        instructionText.text = string.Empty;
        tapAnywhereText.text = string.Empty;
        Destroy(this);
    }

    void ShowInstruction()
    {
        instructionText.text = instructions[currentInstruction];
        tapAnywhereText.text = "Tap anywhere to continue";
    }
}
