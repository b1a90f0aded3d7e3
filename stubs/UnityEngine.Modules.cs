// Part of the plain Unity stand-in (not Unity's code): the UI text, the keyboard and scene loading.
using System;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        public bool wasPressedThisFrame;
    }

    public class Keyboard
    {
        public static Keyboard current = new();
        public KeyControl aKey = new(), dKey = new(), escapeKey = new();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host, which builds a scene by its name.
        public static Action<string> sceneBuilder;

        public static void LoadScene(string sceneName)
        {
            Engine.objects.Clear();
            sceneBuilder(sceneName);
        }
    }
}
