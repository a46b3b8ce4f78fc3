using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game the way the host does, in a fresh scene with its own empty player data folder.
/// </summary>
public static class GameStart
{
    public static void Run(int frames)
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        PlayerLoopRunner.Reset();
        Program.LoadScene();
        PlayerLoopRunner.RunFrames(frames);
    }
}
