/*
 * Opens a container once on contact and grants a reward chosen from the drop table for the current
 * floor. Flag selects the kind: the three chest flags roll an equipment quality from weights
 * adjusted by luck, potion and skill, then pick a matching item; the statue flag picks uniformly
 * from the statue list; the jar flag favours town and escape scrolls the player lacks before using
 * the jar list. Each reward goes through AddToBag, and the broadcast depends on whether the bag
 * accepted it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydavo.Role
{
    public class TreasureBox : BaseObject
    {
        private SpriteRenderer image;

        /// <summary>
        /// Set on first open; later triggers skip the whole body of Open.
        /// </summary>
        public bool Status { get; set; }

        private void Start()
        {
            image = GetComponent<SpriteRenderer>();
        }

        public override int Init(int r,int c)
        {
            // Higher rows draw in front, e.g. row 4 sorts at 140.
            GetComponent<SpriteRenderer>().sortingOrder = r * 10 + 100;

            return base.Init(r, c);
        }

        public override int InitMini(int r, int c)
        {
            this.gameObject.layer = LayerMask.NameToLayer("UI");

            return Init(r, c);
        }

        public override bool OnTrigger(RoleController _rc)
        {
            // Returns false: opening never removes the box through the trigger result.
            Open();
            return false;
        }

        private void Open()
        {
            if (!Status)
            {
                Status = true;

                Debug.LogFormat("获取宝箱: {0}", Id);

                // Swaps to the opened sprite, loaded from Maps/Images by the current sprite name
                // with 0 appended.
                image.sprite = Resources.Load<Sprite>(string.Format("Maps/Images/{0}0", image.sprite.name));

                GameData gd = GameData.Instance();
                RoleData rd = gd.Data;
                var idx = 0;
                // Floors above 10000 use a separate band: floor 10003 gives index 12; otherwise
                // floor 12 gives ceil(2.4) = 3.
                if (gd.Floor > 10000)
                {
                    idx = (gd.Floor - 10000 ) * 4;
                }
                else
                {
                    idx = Mathf.CeilToInt(gd.Floor / 5f);
                    
                }
                DropStruct ds = Parser.GetDrop(idx.ToString());
                // Status is already true here, so a missing table leaves the box opened with no
                // reward.
                if (ds == null)
                {
                    Debug.LogErrorFormat("ds is error,idx:{0},floor:{1},ID:{2}", idx, gd.Floor, Id);
                    return;
                }
                switch (Flag)
                {
                    case (int)TBOX.COMMON:
                    case (int)TBOX.GOLD:
                    case (int)TBOX.GEM:
                        List<List<int>> array = null;
                        switch (Flag)
                        {
                            case (int)TBOX.COMMON:
                                array = ds.commonchest;
                                break;
                            case (int)TBOX.GOLD:
                                array = ds.goldchest;
                                break;
                            case (int)TBOX.GEM:
                                array = ds.gemchest;
                                break;
                        }
                        // array[1] holds quality weights and array[0] the equipment candidates;
                        // the weights are copied so the adjustments below leave the parsed table
                        // unchanged.
                        List<int> arrayQuality = new List<int>(array[1]);
                        if (Flag == (int)TBOX.GOLD)
                        {
                            // Gold chests shrink the NORMAL weight by Luck, then 10 more with the
                            // treasure potion and 15 more with the quality skill, shifting odds
                            // toward the other qualities.
                            arrayQuality[(int)QUALITY.NORMAL] = arrayQuality[(int)QUALITY.NORMAL] - (int)rd.Luck;
                            if (gd.treasurePotion == true)
                            {
                                arrayQuality[(int)QUALITY.NORMAL] = arrayQuality[(int)QUALITY.NORMAL] - 10;
                            }
                            if (rd.IsSkillOnRole((int)SKILL_ID.BEST_QUALITY_UP))
                            {
                                arrayQuality[(int)QUALITY.NORMAL] = arrayQuality[(int)QUALITY.NORMAL] - 15;
                            }
                            // Only logged; the roll still runs with the non-positive weight.
                            if (arrayQuality[(int)QUALITY.NORMAL] <= 0)
                            {
                                Debug.LogError("error,num:" + arrayQuality[(int)QUALITY.NORMAL]);
                            }
                        }
                        else if (Flag == (int)TBOX.GEM)
                        {
                            // Gem chests apply the same reductions to the HIGH weight instead.
                            arrayQuality[(int)QUALITY.HIGH] = arrayQuality[(int)QUALITY.HIGH] - (int)rd.Luck;
                            if (gd.treasurePotion == true)
                            {
                                arrayQuality[(int)QUALITY.HIGH] = arrayQuality[(int)QUALITY.HIGH] - 10;
                            }
                            if (rd.IsSkillOnRole((int)SKILL_ID.BEST_QUALITY_UP))
                            {
                                arrayQuality[(int)QUALITY.HIGH] = arrayQuality[(int)QUALITY.HIGH] - 15;
                            }
                            if (arrayQuality[(int)QUALITY.HIGH] <= 0)
                            {
                                Debug.LogError("error,,num:" + arrayQuality[(int)QUALITY.HIGH]);
                            }
                        }
                        EquipmentStruct es = null;
                        // Stays 0 if no cumulative total exceeds the roll, which then matches no
                        // equipment.
                        var quality = 0;
                        var total = 0;
                        foreach (var item in arrayQuality)
                        {
                            total += item;
                        }
                        // Weighted pick over [0, total): weights [60, 30, 10] with roll 75 pass
                        // cumulative 60 then stop at 90, giving quality 2 because the index is
                        // made 1-based.
                        var probability = UnityEngine.Random.Range(0, total);
                        total = 0;
                        for (int i = 0; i < arrayQuality.Count; i++)
                        {
                            total += arrayQuality[i];
                            if (probability < total)
                            {
                                quality = i + 1;
                                break;
                            }
                        }
                        EquipmentStructs eb = Parser.GetEquipments();
                        // Filters the chest's candidate list to items whose quality equals the
                        // rolled one.
                        List<EquipmentStruct> equips = eb.GetEquipsByVals(array[0], ee => ee.quality == quality);
                        // No candidate of that quality ends the open with an error log and no
                        // reward.
                        if (equips.Count <= 0)
                        {
                            Debug.LogError("es is empty,quality:" + quality);
                            return;
                        }
                        int index = UnityEngine.Random.Range(0, equips.Count);
                        es = equips[index];
                        Debug.LogFormat("开启宝箱, flag:{2}, 等级:[{0}],  获得物品:{1}, quality:{3}", es.quality, es.name, Flag, quality);
                        // A false result from AddToBag shows the bag-full dialog; otherwise the
                        // box position and item key are broadcast, followed by Open_One_Box with
                        // the Flag.
                        bool status = gd.AddToBag(es.key);
                        if (!status)
                        {
                            EventKit.Broadcast("Show_BagFull_Dialog", true);
                        }
                        else
                        {
                            EventKit.Broadcast("Open_Box_Equip", this.transform.position, es.key);
                            EventKit.Broadcast("Open_One_Box", Flag);
                        }
                        break;
                    case (int)TBOX.STATUE:
                        List<int> arrayStatue = ds.statue;
                        var rewardStatue = 0;
                        // Statues are drawn uniformly from the band's statue list and go through
                        // the same bag check.
                        var indexStatue = UnityEngine.Random.Range(0, arrayStatue.Count);
                        rewardStatue = arrayStatue[indexStatue];
                        bool statusStatue = gd.AddToBag(rewardStatue);
                        
                        if (!statusStatue)
                        {
                            EventKit.Broadcast("Show_BagFull_Dialog", true);
                        }
                        else
                        {
                            EventKit.Broadcast("Open_Statue", this.transform.position, rewardStatue);
                            EventKit.Broadcast("Open_One_Statue");
                        }
                        break;
                    case (int)TBOX.JAR:
                        int rewardJar = 0;
                        // Each scroll the player does not hold has a 90 in 100 chance: the town
                        // scroll is tried first, then the escape scroll only if nothing was
                        // chosen.
                        int maxProbability = 90;

                        if (!gd.IsItemExist((int)ITEMID.TOWN_SCROLL))
                        {
                            if (UnityEngine.Random.Range(0, 100) < maxProbability)
                            {
                                rewardJar = (int)ITEMID.TOWN_SCROLL;
                            }
                        }
                        if (rewardJar == 0 && !gd.IsItemExist((int)ITEMID.ESCAPE_SCROLL))
                        {
                            if (UnityEngine.Random.Range(0, 100) < maxProbability)
                            {
                                rewardJar = (int)ITEMID.ESCAPE_SCROLL;
                            }
                        }
                        // With both scrolls held, or both rolls failed, the reward falls back to a
                        // uniform pick from the jar list.
                        if (rewardJar == 0)
                        {
                            List<int> arrayJar = ds.jar;
                            var indexs = UnityEngine.Random.Range(0, arrayJar.Count);
                            rewardJar = arrayJar[indexs];
                        }
                        
                    
                            // Same bag check as the chests, with Open_Jar and Open_One_Jar on
                            // success.
                            bool statusJar = gd.AddToBag(rewardJar);
                            if (!statusJar)
                            {
                                EventKit.Broadcast("Show_BagFull_Dialog", true);
                            }
                            else
                            {
                                EventKit.Broadcast("Open_Jar", this.transform.position, rewardJar);
                                EventKit.Broadcast("Open_One_Jar");
                            }
                        break;
                }
            }
        }
    }
}
