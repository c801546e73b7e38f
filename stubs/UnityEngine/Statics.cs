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
            // Gives the same clock as Time.time in this stub, unlike Unity, where it counts from
            // the last scene load.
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
            // Only button 0 can report a press in this stub; Unity reports the right and middle
            // buttons too.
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
            // A fixed 1280 by 720 in this stub, unlike Unity, which gives the current window size.
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }
    }

    public static class Application
    {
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
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Console.Error.WriteLine("Warning: " + string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Console.Error.WriteLine("Error: " + string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
            if (exception.StackTrace != null)
            {
                Console.Error.WriteLine(exception.StackTrace);
            }
        }
    }

    public static class LayerMask
    {
        /// <summary>Unity's built-in layer "UI"; -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            // Other built-in names such as "Default" give -1 in this stub, unlike Unity, which
            // maps them to their layers.
            return layerName == "UI" ? 5 : -1;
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
