// The framework's resources: loads a prefab and hands it to the caller, who instantiates it.
using System;
using UnityEngine;

namespace torveNia
{
    public static class ResManager
    {
        /// <summary>Calls back with the prefab at path under Resources ("Map", "Roles/role").</summary>
        public static void LoadPrefab(string path, Action<GameObject> callback)
        {
            callback(Resources.Load<GameObject>(path));
        }
    }
}
