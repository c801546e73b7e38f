using System;
using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    public static class GameUtil
    {
        //存档目录
        public static string DataPath
        {
            get { return Application.persistentDataPath; }
        }

        //包含max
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

        //1970年起的毫秒数(UTC)
        public static long GetTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        //物品或装备的图标,表中没有该id时返回null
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

        //激励广告(SDK的替身不会播放)
        public static void ShowRewardedAd()
        {
            StoreSDK.Instance.PlayDefaultAds(0);
        }
    }
}
