using System;
using UnityEngine;

namespace torveNia
{
    public static class ResManager
    {
        //path为Resources下的路径,如"Roles/role";回调预制体本身,由调用者实例化
        public static void LoadPrefab(string path, Action<GameObject> callback)
        {
            // Runs synchronously, so the callback has finished before LoadPrefab returns. It
            // receives null when the path does not exist.
            callback(Resources.Load<GameObject>(path));
        }
    }
}
