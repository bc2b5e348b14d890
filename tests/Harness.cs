using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the start program's scene afresh for a test, as a new run of the program would, with
/// saves in a temporary folder, and drives it with the program's own typed commands.
/// </summary>
public static class Scene
{
    static readonly string saves = Path.Combine(Path.GetTempPath(), "kirin-tests-" + Environment.ProcessId);

    /// <summary>A new scene at the start menu, with no save and the random numbers seeded.</summary>
    public static string Fresh(int seed = 1, bool debug = false)
    {
        if (Directory.Exists(saves)) Directory.Delete(saves, true);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
        string screen = Reopen(debug);
        UnityEngine.Random.InitState(seed);
        return screen;
    }

    /// <summary>A new scene at the start menu that keeps the saves, as the program started again.</summary>
    public static string Reopen(bool debug = false)
    {
        Engine.Reset();
        // Statics a new process starts with, which an earlier test may have changed.
        TurnController.isPlayerTurn = true;
        GameController.gameStarted = false;
        GameController.inStartSeq = false;
        GameController.floor = 0;
        EscapeMenu.autosave = true;
        EscapeMenu.permadeathActive = false;
        Program.BuildScene(debug);
        InfoUI.ClearMessageLog();
        Engine.Run(2);
        return TextScreen.Render();
    }

    /// <summary>Runs the typed commands in order and returns the screen after the last.</summary>
    public static string Do(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands) screen = Program.Command(command);
        return screen;
    }

    /// <summary>A new game for the pony, through the start menu and the intro.</summary>
    public static string NewGame(string pony = "Autumn", int seed = 1, bool debug = false)
    {
        Fresh(seed, debug);
        return Do("click " + pony, "Enter", "Enter", "Enter");
    }

    public static Player Player => global::Player.player;
}
