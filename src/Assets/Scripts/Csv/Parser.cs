/*
 * Loads game data tables from Unity Resources under "JsonData/" into a static cache, keyed by
 * table name, and loads the "Language" table into a separate translation lookup. Each table is a
 * JSON object whose top-level keys become record ids, and each record is deserialized into its
 * struct type. Init must run before any getter. The getters call TryGetValue and then use the
 * result without a check, so reading a table that was never loaded throws NullReferenceException.
 * Equipment and Suits are stored as their own collection subclasses, which lets GetEquipments and
 * GetSuits return the whole typed collection.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// json转换为c#类对象
/// </summary>
public static class Parser
{
    /// <summary>
    /// Safe to call again for the tables: AddToCache skips names already cached. The translation
    /// table is cleared and reloaded on every call. The names must match the getters' strings
    /// exactly, including case, as in "Heroexp" and "Strcost".
    /// </summary>
    public static void Init()
    {
        AddToCache<HeroStruct>("Hero");
        AddToCache<DropStruct>("Drop");
        AddToCache<EquipmentStruct, EquipmentStructs>("Equipment");
        AddToCache<EquipmentRandomStruct>("Random");
        AddToCache<HeroExpStruct>("Heroexp");
        AddToCache<ItemStruct>("Items");
        AddToCache<MonsterStruct>("Monster");
        AddToCache<SceneStruct>("Scenes");
        AddToCache<EnchantingStruct>("Enchanting");
        AddToCache<SkillStruct>("Skill");
        AddToCache<StrengthenStruct>("Strengthen");
        AddToCache<ShopStruct>("Shop");
        AddToCache<BossStruct>("Boss");
        AddToCache<TaskStruct>("Task");
        AddToCache<AchievementStruct>("Achievement");
        AddToCache<StrCostStruct>("Strcost");
        AddToCache<SuitsStruct, SuitsStructs>("Suits");
        InitTranslateFile();
    }

    /// <summary>
    /// Maps a table name without the "JsonData/" prefix to its records; only the AddToCache
    /// overloads write to it.
    /// </summary>
    private static Dictionary<string, BaseStructs> _cache = new Dictionary<string, BaseStructs>();
    /// <summary>
    /// Maps each top-level key of the Language JSON to its raw JsonData value, which is left
    /// unconverted.
    /// </summary>
    private static Dictionary<string, JsonData> _translates = new Dictionary<string, JsonData>();

    static void InitTranslateFile()
    {
        string fileName = "JsonData/" + "Language";
        // Resources.Load returns null for a missing asset, so a missing file throws here on .text.
        string jsonString = Resources.Load<TextAsset>(fileName).text;

        JsonData allData = JsonMapper.ToObject(jsonString);
        // Clearing first means a second Init replaces the earlier translations instead of mixing
        // old and new.
        _translates.Clear();
        foreach (string key in allData.Keys)
        {
            if (_translates.ContainsKey(key))
            {
                continue;
            }
            _translates.Add(key, allData[key]);
        }
    }

    /// <summary>
    /// 添加struct对象
    /// </summary>
    static void AddToCache<T, TS>(string fileName) where T : BaseStruct, new() where TS : BaseStructs, new()
    {
        // Makes the load run once per table name; a repeated name keeps the first result.
        if (_cache.ContainsKey(fileName))
        {
            return;
        }
        // The bare name is kept as the cache key before the folder prefix is added, so lookups use
        // "Hero" and not "JsonData/Hero".
        string key = fileName;
        fileName = "JsonData/" + fileName;
        string jsonString = Resources.Load<TextAsset>(fileName).text;

        // TS is created instead of the base class, so the cached object can later be cast back to
        // TS; for example, "Equipment" is cast to EquipmentStructs.
        TS baseStructs = new TS();
        baseStructs.dic = new Dictionary<string, BaseStruct>();

        JsonData allData = JsonMapper.ToObject(jsonString);
        foreach (string type in allData.Keys)
        {
            // Each entry is written back to a string so the typed ToObject<T> overload can map
            // that entry's fields onto T.
            string typeJson = JsonMapper.ToJson(allData[type]);
            T t = JsonMapper.ToObject<T>(typeJson);
            // Records are stored as BaseStruct, so each getter casts back to its concrete type
            // with "as".
            baseStructs.dic.Add(type, t);
        }
        // Caching happens only after every entry has parsed; if one throws, the name stays
        // uncached and a later call tries the whole file again.
        _cache.Add(key, baseStructs);
    }

    /// <summary>
    /// 添加struct对象
    /// </summary>
    static void AddToCache<T>(string fileName) where T : BaseStruct, new()
    {
        if (_cache.ContainsKey(fileName))
        {
            return;
        }
        string key = fileName;
        fileName = "JsonData/" + fileName;
        string jsonString = Resources.Load<TextAsset>(fileName).text;

        // A plain BaseStructs is stored, so casting a table loaded here to a collection subclass
        // yields null.
        BaseStructs baseStructs = new BaseStructs();
        baseStructs.dic = new Dictionary<string, BaseStruct>();

        JsonData allData = JsonMapper.ToObject(jsonString);
        foreach (string type in allData.Keys)
        {
            string typeJson = JsonMapper.ToJson(allData[type]);
            T t = JsonMapper.ToObject<T>(typeJson);
            baseStructs.dic.Add(type, t);
        }
        _cache.Add(key, baseStructs);
    }

    /// <summary>
    /// Returns a new list, so changing it leaves the cache untouched. Keys come in the dictionary's
    /// enumeration order. An unknown table name logs an error and returns null.
    /// </summary>
    public static List<string> GetFileAllKeys(string fileName)
    {
        if(!_cache.ContainsKey(fileName)){
            Debug.LogError("GetFileAllKeys出现错误,参数不存在,fileName:" + fileName);
            return null;
        }

        BaseStructs structs;
        _cache.TryGetValue(fileName, out structs);

        List<string> keys = new List<string>();

        foreach (string key in structs.dic.Keys)
        {
            keys.Add(key);
        }
        return keys;
    }

    /// <summary>
    /// A missing key gives null, because TryGetValue sets the out value to its default.
    /// </summary>
    public static JsonData GetTranslate(string key)
    {
        JsonData value;
        _translates.TryGetValue(key, out value);

        return value;
    }

    #region Tool
    /// <summary>
    /// 获取Hero数据
    /// </summary>
    public static HeroStruct GetHero(string key)
    {
        string fileName = "Hero";
        BaseStructs gameitem;
        // If "Hero" was never loaded, gameitem is null and the next line throws. If the stored
        // record isn't a HeroStruct, "as" returns null instead of throwing.
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as HeroStruct;
    }

    /// <summary>
    /// 获取Drop数据
    /// </summary>
    public static DropStruct GetDrop(string key)
    {
        string fileName = "Drop";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as DropStruct;
    }

    /// <summary>
    /// 获取Equipment数据
    /// </summary>
    public static EquipmentStruct GetEquipment(string key)
    {
        string fileName = "Equipment";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as EquipmentStruct;
    }

    public static EquipmentStructs GetEquipments()
    {
        string fileName = "Equipment";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        // Returns the whole collection rather than one record. This works because Init loads
        // "Equipment" through the two-type overload.
        return gameitem as EquipmentStructs;
    }
    /// <summary>
    /// 获取Heroexp数据
    /// </summary>
    public static HeroExpStruct GetHeroExp(string key)
    {
        string fileName = "Heroexp";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as HeroExpStruct;
    }

    /// <summary>
    /// 获取Item数据
    /// </summary>
    public static ItemStruct GetItem(string key)
    {
        // The cache key is "Items", plural, even though the method is named GetItem.
        string fileName = "Items";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as ItemStruct;
    }

    /// <summary>
    /// 道具key是否存在
    /// </summary>
    /// <returns><c>true</c>, if item key exist was ised, <c>false</c> otherwise.</returns>
    /// <param name="key">Key.</param>
    public static bool IsItemKeyExist(string key)
    {
        string fileName = "Items";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        // Reads dic directly instead of going through GetValue, so an unknown key gives false; an
        // unloaded table still throws.
        return gameitem.dic.ContainsKey(key);
    }

    /// <summary>
    /// 获取Monster数据
    /// </summary>
    public static MonsterStruct GetMonster(string key)
    {
        string fileName = "Monster";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as MonsterStruct;
    }

    /// <summary>
    /// 获取Random数据
    /// </summary>
    public static EquipmentRandomStruct GetEquipRandom(string key)
    {
        // The table name "Random" holds EquipmentRandomStruct records.
        string fileName = "Random";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as EquipmentRandomStruct;
    }

    /// <summary>
    /// 获取Scene数据
    /// </summary>
    public static SceneStruct GetScene(string key)
    {
        string fileName = "Scenes";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as SceneStruct;
    }

    /// <summary>
    /// 获取Enchanting数据
    /// </summary>
    public static EnchantingStruct GetEnchanting(string key)
    {
        string fileName = "Enchanting";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as EnchantingStruct;
    }
    /// <summary>
    /// 获取技能表
    /// </summary>
    public static SkillStruct GetSkill(string key)
    {
        string fileName = "Skill";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as SkillStruct;
    }
    /// <summary>
    /// 获取套装表
    /// </summary>
    public static SuitsStruct GetSuit(string key)
    {
        string fileName = "Suits";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as SuitsStruct;
    }
    /// <summary>
    /// 获取Strengthen数据
    /// </summary>
    public static StrengthenStruct GetStrengthen(string key)
    {
        string fileName = "Strengthen";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        return gameitem.GetValue(key) as StrengthenStruct;
    }

    /// <summary>
    /// 获取SuitsStruct数据
    /// </summary>
    public static SuitsStructs GetSuits()
    {
        string fileName = "Suits";
        BaseStructs gameitem;
        _cache.TryGetValue(fileName, out gameitem);
        // Non-null only because Init loads "Suits" with SuitsStructs as the collection type.
        return gameitem as SuitsStructs;
    }

    /// <summary>
    /// 获取shop配置表
    /// </summary>
    /// <returns>The item.</returns>
    /// <param name="key">Key.</param>
    public static ShopStruct GetShopItem(string key)
    {
        string fileName = "Shop";
        BaseStructs baseStructs;
        _cache.TryGetValue(fileName, out baseStructs);
        return baseStructs.GetValue(key) as ShopStruct;
    }
    /// <summary>
    /// 获取成就配置表
    /// </summary>
    public static AchievementStruct GetAchievement(string key)
    {
        string fileName = "Achievement";
        BaseStructs baseStructs;
        _cache.TryGetValue(fileName, out baseStructs);
        return baseStructs.GetValue(key) as AchievementStruct;
    }
    /// <summary>
    /// 获取BOSS技能表
    /// </summary>
    public static BossStruct GetBoss(string key)
    {
        string fileName = "Boss";
        BaseStructs baseStructs;
        _cache.TryGetValue(fileName, out baseStructs);
        return baseStructs.GetValue(key) as BossStruct;
    }

    /// <summary>
    /// 获取任务表数据
    /// </summary>
    public static TaskStruct GetTask(string key)
    {
        string fileName = "Task";
        BaseStructs baseStructs;
        _cache.TryGetValue(fileName, out baseStructs);
        return baseStructs.GetValue(key) as TaskStruct;
    }

    /// <summary>
    /// 获取力量强化Cost
    /// </summary>
    public static StrCostStruct GetStrCost(string key)
    {
        // Lowercase "Strcost" must match the name passed in Init.
        string fileName = "Strcost";
        BaseStructs baseStructs;

        _cache.TryGetValue(fileName, out baseStructs);
        return baseStructs.GetValue(key) as StrCostStruct;
    }
    #endregion
}
