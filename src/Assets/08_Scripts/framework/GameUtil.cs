// The framework's helpers: the save folder, random numbers, time, item sprites and the rewarded ad.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    public static class GameUtil
    {
        /// <summary>The folder that holds the save.</summary>
        public static string DataPath
        {
            get { return Application.persistentDataPath; }
        }

        /// <summary>A whole number from min to max, both included.</summary>
        public static int Random(int min, int max)
        {
            return UnityEngine.Random.Range(min, max + 1);
        }

        public static float Random(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        public static double Random(double min, double max)
        {
            return min + (max - min) * UnityEngine.Random.Range(0f, 1f);
        }

        public static void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        /// <summary>Milliseconds since 1970 (UTC).</summary>
        public static long GetTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>The icon of an item or equipment id; null for an id that no table holds.</summary>
        public static Sprite LoadSprite(int id)
        {
            string pic = null;
            if (AppConst.IsEquip(id))
            {
                EquipmentStruct es = Parser.GetEquipment(id.ToString());
                if (es != null)
                {
                    pic = es.pic;
                }
            }
            else if (AppConst.IsItem(id))
            {
                ItemStruct its = Parser.GetItem(id.ToString());
                if (its != null)
                {
                    pic = its.pic;
                }
            }
            if (pic == null)
            {
                return null;
            }
            return Resources.Load<Sprite>("Icon/" + pic);
        }

        /// <summary>Asks the store SDK for a rewarded ad (the stand-in never plays one).</summary>
        public static void ShowRewardedAd()
        {
            StoreSDK.Instance.PlayDefaultAds(0);
        }
    }
}
