using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's commands: `1a`..`2y` press a joystick button for one frame, `up` and `down` hold the
/// stick for one frame, `wait S` runs S seconds of frames and `show` prints the screen as text.
/// </summary>
public static class Host
{
    public static void Start(string scene)
    {
        Scenes.Register();
        Engine.quitRequested = false;
        SceneManager.LoadScene(scene);
        Engine.ApplyPendingLoad();
        RunFirstFrame();
    }

    /// <summary>
    /// As in Unity, a newly loaded scene is seen only after its first frame.
    /// </summary>
    static void RunFirstFrame()
    {
        if (Engine.sceneLoaded && !Engine.quitRequested)
        {
            Engine.Step();
        }
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        string command = words[0];
        if (command.Length == 2 && "12".Contains(command[0]) && "abxy".Contains(command[1]))
        {
            Engine.Press(Enum.Parse<KeyCode>($"Joystick{command[0]}Button{"abxy".IndexOf(command[1])}"));
            Engine.Step();
        }
        else if (command == "up" || command == "down")
        {
            Engine.HoldVertical(command == "up" ? 1 : -1);
            Engine.Step();
        }
        else if (command == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        {
            for (int i = 0; i < Math.Round(seconds / Engine.FrameTime) && !Engine.quitRequested; i++)
            {
                Engine.Step();
            }
        }
        else if (command == "show")
        {
            Console.WriteLine("scene: " + Engine.sceneName);
            Console.WriteLine("music: " + (Scenes.Music != null && Scenes.Music.isPlaying ? Scenes.Music.clip.name : "none"));
            Scenes.Show();
        }
        else
        {
            Console.WriteLine("unknown command: " + line);
        }
        RunFirstFrame();
    }
}
