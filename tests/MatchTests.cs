/*
 * Drives the Game scene through Play's text commands and asserts on the printed output: unit
 * lines, audio cues, stamina and points, and the score and final screens. Between commands some
 * tests call the GridSystemManager and GeneralManager singletons directly to reshape a board or
 * award points. Play.Start seeds Random with 7 and restarts the scene each time, so the unit lines
 * matched by the regexes repeat from run to run.
 */
using UnityEngine;
using Xunit;

public class MatchTests
{
    const GeneralManager.PlayerNumber One = GeneralManager.PlayerNumber.Player1;
    const GeneralManager.PlayerNumber Two = GeneralManager.PlayerNumber.Player2;

    [Fact]
    public void UnitsScoreAtTheSafeZoneAndFallIntoHoles()
    {
        // Waiting 5.5 s brings the round to the point where the boards are ready, which WinRound
        // also relies on, before player one's board is edited.
        Play.Start("Game", "wait 5.5");
        GridSystemManager.Board board = null;
        // GetBoard fills the local through ref, and Cells is then indexed as 12 rows by 10
        // columns.
        GridSystemManager.Instance.GetBoard(One, ref board);
        for (int row = 0; row < 12; row++)
        {
            for (int column = 0; column < 10; column++)
            {
                // Clears player one's holes, and digs row 5 across player two's board.
                if (board.Cells[row, column].GetState() == GridSystemCell.CellState.Dismantled || (row == 5 && !GridSystemManager.Instance.isUnplayable(column)))
                {
                    GridSystemManager.Instance.RepairCell(One, row, column);
                }
            }
        }

        // 1.55 s more, 7.05 s after start, must bring a SpawnWave cue, with each side's unit line
        // matched only by pattern.
        string wave = Play.Then("wait 1.55", "show");
        Assert.Contains("[audio] SpawnWave", wave);
        Assert.Matches("P1 units: 0,[2-7]\n", wave);
        Assert.Matches("P2 units: 0,[2-7]\n", wave);

        // After another 1.5 s, player one must hold 0.20 points, while player two has none, an
        // empty unit list and a DeadUnit cue.
        string walked = Play.Then("wait 1.5", "show");
        Assert.Contains("[audio] SafeZone", walked);
        Assert.Contains("[audio] DeadUnit", walked);
        Assert.Contains("P1 stamina 1.00 limit 0.50 points 0.20", walked);
        Assert.Contains("P2 stamina 1.00 limit 0.50 points 0.00", walked);
        Assert.Contains("P2 units: \n", walked);
    }

    [Fact]
    public void AUnitWithNoPathWaitsAtItsStartWithoutAnError()
    {
        Play.Start("Game", "wait 5.5");
        GridSystemManager.Board board = null;
        GridSystemManager.Instance.GetBoard(One, ref board);
        foreach (int column in GridSystemManager.Instance.PlayableColumn())
        {
            // Every playable column of row 5 becomes an obstacle, so no unit can find a path
            // across it.
            board.Cells[5, column].SetAsObstacle();
        }

        System.IO.TextWriter console = System.Console.Error;
        System.IO.StringWriter errors = new System.IO.StringWriter();
        // Error output is captured and then restored in finally, so a failed assertion cannot
        // leave it redirected for later tests.
        System.Console.SetError(errors);
        try
        {
            Assert.Matches("P1 units: 0,[2-7]\n", Play.Then("wait 2", "show"));
        }
        finally
        {
            System.Console.SetError(console);
        }
        // Any error printed during the 2 s wait fails the test.
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void RoundEndShowsTheScoreAndAWaitsForTheLock()
    {
        string start = Play.Start("Game", "show");
        Assert.Contains("P1 stamina 0.50 limit 0.50 points 0.00", start);
        Assert.DoesNotContain("screen:", start);
        // 6 s lets the round start before player two's 50 points end it.
        Play.Then("wait 6");
        GeneralManager.Instance.GainPoints(Two, 50);
        // 0.0167 s is about one frame at 60 fps, enough for the end to show: the score reads 0 -
        // 1, stamina is gone and the nav mesh is not ready.
        string ended = Play.Then("wait 0.0167", "show");
        Assert.DoesNotContain("stamina", ended);
        Assert.Contains("[audio] play RoundEnd (loop)", ended);
        Assert.Contains("score screen: Round 1 | 0 - 1", ended);
        Assert.False(GridSystemManager.Instance.IsNavMeshReady);

        // The first A press, 0.3 s after the screen opens, leaves it up, and a second press 0.3 s
        // later closes it.
        Assert.Contains("score screen: Round 1", Play.Then("wait 0.3", "1a", "show"));
        string next = Play.Then("wait 0.3", "1a", "show");
        Assert.DoesNotContain("score screen", next);
        Assert.Contains("music: Game", next);
        Assert.Contains("P2 stamina 0.50 limit 0.50 points 0.00", next);
        // 120 is 12 rows times 10 columns, so every cell of player one's new board must show "-".
        Assert.Equal(120, Play.Count(Play.Boards(next)[0], "-"));
    }

    [Fact]
    public void BothAtFiftyInOneFrameIsADraw()
    {
        Play.Start("Game", "wait 5.5");
        GeneralManager.Instance.GainPoints(One, 50);
        GeneralManager.Instance.GainPoints(Two, 50);
        // Both players reach 50 in the same frame, so neither gains a round.
        Assert.Contains("score screen: Round 1 | 0 - 0", Play.Then("wait 0.0167", "show"));
    }

    /// <summary>
    /// Plays a round to its end once the boards are ready, as units could, and closes its screen.
    /// </summary>
    static string WinRound(GeneralManager.PlayerNumber winner)
    {
        Play.Then("wait 5.5");
        // The 0.6 s wait outlasts the score screen's lock, so the final "1a" closes it, and "show"
        // prints the screen before that press.
        GeneralManager.Instance.GainPoints(winner, 50);
        return Play.Then("wait 0.6", "show", "1a");
    }

    [Fact]
    public void ThreeRoundsWinTheMatchThenARestartsAndBLeavesForTheMenu()
    {
        Play.Start("Game");
        WinRound(Two);
        WinRound(Two);
        string final = WinRound(Two);
        Assert.Contains("[audio] play GameEnd (loop)", final);
        Assert.Contains("final screen: PLAYER TWO", final);
        Assert.DoesNotContain("stamina", final);

        // After the final screen, A starts a new match, so player one's next win reads 1 - 0.
        Assert.Contains("score screen: Round 1 | 1 - 0", WinRound(One));
        WinRound(One);
        // The third win is played by hand, without the closing A, so the final screen stays up for
        // B.
        Play.Then("wait 5.5");
        GeneralManager.Instance.GainPoints(One, 50);
        Assert.Contains("final screen: PLAYER ONE", Play.Then("wait 0.6", "show"));

        // B returns to the main menu, and one "down" 0.1 s later moves the choice from Play to
        // Credits.
        string menu = Play.Then("1b", "wait 0.1", "down", "show");
        Assert.Contains("scene: MainMenu", menu);
        Assert.Contains("menu: Play [Credits] Quit", menu);
        Assert.Contains("music: MainMenu", menu);
    }
}
