using System;
using DG.Tweening;
using UnityEngine;

namespace torveNia
{
    //伤害数字 弹向一侧后落下
    public class DropTween : MonoBehaviour
    {
        const float Duration = 0.6f;

        //dir为1向左落 其他向右;结束时回调本物体
        public void Drop(int dir, Action<GameObject> callback)
        {
            float side = dir == 1 ? -1f : 1f;
            Vector3 start = transform.localPosition;
            Vector3[] path =
            {
                start + new Vector3(side * 30f, 50f, 0f),
                start + new Vector3(side * 60f, -30f, 0f)
            };
            transform.DOLocalPath(path, Duration, PathType.Linear, PathMode.Full3D).OnComplete(() =>
            {
                callback(gameObject);
            });
        }
    }
}
