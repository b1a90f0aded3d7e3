/*
 * Plays the level through Program.Command, so each step presses a key or a button and then runs
 * 125 frames, and checks positions, labels, pane state and colours. The constructor registers
 * Program.Build, loads the level and runs one frame, so the bridge's Start has built rows 10 to 19
 * before any test looks up panes. Jump reads the key from the control labels, so the tests keep
 * working after the controls swap. LoadScene clears only the object list, so static values such as
 * Time.timeScale carry over from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Plays the scenes that the start builds, with the start's own commands.
public class GameTests
{
    private readonly BridgeGenerator bridge;
    private readonly Rigidbody player;
    private readonly Vector3 spawn;

    public GameTests()
    {
        SceneManager.sceneBuilder = Program.Build;
        SceneManager.LoadScene("Level");
        Engine.Frame();
        bridge = Program.All<BridgeGenerator>().Single();
        player = Program.All<Rigidbody>().Single();
        spawn = player.position;
    }

    private static string Label(string name) => Program.All<Text>().Single(t => t.name == name).text;

    /// <summary>
    /// Gives null for a row that has not been built.
    /// </summary>
    private GlassCheck Tile(int row, bool left)
    {
        bridge.TryGetTile(row, left, out GlassCheck tile);
        return tile;
    }

    // Jumps to the row's strong or weak pane with the key that its label shows.
    private GlassCheck Jump(int row, bool strong)
    {
        // If the left pane's strength matches the one wanted, the left pane is taken; otherwise
        // the right. For example, a weak pane is wanted and the left one is strong, so this gives
        // false and the right, weak pane is chosen.
        bool left = Tile(row, true).isStrong == strong;
        GlassCheck pane = Tile(row, left);
        // The label holds a key name such as "A", which in lower case is the matching command.
        Program.Command(Label(left ? "LeftControl" : "RightControl").ToLower());
        return pane;
    }

    private void AssertAt(Vector3 expected)
    {
        Vector3 off = expected - player.position;
        // Sum of the absolute offsets on the three axes, which must be under 0.01.
        Assert.True(Math.Abs(off.x) + Math.Abs(off.y) + Math.Abs(off.z) < 0.01f);
    }

    // The player's box is 1 high, so on a pane its centre stands 0.5 above the landing point.
    private void AssertOn(GlassCheck pane) => AssertAt(pane.GetLandingPoint() + Vector3.up * 0.5f);

    [Fact]
    public void FallBelowSpawnRestartsThere()
    {
        // Drops the player 11 below spawn and expects a restart at spawn within 100 frames.
        player.position = spawn - Vector3.up * 11f;
        for (int i = 0; i < 100; i++)
        {
            Engine.Frame();
        }
        AssertAt(spawn);
    }

    [Fact]
    public void StrongLandingsScoreAndKeepSectionsBuiltAhead()
    {
        // Two landings on new rows are expected to score 2.
        Jump(10, true);
        AssertOn(Jump(11, true));
        Assert.Equal("Счёт: 2", Label("ScoreText"));
        // Built in whole sections: two of them past row 11 end at row 24.
        Assert.NotNull(Tile(24, true));
        Assert.False(bridge.TryGetTile(25, true, out _));
    }

    [Fact]
    public void WeakPaneBreaksAndRestartsOnNewPanes()
    {
        Jump(10, true);
        GlassCheck pane = Jump(11, false);
        // Break deactivates the pane before the restart.
        Assert.False(pane.gameObject.activeSelf);
        AssertAt(spawn);
        Assert.Equal("Счёт: 0", Label("ScoreText"));
        // Regenerate destroys the old panes, so being gone from the object list shows that the
        // bridge was rebuilt.
        Assert.DoesNotContain(pane.gameObject, Engine.objects);
    }

    [Fact]
    public void ControlSwapFollowsLabelsAndMarksTheSection()
    {
        int row = 10;
        // Jumps onto strong panes row by row until the labels swap.
        while (Label("LeftControl") == "A")
        {
            // The swap comes after one to four whole sections.
            Assert.True(row < 30);
            Assert.NotEqual(Tile(row, true).isStrong, Tile(row, false).isStrong);
            Jump(row++, true);
        }

        Assert.Equal("A", Label("RightControl"));
        // With rows starting at 10 in sections of 5, the swap is expected exactly at a section
        // boundary.
        Assert.Equal(0, row % 5);
        // After the swap "a" should move to the right pane, so making that pane the strong one
        // lets the landing be checked.
        Tile(row, true).isStrong = false;
        Tile(row, false).isStrong = true;
        Program.Command("a");
        AssertOn(Tile(row, false));

        Color highlight = new Color(1f, 0.5f, 0f);
        // The marked section runs from this row to row + 4, while the row before it keeps the
        // default white.
        Assert.Equal(highlight, Tile(row + 4, true).GetComponent<Renderer>().material.color);
        Assert.NotEqual(highlight, Tile(row - 1, true).GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void PauseStopsTimeAndKeysUntilResumed()
    {
        Program.Command("esc");
        Assert.True(Engine.objects.Single(o => o.name == "PausePanel").activeSelf);
        Assert.Equal(0f, Time.timeScale);
        // While paused, frames skip physics, and the key press is expected to leave the player at
        // spawn.
        Program.Command("a");
        AssertAt(spawn);
        Program.Command("resume");
        AssertOn(Jump(10, true));
    }

    [Fact]
    public void RedirectButtonsLoadScenesAndQuit()
    {
        Program.Command("esc");
        // Reloading the level while paused is expected to run again, and the old player object is
        // expected to be gone.
        Assert.StartsWith("[Level] игра", Program.Command("level"));
        Assert.DoesNotContain(player.gameObject, Engine.objects);
        Assert.StartsWith("[MainMenu] игра", Program.Command("menu"));

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The menu's Redirect has no PauseMenu, so resuming there is expected to log a warning
        // instead.
        Program.Command("resume");
        Console.SetOut(console);
        Assert.Contains("назначьте PauseManager", log.ToString());

        // Exit is expected to set Application.quitRequested.
        Program.Command("exit");
        Assert.True(Application.quitRequested);
    }
}
