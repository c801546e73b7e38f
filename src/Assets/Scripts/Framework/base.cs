/*
 * Declares shared framework types: a named load request with a list of GameObject callbacks, a
 * GameObject delegate, and a two-member view kind enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
namespace torveNia
{
    /// <summary>
    /// 加载请求信息
    /// </summary>
    struct LoadedRequest
    {
        public string name;
        public List<Action<GameObject>> callbacks;
    }
    public delegate void LuaFunction(GameObject go);
    public enum ViewType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ViewType) is 0 and matches no named member.
        /// </summary>
        ViewWindow = 1,
        ViewPop = 2
    }
}
