/*
 * Pauses by setting Time.timeScale to 0 and showing the pause panel, and resumes by setting it to
 * 1 and hiding the panel. Escape toggles between the two, and ResumeGame only resumes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private GameObject pausePanel;

    // Runs while paused too, so Escape both pauses and resumes.
    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
        {
            SetPaused(Time.timeScale > 0f);
        }
    }

    public void ResumeGame()
    {
        SetPaused(false);
    }

    private void SetPaused(bool paused)
    {
        // Resuming always sets 1, not whatever scale was in use before the pause.
        Time.timeScale = paused ? 0f : 1f;
        if (pausePanel != null)
        {
            pausePanel.SetActive(paused);
        }
    }
}
