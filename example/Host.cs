// The start: loads the main menu and turns typed commands into what a player does, printing the screen
// (every active text, by its object's name) after each.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Engine.Frame();
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) { continue; }
            Console.WriteLine("> " + line.Trim());
            Do(line);
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Carries out one command: "tap", "hold axis value", "wait seconds", or "method [argument]", a click on
    /// a button wired to that public method of a component in the scene.
    /// </summary>
    public static void Do(string command)
    {
        string[] words = command.Trim().Split(' ');
        switch (words[0])
        {
            case "tap":
                Input.Tap();
                Engine.Frame();
                break;
            case "hold":
                Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            default:
                Click(words[0], words.Length > 1 ? words[1] : null);
                Engine.Frame();
                break;
        }
    }

    static void Click(string methodName, string argument)
    {
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName);
            if (method == null) { continue; }
            // A RectTransform argument is given by its object's name.
            Type type = method.GetParameters().FirstOrDefault()?.ParameterType;
            object value = type == null ? null : type == typeof(RectTransform) ? GameObject.Find(argument).GetComponent<RectTransform>() : Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
            method.Invoke(behaviour, type == null ? null : new[] { value });
            return;
        }
        Console.WriteLine("No button calls " + methodName);
    }

    public static string Screen() => string.Join("\n", UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>()
        .Where(t => t.text.Trim().Length > 0).Select(t => t.name + ": " + Regex.Replace(t.text.Trim(), "\n+", " | ")));
}
