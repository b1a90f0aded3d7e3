/*
 * Button handlers that first resume through the assigned PauseMenu, if any, and then load the
 * Level or MainMenu scene, resume the game only, or quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Redirect : MonoBehaviour
{
    [SerializeField] private PauseMenu pauseMenu;

    public void GameRediret()
    {
        if (pauseMenu != null)
        {
            pauseMenu.ResumeGame();
        }

        SceneManager.LoadScene("Level");
    }

    public void MenuRedirect()
    {
        if (pauseMenu != null)
        {
            pauseMenu.ResumeGame();
        }

        SceneManager.LoadScene("MainMenu");
    }

    public void ResumeGame()
    {
        // Unlike the scene handlers, resuming logs an error here, since without a menu it has
        // nothing to do.
        if (pauseMenu == null)
        {
            Debug.LogError("Redirect: назначьте PauseManager в поле Pause Menu.", this);
            return;
        }

        pauseMenu.ResumeGame();
    }
    public void Exit()
    {
        // In the Editor Application.Quit has no effect, so the log line is the only visible result
        // there.
        Application.Quit();
        Debug.Log("Выход");
    }
}
