using System;
using UnityEngine;

/// <summary>
/// Does the engine's part: loads the scene named on the command line (MainMenu by default) and runs
/// the commands read from standard input until its end or Application.Quit.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : "MainMenu");
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Host.Run(line);
        }
        return 0;
    }
}
