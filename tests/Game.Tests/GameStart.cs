using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game the way the host does, in a fresh scene with its own empty player data folder.
/// Errors and exceptions the game logs from then on are kept in errors.
/// </summary>
public static class GameStart
{
    public static readonly List<string> errors = new List<string>();

    static GameStart()
    {
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(condition);
            }
        };
    }

    public static void Run(int frames)
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        errors.Clear();
        PlayerLoopRunner.Reset();
        Program.LoadScene();
        PlayerLoopRunner.RunFrames(frames);
    }
}
