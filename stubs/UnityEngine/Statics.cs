// Stand-in for Unity's static services: Time, Input, Screen, Application, Debug, LayerMask, SystemInfo, SerializeField.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time
        {
            get { return (float)Engine.time; }
        }

        public static float deltaTime
        {
            get { return Engine.deltaTime; }
        }

        /// <summary>The frames' time too: the stand-in has no other clock.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.time; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)Engine.time; }
        }
    }

    public static class Input
    {
        static Vector3 position;
        static bool pressPending;
        static bool pressed;

        public static Vector3 mousePosition
        {
            get { return position; }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && pressed;
        }

        /// <summary>Host: puts the pointer at screenPos and presses button 0 during the next frame only.</summary>
        public static void Press(Vector2 screenPos)
        {
            position = screenPos;
            pressPending = true;
        }

        internal static void SetPosition(Vector2 screenPos)
        {
            position = screenPos;
        }

        internal static void BeginFrame()
        {
            pressed = pressPending;
            pressPending = false;
        }

        internal static void EndFrame()
        {
            pressed = false;
        }

        internal static void Clear()
        {
            position = Vector3.zero;
            pressPending = false;
            pressed = false;
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every message of Debug, as in Unity; the host can watch for errors here.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>$GAME_DATA_PATH, else ~/.dungeon-crawler; made if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dungeon-crawler");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            Console.Error.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            if (stackTrace.Length > 0)
            {
                Console.Error.WriteLine(stackTrace);
            }
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, stackTrace, type);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Log(Convert.ToString(message), string.Empty, LogType.Log);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Application.Log(string.Format(format, args), string.Empty, LogType.Log);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Application.Log(string.Format(format, args), string.Empty, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Application.Log(Convert.ToString(message), string.Empty, LogType.Error);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Application.Log(string.Format(format, args), string.Empty, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }
    }

    public static class LayerMask
    {
        /// <summary>Unity's built-in layers; -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default":
                    return 0;
                case "TransparentFX":
                    return 1;
                case "Ignore Raycast":
                    return 2;
                case "Water":
                    return 4;
                case "UI":
                    return 5;
                default:
                    return -1;
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>A stable id of this machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.MachineName + "/" + Environment.UserName;
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
