/*
 * Drives the Game scene through Play's text commands (waits, player button presses such as 1a, and
 * show) and checks the printed output, the boards parsed from it and the objects in
 * Engine.Objects. Play.Start begins a run and Play.Then carries on in it, so each later step sees
 * the state the earlier ones left, as the navigation check in the first test relies on.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

public class BoardTests
{
    /// <summary>
    /// Returns what GetBoard writes into the ref argument; the local starts as null, so null comes
    /// back if GetBoard leaves it untouched.
    /// </summary>
    static GridSystemManager.Board Board(GeneralManager.PlayerNumber player)
    {
        GridSystemManager.Board board = null;
        GridSystemManager.Instance.GetBoard(player, ref board);
        return board;
    }

    [Fact]
    public void RoundStartResetsTheBarsAndBuildsBothBoards()
    {
        string start = Play.Start("Game", "wait 0.0167", "show");
        Assert.Contains("music: Game", start);
        Assert.Contains("P1 stamina 0.50 limit 0.50 points 0.00", start);
        Assert.Contains("P2 stamina 0.50 limit 0.50 points 0.00", start);

        Play.Then("wait 4.8");
        // Navigation is still not ready after about 4.82 seconds of play (0.0167 + 4.8) and is
        // ready by about 5.02.
        Assert.False(GridSystemManager.Instance.IsNavMeshReady);
        string ready = Play.Then("wait 0.2", "show");
        Assert.True(GridSystemManager.Instance.IsNavMeshReady);

        int patches = 0;
        foreach (string[] board in Play.Boards(ready))
        {
            // Every row is ten characters, two # on each side around six cells that are not #;
            // Find depends on this width.
            Assert.All(board, row => Assert.Matches("^##[^#]{6}##$", row));
            // Six cells come from the ABXYo set and four of them are the letters A, B, X and Y, so
            // two are o.
            Assert.Equal(6, Play.Count(board, "ABXYo"));
            Assert.Equal(4, Play.Count(board, "ABXY"));
            Assert.InRange(Play.Count(board, "O"), 1, 6);
            Assert.Equal(0, Play.Count(board, "-"));
            patches += Play.Count(board, "ABXYoO");
        }
        Assert.Equal(patches, Engine.Objects.Count(go => go.name.StartsWith("Patch")));
        Assert.Equal(12, Board(GeneralManager.PlayerNumber.Player2).SafePlace.transform.position.z);
        Assert.Equal(14.5f, Board(GeneralManager.PlayerNumber.Player2).SafePlace.transform.position.x);
        Assert.Equal(9.5f, Engine.Objects.First(go => go.name == "Camera").transform.position.x);
    }

    /// <summary>
    /// Maps an index into the joined rows to (row, column) with the ten-character row width: index
    /// 23 gives (2, 3). An absent symbol makes IndexOf return -1, which becomes (0, -1).
    /// </summary>
    static (int row, int column) Find(string[] board, char symbol)
    {
        int index = string.Concat(board).IndexOf(symbol);
        return (index / 10, index % 10);
    }

    [Fact]
    public void RepairFixesTheHoleDigsTheOtherBoardAndRebindsTheButton()
    {
        string[][] before = Play.Boards(Play.Start("Game", "wait 6", "show"));
        (int row, int column) = Find(before[0], 'A');
        Assert.Equal('.', before[1][row][column]);

        string pressed = Play.Then("1a", "show");
        Assert.Equal('r', Play.Boards(pressed)[0][row][column]);
        Assert.Equal('d', Play.Boards(pressed)[1][row][column]);
        // After 6 seconds stamina has hit the cap of 100 (50 + 10 × 6 = 110, capped), so the
        // repair goes through and leaves 50, printed as 0.50.
        Assert.Contains("P1 stamina 0.50", pressed);
        Assert.Contains("[audio] StaminaUsed", pressed);
        Assert.Contains("[audio] RepairingCell", pressed);

        string repaired = Play.Then("wait 0.6", "show");
        string[][] after = Play.Boards(repaired);
        Assert.Contains("[audio] RepairedCell", repaired);
        Assert.Equal('.', after[0][row][column]);
        Assert.Contains(after[1][row][column], "ABXYo");
        // Board one drops from 6 to 5 cells in the ABXYo set and board two rises from 6 to 7, the
        // new one being the cell dug at the same row and column.
        Assert.Equal(5, Play.Count(after[0], "ABXYo"));
        Assert.NotEqual((row, column), Find(after[0], 'A'));
        Assert.Equal(7, Play.Count(after[1], "ABXYo"));
    }

    [Fact]
    public void RepairWithoutStaminaIsRefusedAndChangesNothing()
    {
        // Two repairs from the cap spend 100 down to 50 and then 0; 0.6 seconds of refill adds
        // only 6, short of the 50 a repair takes, so the third press, 1x, is refused.
        string before = Play.Start("Game", "wait 6", "1a", "1b", "wait 0.6", "show");
        string refused = Play.Then("1x", "show");
        Assert.Contains("[audio] NotEnoughStamina", refused);
        Assert.DoesNotContain("[audio] RepairingCell", refused);
        Assert.Equal(Play.Boards(before), Play.Boards(refused));
    }

    [Fact]
    public void StaminaRefillsTenASecondUpToAHundred()
    {
        // From the starting 50, three seconds at ten a second give 80 of 100, printed as 0.80.
        Assert.Contains("P1 stamina 0.80", Play.Start("Game", "wait 3", "show"));
        // Ten seconds more would make 180 without the cap; a repair then leaves 50.
        Assert.Contains("P1 stamina 0.50", Play.Then("wait 10", "1a", "show"));
    }

    [Fact]
    public void DefineBlockSetsThatPlayersButtonSprite()
    {
        Play.Start("Game", "wait 0.1");
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0, 0));
        UIManager.Instance.DefineBlock(GeneralManager.PlayerNumber.Player2, TouchDisplay.Touch.X, sprite);
        Image Block(string name) => Engine.Objects.First(go => go.name == name).GetComponent<Image>();
        Assert.Same(sprite, Block("P2 X").sprite);
        Assert.Null(Block("P1 X").sprite);
        Assert.Null(Block("P2 Y").sprite);
    }

    [Fact]
    public void PathFinderGoesAroundAnObstacleAndFindsNoPathThroughABlockedRow()
    {
        Play.Start("Game", "wait 6");
        GridSystemManager.Board board = Board(GeneralManager.PlayerNumber.Player1);
        // Takes a 3×3 window of real cells, rows 0 to 2 and columns 3 to 5 of player one's board,
        // and clears their obstacles so the round's layout does not affect the searches.
        GridSystemCell[,] cells = new GridSystemCell[3, 3];
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                cells[row, column] = board.Cells[row, column + 3];
                cells[row, column].RemoveObstacle();
            }
        }
        cells[1, 1].SetAsObstacle();
        PathFinder finder = new PathFinder();
        finder.DefineRowAndColumn(cells, 0, 3, 0, 3);
        Assert.True(finder.FindPath(new Node.Int2(0, 1), new Node.Int2(2, 1)));
        Path path = finder.GetShortPath();
        Assert.Equal(5, path.NodeCount);
        Assert.DoesNotContain(Enumerable.Range(0, path.NodeCount), i => path.GetNode(i).Position.Equals(new Node.Int2(1, 1)));

        cells[1, 0].SetAsObstacle();
        cells[1, 2].SetAsObstacle();
        // With all three cells of the middle row blocked, nothing links the start row to the goal
        // row, so the search must fail.
        finder.DefineRowAndColumn(cells, 0, 3, 0, 3);
        Assert.False(finder.FindPath(new Node.Int2(0, 1), new Node.Int2(2, 1)));

        // A cleared obstacle no longer steers the navigation around its cell.
        cells[1, 1].RemoveObstacle();
        Assert.False(cells[1, 1].GetComponent<NavMeshObstacle>().enabled);
    }
}
