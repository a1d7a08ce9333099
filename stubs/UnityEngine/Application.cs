// Stand-in for Unity's engine API: UnityEngine.Application (the platform, which is reported as
// Android; the app's folders; frame rate; OpenURL; Quit), RuntimePlatform, Screen, SleepTimeout,
// Handheld and FullScreenMovieControlMode.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>The folder the app may write: $CA_DATA_PATH, or a folder of this run's in the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("CA_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "ca-run-" + Environment.ProcessId);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Where the app's own files are: the program's folder.</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Asks the host to stop (UnityHost.QuitRequested).</summary>
        public static void Quit()
        {
            UnityHost.RequestQuit();
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum FullScreenMovieControlMode
    {
        CancelOnInput = 1,
    }

    public static class Handheld
    {
        /// <summary>No video here: the movie counts as played at once.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie: " + path);
            return true;
        }
    }
}
