using UnityEngine;

namespace torveNia
{
    public static class Debugger
    {
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
