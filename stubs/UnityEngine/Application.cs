// Stand-in for the game engine (Unity): the Application and Debug members the SDK calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor,
        WindowsPlayer,
        LinuxPlayer,
        OSXPlayer
    }

    public static class Application
    {
        private static Action _onQuit;
        private static string _persistentDataPath;

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static string persistentDataPath
        {
            get { return _persistentDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent"); }
        }

        public static void SetPersistentDataPath(string path)
        {
            _persistentDataPath = path;
        }

        // The engine would hand the URL to the system browser; the stand-in only reports it.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void SetOnQuitListener(Action listener)
        {
            _onQuit = listener;
        }

        /// <summary>
        /// Unity's Application.Quit ends the player; this stub only calls the listener given to
        /// SetOnQuitListener, and the process keeps running.
        /// </summary>
        public static void Quit()
        {
            _onQuit?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Trace.WriteLine(message?.ToString());
        }

        public static void LogError(object message)
        {
            Trace.WriteLine(message?.ToString(), "E");
        }
    }
}
