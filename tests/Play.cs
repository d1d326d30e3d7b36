using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the host's commands on its scenes and returns what they printed.
/// </summary>
static class Play
{
    public static string Start(string scene, params string[] commands)
    {
        UnityEngine.Random.InitState(7);
        Host.Start(scene);
        return Then(commands);
    }

    public static string Then(params string[] commands)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            foreach (string command in commands)
            {
                Host.Run(command);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>
    /// The last boards shown, one string per row, far row first: [0] is player one's board.
    /// </summary>
    public static string[][] Boards(string shown)
    {
        string[] rows = shown.Split('\n').Select(line => line.TrimEnd('\r'))
            .Where(line => line.Length == 23 && line.Substring(10, 3) == "   ").TakeLast(12).ToArray();
        return new[] { rows.Select(row => row.Substring(0, 10)).ToArray(), rows.Select(row => row.Substring(13)).ToArray() };
    }

    public static int Count(string[] board, string symbols)
    {
        return string.Concat(board).Count(symbols.Contains);
    }
}
