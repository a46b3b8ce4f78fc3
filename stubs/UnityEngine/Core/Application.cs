// Stand-in for Unity's UnityEngine.Application (not the engine): data folders, quitting, opening links.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Each message the log writes, as it is written.</summary>
        public static event LogCallback logMessageReceived;

        internal static void Report(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>The host has no window, so nothing ever takes the focus away.</summary>
        public static bool isFocused => true;

        /// <summary>~/.config/unity3d/Game, or the folder named by UNITY_PERSISTENT_DATA_PATH (tests use a temporary one).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Frames a second the game asks for; -1 is the platform's default. The loop runs at its fixed step whatever is set.</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Asks the loop to stop: PlayerLoopRunner sends OnApplicationQuit after the frame and runs no more.</summary>
        public static void Quit() => PlayerLoopRunner.quitRequested = true;

        /// <summary>No browser here: the address is written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
