// The start, in the host's place: builds the scenes as the editor's would, feeds keys and buttons, prints the screen.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Holds the name given to the last Build call; Command prints it in brackets at the start of
    /// each status line.
    /// </summary>
    public static string scene;

    public static void Main()
    {
        // LoadScene clears the object list and hands the name to this builder, so the builder must
        // be set before the first load.
        SceneManager.sceneBuilder = Build;
        SceneManager.LoadScene("Level");
        string line;
        // The quit flag is checked before each read, so the loop stops right after a command that
        // requests it, or at end of input.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.Write(Command(line.Trim()));
        }
    }

    // Presses a key for one frame or a button, then runs 2.5 s of frames.
    public static string Command(string command)
    {
        Keyboard keyboard = Keyboard.current;
        // Looked up again for each command, because loading a scene replaces every object; both
        // scenes that Build makes hold a Redirect, so First finds one.
        Redirect redirect = All<Redirect>().First();
        switch (command)
        {
            // Frame clears these flags at the end of its first call, so a press is seen by exactly
            // one frame of Update calls.
            case "a": keyboard.aKey.wasPressedThisFrame = true; break;
            case "d": keyboard.dKey.wasPressedThisFrame = true; break;
            case "esc": keyboard.escapeKey.wasPressedThisFrame = true; break;
            case "resume": redirect.ResumeGame(); break;
            case "level": redirect.GameRediret(); break;
            case "menu": redirect.MenuRedirect(); break;
            // Runs no frames and prints nothing.
            case "exit": redirect.Exit(); return "";
            default: return $"Неизвестная команда: {command}\n";
        }

        // 125 frames of 0.02 s make 2.5 s; frames still run while paused, but then skip
        // FixedUpdate and physics.
        for (int i = 0; i < 125; i++)
        {
            Engine.Frame();
        }

        // A timeScale of 0 reads as "пауза"; one "игрок (x; y; z)" part follows for each
        // Rigidbody, so none appears in the menu.
        string status = $"[{scene}] {(Time.timeScale > 0f ? "игра" : "пауза")}";
        foreach (Vector3 at in All<Rigidbody>().Select(p => p.position))
        {
            status += $", игрок ({at.x:0.00}; {at.y:0.00}; {at.z:0.00})";
        }
        // Texts are joined with " | " in object order, including inactive ones, because All does
        // not filter by activity.
        return $"{status}, экран: {string.Join(" | ", All<Text>().Select(t => t.text))}\n";
    }

    /// <summary>
    /// Checks every object in the list, active or not, and keeps the first T on each.
    /// </summary>
    public static T[] All<T>() => Engine.objects.Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();

    public static void Build(string name)
    {
        scene = name;
        // Any other name builds the level.
        if (name == "MainMenu")
        {
            new GameObject("Menu").AddComponent<Redirect>();
            return;
        }

        // A centre at −0.25 and a height of 0.5 put the platform's top at y 0, where the 1-high
        // player box, centred at 0.5, rests.
        Box("Platform", new Vector3(0f, -0.25f, -3f), new Vector3(3f, 0.5f, 3f));
        BridgeGenerator bridge = new GameObject("Bridge").AddComponent<BridgeGenerator>();
        GameObject player = Box("Player", new Vector3(0f, 0.5f, -2f), new Vector3(0.5f, 1f, 0.5f));
        player.AddComponent<Rigidbody>();
        Child("Character", player).AddComponent<Animator>();
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        // Field names must match the private fields exactly, or GetField returns null and SetValue
        // throws.
        Set(movement, "bridgeGenerator", bridge);
        Set(movement, "leftControlText", Child("LeftControl", canvas).AddComponent<Text>());
        Set(movement, "rightControlText", Child("RightControl", canvas).AddComponent<Text>());
        GameObject panel = Child("PausePanel", canvas);
        // Stays hidden until PauseMenu shows it.
        panel.SetActive(false);
        PauseMenu pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        Set(pause, "pausePanel", panel);
        // The level's Redirect is wired to this PauseMenu; the menu's Redirect gets none.
        Set(pause.gameObject.AddComponent<Redirect>(), "pauseMenu", pause);
    }

    private static GameObject Box(string name, Vector3 position, Vector3 scale)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.transform.localScale = scale;
        box.AddComponent<BoxCollider>();
        return box;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    // Sets a [SerializeField] private field, as scene loading does.
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
