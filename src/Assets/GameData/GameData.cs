/*
 * Holds the player's whole saved state as one static instance, saves it as JSON, and runs bag,
 * equipment-detail and progression logic over it. Load must run first: it reads save.data (or its
 * .tmp twin) with type names embedded, or builds a new-game state, and sets the static instance
 * that Instance() returns. Most instance methods read and write that static instance rather than
 * this, so they are meant to be called on the loaded object. The dungeon map is not written as
 * JSON directly: Save packs it into a Base64 binary text field, and the Map getter unpacks it
 * after a load. Stat changes flow through RoleData.Build, CalcCharacterFight and broadcast events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using Karcero.Engine.Models;
using System.Runtime.Serialization.Formatters.Binary;
using torveNia;
using UnityEngine.UI;

[Serializable]
public class GameData
{
    /// <summary>
    /// The single loaded state, set only by Load; Instance, Save's JSON output and
    /// CalcCharacterFight all read this field rather than the current object.
    /// </summary>
    private static GameData _data;

    public string Name;
    public int Level;
    public int Exp;
    public int Gem;
    public int Gold;
    public int PackCount;
    public int Floor;
    [SerializeField]
    private int _maxfloor;
    /// <summary>
    /// Only ever grows, and only within 100. A value above 100 is replaced by the current maximum,
    /// and a lower value keeps the current maximum. For example, with a maximum of 12, setting 8
    /// leaves 12, setting 15 gives 15, and setting 150 leaves 12. Being a public property, it is
    /// restored on load through this same setter.
    /// </summary>
    public int MaxFloor
    {
        get { return _maxfloor; }
        set
        {
            if (value > 100)
                value = _maxfloor;
            _maxfloor = value > _maxfloor ? value : _maxfloor;
        }
    }
    public int OpenScene;
    public bool InDugeon;

    private Map<Cell> _map;

    /// <summary>
    /// Excluded from the JSON; the map is carried in mapBuffer instead. On the first read after a
    /// load, the Base64 buffer is decoded with BinaryFormatter into _map and the buffer is cleared,
    /// so decoding happens once. The setter clears the buffer too, so an older buffer can never be
    /// decoded over a newly assigned map.
    /// </summary>
    [JsonIgnore]
    public Map<Cell> Map
    {
        get
        {
            if (_map == null && mapBuffer != null)
            {
                byte[] bytes = System.Convert.FromBase64String(mapBuffer);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    _map = formatter.Deserialize(ms) as Map<Cell>;
                }
                mapBuffer = null;
            }
            return _map;
        }
        set { _map = value; mapBuffer = null; }
    }
    /// <summary>
    /// Base64 text of the binary-serialized map. It is filled by Save just before writing the JSON
    /// and is consumed and nulled by the Map getter.
    /// </summary>
    public string mapBuffer;
    
    public int LastPos;
    //消耗品
    public bool expPotion;
    public bool goldPotion;
    public bool treasurePotion;

    public List<Item> Items;
    /// <summary>
    /// Counts of buff purchases, keyed by the player level as a string, so each level gets its own
    /// allowance (see GetBuffLeft).
    /// </summary>
    public Dictionary<string, int> BuffDrops;

    public int achievementScore;
    public Dictionary<string, AchievementInfo> achievementStatus;
    public List<TaskInfo> tasks;

    public RoleData Data;

    /// <summary>
    /// Holds the id of the last item that AddToBag could not fit because the bag was full.
    /// </summary>
    public int tempId;
    public List<ShopItem> Shop;
    public int WareCount;
    public List<Item> WareHouse;

    public bool isPayed;

    /// <summary>
    /// Private and not part of the JSON, so it starts at its default after every load and the first
    /// throttled Save is never skipped.
    /// </summary>
    DateTime m_LastSaveTime;
    public int OnlineTime;

    //购买列表
    public List<int> payItems;

    public string userID;

    public double lastPlayAdsTime;

    public int playedCount;

    /// <summary>
    /// New-game defaults. Newtonsoft also calls this constructor before filling fields from JSON,
    /// so any field missing from an older save file keeps the value set here. payItems starts as
    /// six zeroed entries.
    /// </summary>
    public GameData()
    {
        Floor = 1;
        _maxfloor = 1;
        OpenScene = 1;
        Items = new List<Item>();
        BuffDrops = new Dictionary<string, int>();
        achievementStatus = new Dictionary<string, AchievementInfo>();
        tasks = new List<TaskInfo>();
        Data = new RoleData();
        Shop = new List<ShopItem>();
        WareCount = 1;
        WareHouse = new List<Item>();
        List<int> list = new List<int>();
        list.Add(0);
        list.Add(0);
        list.Add(0);
        list.Add(0);
        list.Add(0);
        list.Add(0);
        payItems = list;
    }

    /// <summary>
    /// Returns the state assigned by Load. Before Load it logs an error and returns null, so
    /// callers must not rely on it early.
    /// </summary>
    public static GameData Instance()
    {
        if (_data == null)
        {
            UnityEngine.Debug.LogError("未初始化游戏数据");            
        }
        return _data;
    }

    /// <summary>
    /// Reads save.data as JSON. When tag is 1, a save.data.tmp next to it is read in its place if
    /// that file exists. TypeNameHandling.Objects reads back the type names written by Save, so
    /// list entries such as EquipItem come back as their real subclass. If the file is missing, or
    /// reading or parsing throws, the code falls through to a fresh new-game state and leaves the
    /// file on disk untouched.
    /// </summary>
    public static void Load(int tag = 0)
    {
        string path = string.Empty;
        try
        {            
            path = System.IO.Path.Combine(GameUtil.DataPath, "save.data");
            if (tag == 1)
            {
                string temppath = path + ".tmp";
                if (File.Exists(temppath)) path = temppath;
            }

            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string content = reader.ReadToEnd();
                        _data = JsonConvert.DeserializeObject<GameData>(content,
                            new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects });
                    }
                }
                UnityEngine.Debug.LogFormat("**** 已经存在存档,读取:" + path);
                return;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogErrorFormat("数据{0}错误:{1}", path, e);
        }
        
        //已经没有存档
        _data = new GameData();
        _data.Level = 1;
        _data.PackCount = 1;
        _data.Name = "Newbie";
        _data.Gold = 0;
        _data.Gem = 200;
        _data.isPayed = false;
        _data.AddToBag(3100);

        UnityEngine.Debug.LogFormat("***** 不存在存档 *****");
        _data.Data = new RoleData();
        _data.Data.Build();
    }

    /// <summary>
    /// With tag 0 and no force, a save that comes less than 2 seconds after the previous tag-0 save
    /// is skipped. Tag 1 writes to save.data.tmp, is never throttled, and does not reset the timer.
    /// </summary>
    public void Save(int tag = 0, bool _force = false)
    {
        if (tag == 0 && !_force )
        { 
            if (DateTime.Now.Subtract(m_LastSaveTime).TotalSeconds < 2)
            {
                return;
            }
        }

        try
        {
            if (!Directory.Exists(torveNia.GameUtil.DataPath))
            {
                Directory.CreateDirectory(torveNia.GameUtil.DataPath);
            }            
            string path = System.IO.Path.Combine(torveNia.GameUtil.DataPath, "save.data");
            if (tag == 1) path += ".tmp";

            UnityEngine.Debug.LogFormat("保存进度到:{0}", path);

            // The old file is removed first, so the OpenOrCreate stream that follows starts empty
            // and no tail from a longer earlier save is left behind.
            File.Delete(path);
            using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
            {
                //序列化buffer
                if (Map!=null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(ms, _map);
                        mapBuffer = System.Convert.ToBase64String(ms.ToArray());
                    }
                }
                else
                {
                    mapBuffer = null;
                }
                //结束
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // Writes the static _data rather than this. The type names are embedded so
                    // that Load can rebuild the subclasses.
                    string datastr = JsonConvert.SerializeObject(_data, 
                        Formatting.Indented,
                        new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects }
                    );

                    writer.Write(datastr);
                }
            }

            // Only regular saves move the throttle timer, and only after the write succeeded,
            // because a failure returns from the catch before this point is reached.
            if (tag == 0)
            {
                m_LastSaveTime = DateTime.Now;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogErrorFormat("------------------------- 保存数据失败:{0}", e);
            return;
        }

        UnityEngine.Debug.LogFormat("成功 保存进度");
    }

    /// <summary>
    /// Only rebuilds the role's derived stats.
    /// </summary>
    public void AttchEquipAttr()
    {
        Data.Build();
    }
    //获取当前剩余购买次数
    public int GetBuffLeft()
    {
        int count;
        if (BuffDrops.TryGetValue(Level.ToString(), out count))
        {
            return 4 - count;
        }
        else
        {
            return 4;
        }
    }

    /// <summary>
    /// Starts a level's count at 1 the first time and adds one after that. Paired with GetBuffLeft.
    /// </summary>
    public void IncreaseBuffCount()
    {
        string levstr = Level.ToString();
        if (BuffDrops.ContainsKey(levstr))
        {
            BuffDrops[levstr] += 1;
        }
        else
        {
            BuffDrops[levstr] = 1;
        }
    }

    /// <summary>
    /// Capacity is 24 slots per pack, so with PackCount 2 the bag is full at 48 entries. Each entry
    /// is one slot, whatever its stack size.
    /// </summary>
    public bool BagFull()
    {
        if (Items.Count < PackCount * 24)
            return false;
        return true;
    }

    public void FumoMatCost(int id)
    {
        DeductFromBag(id);
    }
    /// <summary>
    /// 增加物品
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool AddToBag(int id)
    {
        bool result = false;
        //是否是装备
        if (id > 1000)
        {
            if (Instance().BagFull())
            {
                Instance().tempId = id;
            }
            else
            {
                EquipItem tItem = EquipItem.CreateEquip(id);
                Instance().Items.Add(tItem);
                result = true;
            }
        }
        else
        {
            //搜索可用空间
            foreach (Item item in Instance().Items)
            {
                if (item.ID == id)
                {
                    if (item.StackSize < 10)
                    {
                        item.StackSize++;
                        result = true;
                        break;
                    }
                }
            }
            //找不到增加一个
            if (!result)
            {
                if (Instance().BagFull())
                {
                    Instance().tempId = id;
                }
                else
                {
                    ItemStruct info = Parser.GetItem(id.ToString());
                    if (info == null)
                    {
                        UnityEngine.Debug.LogError("s is null,id:" + id);
                    }
                    Item item = new Item();
                    item.ID = id;
                    item.Name = info.name;
                    // New stacks are flagged NewGet, which makes FlushBagInfo show the "new"
                    // marker for that slot.
                    item.Stackable = true;
                    item.StackSize = 1;
                    item.NewGet = true;
                    Instance().Items.Add(item);
                    result = true;
                }
            }
        }
        // The equipment event fires only when the piece actually went into the bag.
        if (result && id >1000)
            EventKit.Broadcast<int>("Get_One_Equipment", id);
        return result;
    }

    public bool AddToBag(string key)
    {
        return AddToBag(int.Parse(key));
    }

    /// <summary>
    /// Does nothing beyond logging when none of the item is owned. The first pass takes one unit
    /// from a stack holding fewer than 10, so full stacks stay intact. The second pass runs only if
    /// no such stack exists and takes one unit from the first matching stack. A stack that reaches
    /// zero is removed, and the loop breaks right after, so the enumeration never continues over
    /// the changed list.
    /// </summary>
    public void DeductFromBag(int id)
    {
        int itemCount = Instance().GetItemCount(id);
        if (itemCount <= 0)
        {
            UnityEngine.Debug.LogError("扣除的材料不存在，id：" + id);
            return;
        }
        bool find = false;
        foreach (Item item in Instance().Items)
        {
            if (item.ID.Equals(id))
            {
                if (item.StackSize == 0)
                {
                    UnityEngine.Debug.LogError("item.stackSize为0，id:" + item.ID);
                    continue;
                }
                if (item.StackSize < 10)
                {
                    item.StackSize--;
                    if (item.StackSize == 0)
                    {
                        Instance().Items.Remove(item);
                    }
                    find = true;
                    break;
                }
            }
        }
        if (!find)
        {
            foreach (Item item in Instance().Items)
            {
                if (item.ID.Equals(id))
                {
                    item.StackSize--;
                    if (item.StackSize == 0)
                    {
                        Instance().Items.Remove(item);
                    }
                    find = true;
                    break;
                }
            }
        }
    }

    public void DeductFromBag(string id)
    {
        DeductFromBag(int.Parse(id));
    }

    /// <summary>
    /// Comparer for Items.Sort. Higher quality comes first, and within the same quality the higher
    /// ID comes first. Non-equipment ranks as quality 0. For example, two quality-3 pieces 2005 and
    /// 2010 sort as 2010 then 2005.
    /// </summary>
    int BagItemQualitySorter(Item it1, Item it2)
    {
        int quality1 = it1.ID > 1000 ? Parser.GetEquipment(it1.ID.ToString()).quality : 0;
        int quality2 = it2.ID > 1000 ? Parser.GetEquipment(it2.ID.ToString()).quality : 0;
        if (quality1 == quality2)
        {
            return it2.ID.CompareTo(it1.ID);
        }
        else
        {
            return quality2.CompareTo(quality1);
        }
    }

    /// <summary>
    /// Sums StackSize over matching equipment, so it counts pieces rather than slots.
    /// </summary>
    public int GetEquipNumByQuality(int quality)
    {
        int count = 0;
        foreach(Item it in Instance().Items)
        {
            if (it.ID > 1000)
            {
                var loot = Parser.GetEquipment(it.ID.ToString());
                if (loot.quality == quality)
                {
                    count += it.StackSize;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Maps attribute ids 1 to 23 to display labels. Any other id returns an empty string.
    /// </summary>
    public string GetAttrName(int attrid)
    {
        string name = string.Empty;
        //01－攻击，02－穿透，03－暴击，04－闪避，05－生命，06－护甲，07－魔法值，08－魔力，09－最小攻击，10-最大攻击，11幸运，

        //12-杀怪回血，13-杀怪回蓝，14-额外黄金，15-额外经验。
        //16-火焰伤害，17-冰霜伤害，18-闪电伤害，19-毒素伤害。
        //20-火焰抗性，21-冰霜抗性，22-闪电抗性，23-毒素抗性。
        switch(attrid)
        {
            case 1:
                name = "攻击";
                break;
            case 2:
                name = "穿透";
                break;
            case 3:
                name = "暴击";
                break;
            case 4:
                name = "闪避";
                break;
            case 5:
                name = "生命";
                break;
            case 6:
                name = "护甲";
                break;
            case 7:
                name = "魔法值";
                break;
            case 8:
                name = "魔力";
                break;
            case 9:
                name = "最小攻击";
                break;
            case 10:
                name = "最大攻击";
                break;
            case 11:
                name = "幸运";
                break;
            case 12:
                name = "杀怪回血";
                break;
            case 13:
                name = "杀怪回蓝";
                break;
            case 14:
                name = "额外黄金";
                break;
            case 15:
                name = "额外经验";
                break;
            case 16:
                name = "火焰伤害";
                break;
            case 17:
                name = "冰霜伤害";
                break;
            case 18:
                name = "闪电伤害";
                break;
            case 19:
                name = "毒素伤害";
                break;
            case 20:
                name = "火焰抗性";
                break;
            case 21:
                name = "冰霜抗性";
                break;
            case 22:
                name = "闪电抗性";
                break;
            case 23:
                name = "毒素抗性";
                break;
            default:
                break;
        }
        return name;
    }

    /// <summary>
    /// Redraws one 24-slot bag page; page is 1-based. A slot at position j shows Items[(page - 1) *
    /// 24 + j - 1]. For example, page 2, slot 1 shows Items[24]. Grid cells missing for a slot are
    /// cloned from the first cell, so the grid grows to 24 cells on demand.
    /// </summary>
    public void FlushBagInfo(Transform tr, int page, bool shaked = false)
    {
        var gd = GameData.Instance();
        Transform bottom = tr.Find("底");

        //品质排序,仅在page==1即当前页面停留在第一页正建时才进行排序
        if (page == 1)
        {
            gd.Items.Sort(BagItemQualitySorter);
        }

        //包的选中，取消选中
        for (int i = 1; i <= gd.PackCount; i++)
        {
            Transform bt = bottom.Find(string.Format("{0}", i));
            if (page == i)
            {
                bt.Find("选中").gameObject.SetActive(true);
                bt.Find("未选中").gameObject.SetActive(false);
            }
            else
            {
                bt.Find("选中").gameObject.SetActive(false);
                bt.Find("未选中").gameObject.SetActive(true);
            }
            bt.Find("lock").gameObject.SetActive(false);
        }
        Transform slider = tr.Find("滑轮");
        //滑轮
        for (int i = 1; i <= 4; i++)
        {
            Transform sli = slider.Find(string.Format("{0}", i));
            if (i == page)
            {
                sli.gameObject.SetActive(true);
            }
            else
            {
                sli.gameObject.SetActive(false);
            }
        }
        //背包里的物品
        Transform grid = tr.Find("grid");
        GameObject oriprefab = grid.GetChild(0).gameObject;
        int j = 0;
        for (j = 1; j <= 24; j++)
        {
            int itemidx = (page - 1) * 24 + j;
            Transform tempTf = null;
            if (j <= grid.childCount)
            {
                tempTf = grid.GetChild(j - 1).Find("背包物品");
            }
            else
            {
                GameObject go = GameObject.Instantiate(oriprefab);
                Transform newPrefab = go.transform;
                newPrefab.SetParent(grid);
                newPrefab.localScale = Vector3.one;
                tempTf = newPrefab.Find("背包物品");
            }

            if (itemidx <= gd.Items.Count)
            {
                Item itinfo = gd.Items[itemidx - 1];
                if (itinfo.ID > 1000)
                {
                    EquipmentStruct e = Parser.GetEquipment(itinfo.ID.ToString());
                    EquipItem ei = gd.Items[itemidx - 1] as EquipItem;
                    tempTf.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_" + e.quality);
                    tempTf.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + e.pic);

                    // Enhancement level 10 is shown as "max", and other positive levels as "+n".
                    if (ei.Level > 0)
                    {
                        string txtlv = ei.Level == 10 ? "max" : "+" + ei.Level;
                        tempTf.Find("lv").GetComponent<Text>().text = txtlv;
                        tempTf.Find("lv").gameObject.SetActive(true);
                    }
                    else
                    {
                        tempTf.Find("lv").gameObject.SetActive(false);
                    }
                    tempTf.Find("num").gameObject.SetActive(false);
                }
                else
                {
                    tempTf.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_物品");
                    tempTf.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + Parser.GetItem(itinfo.ID.ToString()).pic);
                    tempTf.Find("num").gameObject.SetActive(true);
                    tempTf.Find("num").GetComponent<Text>().text = itinfo.StackSize.ToString();
                    tempTf.Find("lv").gameObject.SetActive(false);
                }
                // The icon object is renamed to the item's index in Items, so a click handler can
                // find the item from the name.
                tempTf.GetChild(0).name = (itemidx - 1).ToString();
                tempTf.Find("叹号").gameObject.SetActive(false);
                tempTf.gameObject.SetActive(true);
                tempTf.localEulerAngles = Vector3.zero;
                if (itinfo.NewGet)
                {
                    tempTf.GetChild(2).gameObject.SetActive(true);
                }
                else
                {
                    tempTf.GetChild(2).gameObject.SetActive(false);
                }
            }
            else
            {
                tempTf.gameObject.SetActive(false);
                tempTf.localEulerAngles = Vector3.zero;
            }
            tempTf.GetChild(3).gameObject.SetActive(false);
        }
        // shaked switches the bottom bar between its deleting and normal delete buttons.
        if (shaked)
        {
            bottom.Find("删除中").gameObject.SetActive(true);
            bottom.Find("删除").gameObject.SetActive(false);
        }
        else
        {
            bottom.Find("删除中").gameObject.SetActive(false);
            bottom.Find("删除").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counts equipped pieces whose ID is in the suit's list. Each equip slot counts once.
    /// </summary>
    public int SuitOnBody(List<int> suitlist)
    {
        int count = 0;
        var gd = GameData.Instance();

        for (int i = 0; i < gd.Data.Equips.Count; i++)
        {
            if (suitlist.Contains(gd.Data.Equips[i].ID))
            {
                count += 1;
            }
        }

        return count;
    }

    //合成装备详情
    public void ShowEquipDetailInfo(Transform tr, int id, EquipItem ei)
    {
        //遍历，关闭所有属性
        Transform tr2 = tr.Find("sv/Viewport/Content");
        for(int i=0;i< tr2.childCount; i++)
        {
            tr2.GetChild(i).gameObject.SetActive(false);
        }
        //是物品
        if (AppConst.IsItem(id))
        {
            ItemStruct its = Parser.GetItem(id.ToString());
            ExtensionText.SetTextContent(tr.Find("name").GetComponent<Text>(), its.name);
            tr.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_物品");
            tr.Find("装备").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + its.pic);
            tr.Find("战力").gameObject.SetActive(false);
            tr.Find("属性1").gameObject.SetActive(false);
            tr.Find("属性2").gameObject.SetActive(false);
            tr.Find("lv").gameObject.SetActive(false);
            // The last content row is used as the description line for plain items.
            ExtensionText.SetTextContent(tr2.GetChild(tr2.childCount - 1).GetComponent<Text>(), its.des);
            tr2.GetChild(tr2.childCount - 1).gameObject.SetActive(true);
        }
        else//是装备
        {
            EquipmentStruct e = Parser.GetEquipment(ei.ID.ToString());
            ExtensionText.SetTextContent(tr.Find("name").GetComponent<Text>(), e.name);
            tr.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_" + e.quality);
            tr.Find("装备").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + e.pic);

            //战力
            tr.Find("战力").gameObject.SetActive(true);
            tr.Find("战力/num").GetComponent<Text>().text = ((int)ei.Fighting).ToString();
            if (ei.Level > 0)
            {
                tr.Find("lv").gameObject.SetActive(true);
                tr.Find("lv").GetComponent<Text>().text = "+" + ei.Level;
            }
            else
            {
                tr.Find("lv").gameObject.SetActive(false);
            }

            //武器
            if (e.part == 1)
            {
                ExtensionText.SetTextContent(tr.Find("属性1").GetComponent<Text>(), "攻击");
                int intmin = 0;
                int intmax = 0;

                for (int j = 0; j < ei.Origins.Count; j++)
                {
                    if (ei.Origins[j].ID == 9)
                    {
                        intmin = (int)Math.Round(ei.Origins[j].Value);
                    }
                    if (ei.Origins[j].ID == 10)
                    {
                        intmax = (int)Math.Round(ei.Origins[j].Value);
                    }
                }
                tr.Find("属性1/num").GetComponent<Text>().text = intmin.ToString() + "-" + intmax.ToString();
                tr.Find("属性1").gameObject.SetActive(true);
                if (e.speed <= 1)
                {
                    ExtensionText.SetTextContent(tr.Find("属性2").GetComponent<Text>(), "快速");
                }
                else if (e.speed <= 1.25)
                {
                    ExtensionText.SetTextContent(tr.Find("属性2").GetComponent<Text>(), "中速");
                }
                else
                {
                    ExtensionText.SetTextContent(tr.Find("属性2").GetComponent<Text>(), "慢速");
                }
                tr.Find("属性2/num").gameObject.SetActive(false);
                tr.Find("属性2").gameObject.SetActive(true);
            }
            //护甲显示生命和防暴
            else if (e.part == 7 || e.part == 8)
            {
                //装备状态不显示
                tr.Find("属性1").gameObject.SetActive(false);
                tr.Find("属性2").gameObject.SetActive(false);
            }
            else
            {
                // Other parts show base life and armor from Origins ids 24 and 25. Either one
                // stays 0 if absent.
                int life=0, armor=0;
                for (int j = 0; j < ei.Origins.Count; j++)
                {
                    if (ei.Origins[j].ID == 24)
                    {
                        life = (int)Math.Round(ei.Origins[j].Value);
                    }
                    if (ei.Origins[j].ID == 25)
                    {
                        armor = (int)Math.Round(ei.Origins[j].Value);
                    }
                }
                ExtensionText.SetTextContent(tr.Find("属性1").GetComponent<Text>(), "生命");
                tr.Find("属性1/num").GetComponent<Text>().text = life.ToString();
                tr.Find("属性1/num").gameObject.SetActive(true);
                ExtensionText.SetTextContent(tr.Find("属性2").GetComponent<Text>(), "护甲");
                tr.Find("属性2/num").GetComponent<Text>().text = armor.ToString();
                tr.Find("属性2/num").gameObject.SetActive(true);
                tr.Find("属性1").gameObject.SetActive(true);
                tr.Find("属性2").gameObject.SetActive(true);
            }
            //属性
            int idx = 0;
            // All imbued effects share the single 附魔 row, so a later one overwrites an earlier
            // one. The others fill 属性1, 属性2 and so on in order. The reroll marker compares the
            // position in the full Effects list, imbued entries included, with XilianIndex.
            for (int j = 0; j < ei.Effects.Count; j++)
            {
                if (ei.Effects[j].Imbued)//是魔法
                {
                    Transform tempTf = tr2.Find("附魔");
                    ExtensionText.SetTextContent(tempTf.GetComponent<Text>(), GetAttrName(ei.Effects[j].ID));
                    tempTf.Find("num").GetComponent<Text>().text = "+"+((int)Math.Round(ei.Effects[j].Value)).ToString();
                    tempTf.gameObject.SetActive(true);
                }
                else
                {
                    idx++;
                    Transform tempTf = tr2.Find("属性" + idx.ToString());
                    ExtensionText.SetTextContent(tempTf.GetComponent<Text>(), GetAttrName(ei.Effects[j].ID));
                    tempTf.Find("num").GetComponent<Text>().text = "+" + ((int)Math.Round(ei.Effects[j].Value)).ToString();
                    tempTf.gameObject.SetActive(true);
                    //可洗炼的属性，添加标记
                    if (j == ei.XilianIndex)
                    {
                        tempTf.Find("标记").gameObject.SetActive(true);
                    }
                    else
                    {
                        tempTf.Find("标记").gameObject.SetActive(false);
                    }
                }
            }

            //附带属性
            if (e.espeff.Count > 0)
            {
                Transform tempTf = tr2.Find("附带");
                ExtensionText.SetTextContent(tempTf.GetComponent<Text>(), e.especially);
                tempTf.gameObject.SetActive(true);
            }

            // The suit's bonus tiers unlock at 2, 4 and 5 equipped pieces and use the
            // '|'-separated parts of des in order. A reached tier gets one colour and an unreached
            // tier another. For example, a 4-piece suit with 3 pieces worn highlights tier one,
            // greys out tier two, and shows no tier three row.
            int suitid = GetSuitIdByEquip(ei.ID);
            if (suitid != 0)
            {
                SuitsStruct ss = Parser.GetSuit(suitid.ToString());
                int count = SuitOnBody(ss.condition);
                Transform tempTf = tr2.Find("套装");
                tempTf.gameObject.SetActive(true);
                ExtensionText.SetTextContent(tempTf.GetComponent<Text>(), ss.suitname);
                tempTf.Find("num").GetComponent<Text>().text = string.Format("{0}/{1}", count.ToString(), ss.condition.Count.ToString());
                string[] descs = ss.des.Split('|');
                tempTf = tr2.Find("套装1");
                tempTf.gameObject.SetActive(true);
                tempTf.Find("num").gameObject.SetActive(false);
                Text tx = tempTf.GetComponent<Text>();
                if (count >= 2)
                {
                    ExtensionText.SetTextContent(tx, descs[0], (s) => { s = string.Format("<color=#A700BFFF>{0}</color>", s); return s; });
                }
                else
                {
                    ExtensionText.SetTextContent(tx, descs[0], (s) => { s = string.Format("<color=#8A8A8AFF>{0}</color>", s); return s; });
                }
                if (ss.condition.Count >= 4)
                {
                    tempTf = tr2.Find("套装2");
                    tempTf.gameObject.SetActive(true);
                    tempTf.Find("num").gameObject.SetActive(false);
                    tx = tempTf.GetComponent<Text>();
                    if (count >= 4)
                    {
                        ExtensionText.SetTextContent(tx, descs[1], (s) => { s = string.Format("<color=#A700BFFF>{0}</color>", s); return s; });
                    }
                    else
                    {
                        ExtensionText.SetTextContent(tx, descs[1], (s) => { s = string.Format("<color=#8A8A8AFF>{0}</color>", s); return s; });
                    }
                }
                if (ss.condition.Count >= 5)
                {
                    tempTf = tr2.Find("套装3");
                    tempTf.gameObject.SetActive(true);
                    tempTf.Find("num").gameObject.SetActive(false);
                    tx = tempTf.GetComponent<Text>();
                    if (count >= 5)
                    {
                        ExtensionText.SetTextContent(tx, descs[2], (s) => { s = string.Format("<color=#A700BFFF>{0}</color>", s); return s; });
                    }
                    else
                    {
                        ExtensionText.SetTextContent(tx, descs[2], (s) => { s = string.Format("<color=#8A8A8AFF>{0}</color>", s); return s; });
                    }
                }
            }
            if (!string.IsNullOrEmpty(e.des))
            {
                Transform desItem = tr2.Find("desc");
                ExtensionText.SetTextContent(desItem.GetComponent<Text>(), e.des);
                desItem.gameObject.SetActive(true);
            }
        }
        tr.gameObject.SetActive(true);
    }

    //角色提升
    public void AddLevel(int add = 1)
    {
        GameData.Instance().Level += add;
        this.Data.Build();
        CalcCharacterFight();
        double v = Instance().Data.Life - Instance().Data.CurLife;
        Instance().Data.ChangeLife(v);
        v = Instance().Data.Mana - Instance().Data.CurMana;
        Instance().Data.ChangeMana(v);
        Instance().Data.AttrPoint += add * 3;
        EventKit.Broadcast<int>("Level_Up", add);
    }

    /// <summary>
    /// Zero is a no-op with no sound or event. A negative value deducts through the same path.
    /// </summary>
    public void AddGold(int add)
    {
        if (add == 0)
            return;
        GameData.Instance().Gold += add;
        var sm = AppFacade.me.GetManager<SoundManager>("SoundManager");
        SoundManager.Play("Sfx/UI/金币钻石增加减少");
        EventKit.Broadcast<int>("Gold_Add", add);
    }

    public void AddGem(int add)
    {
        if (add == 0)
            return;
        GameData.Instance().Gem += add;
        var sm = AppFacade.me.GetManager<SoundManager>("SoundManager");
        SoundManager.Play("Sfx/UI/金币钻石增加减少");
        EventKit.Broadcast<int>("Gem_Add", add);
    }

    public void AddAchievementScore(int add)
    {
        GameData.Instance().achievementScore += add;
    }

    public bool IsItemExist(int key)
    {
        int count = 0;
        foreach (Item item in Instance().Items)
        {
            if (item.ID == key)
            {
                count += item.StackSize;
            }
        }
        return count > 0;
    }
    /// <summary>
    /// 获取物品数目
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public int GetItemCount(int id)
    {
        int count = 0;
        foreach (Item item in Instance().Items)
        {
            if (item.ID == id)
            {
                count += item.StackSize;
            }
        }
        return count;
    }

    /// <summary>
    /// The threshold is looked up for the level held before the gain. While Exp reaches the current
    /// threshold, the code levels up one at a time and subtracts that threshold. For example, if
    /// level 1 needs 100 and level 2 needs 200, then 90 plus 150 gives level 2 with 140 left. A
    /// threshold of 0 ends the loop, which acts as a level cap.
    /// </summary>
    public void AddExp(int add)
    {
        if (add == 0)
            return;
        HeroExpStruct herolv = Parser.GetHeroExp(Instance().Level.ToString());
        GameData.Instance().Exp += add;
        int ext = herolv.exp;
        while (GameData.Instance().Exp >= ext && ext != 0)
        {
            AddLevel();
            GameData.Instance().Exp -= ext;

            HeroExpStruct hero2 = Parser.GetHeroExp(GameData.Instance().Level.ToString());
            ext = hero2.exp;
        }
        EventKit.Broadcast("Exp_Change");
    }

    /// <summary>
    /// The fight rating is a weighted sum of the static instance's role stats. For example, 10
    /// armor adds 50 and 20 minimum attack adds 40. The broadcast carries the full double, while
    /// the return value is truncated to an int.
    /// </summary>
    public int CalcCharacterFight()
    {
        double fighting = 0d;
        fighting += _data.Data.AntiCold * 6;
        fighting += _data.Data.AntiFire * 6;
        fighting += _data.Data.AntiLight * 6;
        fighting += _data.Data.AntiPoison * 6;
        fighting += _data.Data.Armor * 5;
        fighting += _data.Data.Attack[0] * 2;
        fighting += _data.Data.Attack[1] * 1;
        fighting += _data.Data.Cold * 6;
        fighting += _data.Data.Critical * 90;
        fighting += _data.Data.Dodge * 72;
        fighting += _data.Data.ExtraExp * 15;
        fighting += _data.Data.ExtraGold * 15;
        fighting += _data.Data.Life * 1;
        fighting += _data.Data.LifeRegen * 23;
        fighting += _data.Data.Light * 6;
        fighting += _data.Data.Luck * 20;
        fighting += _data.Data.Mana * 7;
        fighting += _data.Data.ManaRegen * 60;
        fighting += _data.Data.Noarmor * 4;
        fighting += _data.Data.Poison * 6;
        fighting += _data.Data.Power * 8;
        //更新战斗力显示
        EventKit.Broadcast<double>("Change_Power", fighting);
        return (int)fighting;
    }

    /// <summary>
    /// Creates and stores a zeroed entry for an unknown key. Callers therefore always get the
    /// stored object and can update it in place.
    /// </summary>
    public AchievementInfo GetAchievementInfo(string key)
    {
        AchievementInfo temp = null;
        Instance().achievementStatus.TryGetValue(key, out temp);
        //jindu为空
        if (temp == null)
        {
            temp = new AchievementInfo();
            temp.key = key;
            temp.flag = 0;
            temp.count = 0;
            Instance().achievementStatus.Add(key, temp);
        }
        return temp;
    }
    /// <summary>
    /// 检查套装
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public int GetSuitIdByEquip(int id)
    {
        int retVal = 0;
        if (id > 1000)
        {
            EquipmentStruct ei = Parser.GetEquipment(id.ToString());
            //5品质装备可以加入套装
            if (ei.quality == 5)
            {
                var suits = Parser.GetSuits();
                foreach (var kv in suits.dic)
                {
                    var info = kv.Value as SuitsStruct;
                    if (info.condition.Contains(id))
                    {
                        retVal = info.key;
                        break;
                    }
                }
            }
        }
        return retVal;
    }
}
