using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game the way the host does, in a fresh scene with its own empty player data folder,
/// and plays it the way the player does. Errors and exceptions the game logs from then on are kept
/// in errors.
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

    /// <summary>
    /// Quits and starts the game again on the same player data folder.
    /// </summary>
    public static void Restart()
    {
        PlayerLoopRunner.Reset();
        Program.LoadScene();
        PlayerLoopRunner.RunFrames(10);
    }

    /// <summary>
    /// The welcome menu's New Game with the default map; the game's base is returned.
    /// </summary>
    public static Base StartDefaultGame()
    {
        Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        BuildingManager.TryGetAnyBase(out Base townCenter);
        return townCenter;
    }

    /// <summary>
    /// Maps load in awaited tasks that resume after real delays: frames run until the condition holds.
    /// </summary>
    public static void RunUntil(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
        {
            PlayerLoopRunner.RunFrames(10);
            Thread.Sleep(5);
        }
        Assert.True(condition(), string.Join("\n", errors));
    }

    // The input stand-in has no device, so the cursor is put where a controller would put it: block
    // cursor mode with CustomCursor.controllerCursorGridPos on the terrain cell of a column. Each
    // frame CustomCursor finds the hovered target there itself, and the press handlers' calls confirm
    // the primary action. A height puts the cursor that many blocks above the terrain cell.
    public static void Hover(int x, int z, int height = 0)
    {
        CustomCursor.Instance.userInput.worldCursorMode = WorldCursorMode.BlockCursorSelect;
        CustomCursor.Instance.controllerCursorGridPos = BlockManager.GetTerrainPos(x, z).Offset(new GridPos(0, height, 0));
        PlayerLoopRunner.RunFrames(1);
    }

    public static void Click(int x, int z, int height = 0)
    {
        Hover(x, z, height);
        CustomCursor.Instance.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        CustomCursor.Instance.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
    }

    /// <summary>
    /// Press at the first cell, hold while the cursor moves to the second, release there.
    /// </summary>
    public static void Drag(int x0, int z0, int x1, int z1, int height = 0)
    {
        Hover(x0, z0, height);
        CustomCursor.Instance.OnPrimaryActionDown();
        PlayerLoopRunner.RunFrames(1);
        Hover(x1, z1, height);
        CustomCursor.Instance.OnPrimaryActionHold();
        PlayerLoopRunner.RunFrames(1);
        CustomCursor.Instance.OnPrimaryActionRelease();
        PlayerLoopRunner.RunFrames(1);
    }
}
