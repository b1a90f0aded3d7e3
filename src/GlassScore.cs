/*
 * Counts landings on new rows and, when a canvas was given, shows the count as "Счёт: n" in a Text
 * under it. BeginRun resets the run, and RecordLanding scores only a row higher than any scored so
 * far, so landing twice on one row or going back adds nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlassScore : MonoBehaviour
{
    private int score;
    private int lastScoredRow;
    private Text scoreText;

    // Without a canvas the score is still kept, only not shown.
    public void InitializeDisplay(Canvas canvas)
    {
        if (canvas == null)
        {
            return;
        }

        GameObject textObject = new GameObject("ScoreText");
        textObject.transform.parent = canvas.transform;
        scoreText = textObject.AddComponent<Text>();
        RefreshText();
    }

    public void BeginRun()
    {
        score = 0;
        // int.MinValue lets any first row score; before BeginRun this is 0, so rows 0 and below
        // would not count.
        lastScoredRow = int.MinValue;
        RefreshText();
    }

    public void RecordLanding(int row)
    {
        if (row <= lastScoredRow)
        {
            return;
        }

        lastScoredRow = row;
        score++;
        RefreshText();
    }

    private void RefreshText()
    {
        if (scoreText != null)
        {
            scoreText.text = $"Счёт: {score}";
        }
    }
}
