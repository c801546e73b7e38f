// The framework's number drop: a hit number jumps aside and falls, then calls back.
using System;
using DG.Tweening;
using UnityEngine;

namespace torveNia
{
    public class DropTween : MonoBehaviour
    {
        const float Time = 0.6f;

        /// <summary>dir 1 drops to the left, any other to the right; callback gets this object at the end.</summary>
        public void Drop(int dir, Action<GameObject> callback)
        {
            float side = dir == 1 ? -1f : 1f;
            Vector3 start = transform.localPosition;
            Vector3[] path =
            {
                start + new Vector3(side * 30f, 50f, 0f),
                start + new Vector3(side * 60f, -30f, 0f)
            };
            transform.DOLocalPath(path, Time, PathType.Linear, PathMode.Full3D).OnComplete(() =>
            {
                callback(gameObject);
            });
        }
    }
}
