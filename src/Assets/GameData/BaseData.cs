/*
 * Defines the game's saved item, equipment and hero stat records, and the rules that roll, grow
 * and total them. EquipItem builds each piece from the parsed equipment table: fixed base stats go
 * into Origins, rolled bonuses go into Effects, and a combat score goes into Fighting.
 * Strengthening, rerolling and enchanting change those lists, and the first two then rebuild the
 * shared hero data through GameData.Instance().Data.Build(). RoleData.Build starts the hero from
 * table stats scaled by level and lets each worn piece add its props through Render. It then
 * applies attribute points, active skills, set bonuses and a flat attack multiplier, and finally
 * settles current life and mana.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using torveNia;

/// <summary>
/// Common fields for anything held in the inventory; equipment constructed by id sets Stackable
/// false and StackSize 1, and marks NewGet true.
/// </summary>
[System.Serializable]
public class Item
{
    public int ID;
    public string Name;
    public bool Stackable;
    public int StackSize;
    public bool NewGet;
}

/// <summary>
/// One stat on a piece of equipment, with ID selecting which role stat Render and CalcEquipFight
/// apply it to. Imbued marks the slot written by Imbue, which Strong skips when it grows effects.
/// </summary>
[System.Serializable]
public class EquipProp
{
    public int ID;
    public double Value;
    public bool Imbued;
}

[System.Serializable]
public class EquipItem : Item
{
    /// <summary>
    /// Prototypes for the ids that have their own subclass. Building them in the static constructor
    /// runs each one's table lookups and random rolls when the type is first used.
    /// </summary>
    static Dictionary<int, EquipItem> protos;
    static EquipItem()
    {
        protos = new Dictionary<int, EquipItem>();
        protos.Add(1831, new Equip1831());
        protos.Add(2331, new Equip2331());
        protos.Add(2537, new Equip2537());
        protos.Add(2629, new Equip2629());
        protos.Add(2632, new Equip2632());
        protos.Add(2729, new Equip2729());
        protos.Add(2834, new Equip2834());
        protos.Add(2931, new Equip2931());
    }

    /// <summary>
    /// CreateEquip never returns a prototype itself. Clone constructs a new object, so every call
    /// yields fresh origins and freshly rolled effects. Ids without a prototype get a plain
    /// EquipItem built the same way.
    /// </summary>
    public static EquipItem CreateEquip(int id)
    {
        EquipItem equip;
        if (protos.TryGetValue(id, out equip))
            return equip.Clone();
        return new EquipItem(id);
    }

    /// <summary>
    /// Strengthening level; Strong raises it by one per success, and Deft replays growth for levels
    /// 1..Level.
    /// </summary>
    public int Level;
    /// <summary>
    /// Base stats copied from the equipment table (ids 24, 25, 999, 9, 10), grown by Strong through
    /// AddOrigin.
    /// </summary>
    public List<EquipProp> Origins = new List<EquipProp>();
    /// <summary>
    /// Rolled bonus stats with ids 1..23, plus at most one slot that Imbue adds and then keeps
    /// rewriting.
    /// </summary>
    public List<EquipProp> Effects = new List<EquipProp>();
    public int XilianIndex;
    public int XilianCount;
    /// <summary>
    /// Combat score; CalcEquipFight adds to the current value, so it starts at 0.0 before RandomAll
    /// fills it.
    /// </summary>
    public double Fighting;

    /// <summary>
    /// Leaves every field at its default and does no table lookup or rolling.
    /// </summary>
    public EquipItem() {

    }

    /// <summary>
    /// The order matters: GenerateOrigins must run before RandomAll, because RandomAll ends by
    /// scoring both Origins and Effects into Fighting.
    /// </summary>
    protected EquipItem(int id)
    {
        ID = id;
        Stackable = false;
        StackSize = 1;
        Level = 0;
        Fighting = 0.0;
        NewGet = true;
        XilianIndex = -1;
        XilianCount = 0;
        GenerateOrigins();
        RandomAll();
    }

    /// <summary>
    /// Subclasses override this to return their own type; each path builds a new, freshly rolled
    /// item instead of copying this one.
    /// </summary>
    public virtual EquipItem Clone()
    {
        return new EquipItem(this.ID);
    }

    /// <summary>
    /// Merges growth into an existing origin with the same id, or appends a new one. Either way the
    /// stored value is rounded. For example, an existing 12 plus 3.6 becomes Math.Round(15.6) = 16.
    /// </summary>
    void AddOrigin(int id, double val)
    {
        for (var i = 0; i < Origins.Count; ++i)
        {
            var prop = Origins[i];
            if (prop.ID == id)
            {
                prop.Value = Math.Round(prop.Value + val);
                Debug.LogFormat("------ 增加固有属性id:{0} {1}->{2}", id, val, prop.Value);
                return;
            }
        }
        var newProp = new EquipProp();
        newProp.ID = id;
        newProp.Value = Math.Round(val);
        Origins.Add(newProp);
    }
    
    /// <summary>
    /// Only positive health, armor and speed create entries, and attack is read only when the table
    /// gives exactly two values. Values are stored unrounded, as the table gives them.
    /// </summary>
    void GenerateOrigins()
    {
        EquipmentStruct equip = Parser.GetEquipment(ID.ToString());
        if (equip.health > 0.0)
        {
            var prop = new EquipProp();
            prop.ID = 24;
            prop.Value = equip.health;
            Origins.Add(prop);
        }
        if (equip.armor > 0.0)
        {
            var prop = new EquipProp();
            prop.ID = 25;
            prop.Value = equip.armor;
            Origins.Add(prop);
        }
        if (equip.speed > 0.0)
        {
            var prop = new EquipProp();
            prop.ID = 999;
            prop.Value = equip.speed;
            Origins.Add(prop);
        }
        if (equip.attack.Count == 2)
        {
            {
                var prop = new EquipProp();
                prop.ID = 9;
                prop.Value = equip.attack[0];
                Origins.Add(prop);
            }
            {
                var prop = new EquipProp();
                prop.ID = 10;
                prop.Value = equip.attack[1];
                Origins.Add(prop);
            }
        }
    }

    /// <summary>
    /// Rolls Effects from the table row. First one effect is added for each id in certain, then the
    /// remaining count up to bonusnum is drawn from random, each roll scaled by the item's quality
    /// (equip.value).
    /// </summary>
    public void RandomAll()
    {
        EquipmentStruct equip = Parser.GetEquipment(ID.ToString());
        if (equip == null)
        {
            Debug.LogErrorFormat("无法查找到装备{0}的属性.", ID);
        }
        int quality = equip.value;
        int effectNum = equip.bonusnum;
        if (effectNum > 0)
        {
            var index = 0;
            // A certain id with no random-table row adds nothing but still counts toward bonusnum,
            // because index advances anyway.
            for (; index < equip.certain.Count; ++index)
            {
                var propKey = (int)equip.certain[index];
                EquipmentRandomStruct propStru = Parser.GetEquipRandom(propKey.ToString());
                if (propStru != null)
                {
                    double val = PropByQuality(quality, propStru);
                    AddEffect(propKey, val);
                }
            }
            // For example, bonusnum 4 with two certain ids leaves 2 effects to draw at random.
            effectNum -= index;
            if (effectNum > 0)
            {
                var random = equip.random;
                // A random list of just [0] stands for every id from 1 to 23.
                if (random.Count == 1 && random[0] == 0.0)
                {
                    random = new List<double>();
                    for(var i = 0; i < 23; ++i)
                        random.Add(i + 1);
                }
                // If fewer candidates exist than are needed, the method returns here and Fighting
                // is not computed for this call.
                if (random.Count < effectNum)
                {
                    Debug.LogErrorFormat("配置表中配置的装备{0},具有属性{1}个，实际却只有{2}个可随机的。", ID, equip.bonusnum, random.Count);
                    return;
                }
                // Shuffling and then taking the first effectNum entries picks distinct positions,
                // so an id repeats only if the list itself repeats it.
                GameUtil.Shuffle<double>(random);
                for (int i = 0; i < effectNum; ++i)
                {
                    var propKey = (int)random[i];
                    EquipmentRandomStruct propStru = Parser.GetEquipRandom(propKey.ToString());
                    if (propStru != null)
                    {
                        double val = PropByQuality(quality, propStru);
                        AddEffect(propKey, val);
                    }
                }
            }
        }
        Fighting = CalcEquipFight();
    }

    /// <summary>
    /// Effects are always stored rounded; Imbue passes true to mark its slot.
    /// </summary>
    void AddEffect(int id, double val, bool _isImbue = false)
    {
        var props = new EquipProp();
        props.ID = id;
        props.Value = Math.Round(val);
        props.Imbued = _isImbue;
        Effects.Add(props);
    }

    /// <summary>
    /// Quality 1..20 selects the matching e1..e20 column, and any other quality yields 0.0 without
    /// touching the row. The column's first two entries are the bounds handed to GameUtil.Random.
    /// </summary>
    double PropByQuality(int quality, EquipmentRandomStruct er)
    {
        List<double> values = null;
        switch (quality)
        {
            case 1:
                values = er.e1;
                break;
            case 2:
                values = er.e2;
                break;
            case 3:
                values = er.e3;
                break;
            case 4:
                values = er.e4;
                break;
            case 5:
                values = er.e5;
                break;
            case 6:
                values = er.e6;
                break;
            case 7:
                values = er.e7;
                break;
            case 8:
                values = er.e8;
                break;
            case 9:
                values = er.e9;
                break;
            case 10:
                values = er.e10;
                break;
            case 11:
                values = er.e11;
                break;
            case 12:
                values = er.e12;
                break;
            case 13:
                values = er.e13;
                break;
            case 14:
                values = er.e14;
                break;
            case 15:
                values = er.e15;
                break;
            case 16:
                values = er.e16;
                break;
            case 17:
                values = er.e17;
                break;
            case 18:
                values = er.e18;
                break;
            case 19:
                values = er.e19;
                break;
            case 20:
                values = er.e20;
                break;
            default:
                return 0.0;
        }
        return GameUtil.Random(values[0], values[1]);
    }

    public bool RandomOne(int _idx)
    {
        if (_idx < 0 || _idx >= this.Effects.Count)
            return false;
        return true;
    }

    /// <summary>
    /// Adds this piece's stats onto a role that Build has already reset. Origin 999 overwrites
    /// Speed instead of adding, so the last speed-bearing piece processed sets it.
    /// </summary>
    public void Render(RoleData _role)
    {
        foreach (var prop in Origins)
        {
            switch (prop.ID)
            {
                case 24:
                    _role.Life += prop.Value;
                    break;
                case 25:
                    _role.Armor += prop.Value;
                    break;
                case 9:
                    _role.Attack[0] += prop.Value;
                    break;
                case 10:
                    _role.Attack[1] += prop.Value;
                    break;
                case 999:
                    _role.Speed = prop.Value;
                    break;
                default:
                    break;
            }
        }
        // Effect ids 1..23 map one-to-one to role stats, except 1, which raises both attack
        // entries; any other id is logged as unknown and ignored.
        for (var i = 0; i < Effects.Count; ++i)
        {
            var eff = Effects[i];
            switch (eff.ID)
            {
                case 1:
                    {
                        _role.Attack[0] += eff.Value;
                        _role.Attack[1] += eff.Value;
                        break;
                    }
                case 2:
                    {
                        _role.Noarmor += eff.Value;
                        break;
                    }
                case 3:
                    {
                        _role.Critical += eff.Value;
                        break;
                    }
                case 4:
                    {
                        _role.Dodge += eff.Value;
                        break;
                    }
                case 5:
                    {
                        _role.Life += eff.Value;
                        break;
                    }
                case 6:
                    {
                        _role.Armor += eff.Value;
                        break;
                    }
                case 7:
                    {
                        _role.Mana += eff.Value;
                        break;
                    }
                case 8:
                    {
                        _role.Power += eff.Value;
                        break;
                    }
                case 9:
                    {
                        _role.Attack[0] += eff.Value;
                        break;
                    }
                case 10:
                    {
                        _role.Attack[1] += eff.Value;
                        break;
                    }
                case 11:
                    {
                        _role.Luck += eff.Value;
                        break;
                    }
                case 12:
                    {
                        _role.LifeRegen += eff.Value;
                        break;
                    }
                case 13:
                    {
                        _role.ManaRegen += eff.Value;
                        break;
                    }
                case 14:
                    {
                        _role.ExtraGold += eff.Value;
                        break;
                    }
                case 15:
                    {
                        _role.ExtraExp += eff.Value;
                        break;
                    }
                case 16:
                    {
                        _role.Fire += eff.Value;
                        break;
                    }
                case 17:
                    {
                        _role.Cold += eff.Value;
                        break;
                    }
                case 18:
                    {
                        _role.Light += eff.Value;
                        break;
                    }
                case 19:
                    {
                        _role.Poison += eff.Value;
                        break;
                    }
                case 20:
                    {
                        _role.AntiFire += eff.Value;
                        break;
                    }
                case 21:
                    {
                        _role.AntiCold += eff.Value;
                        break;
                    }
                case 22:
                    {
                        _role.AntiLight += eff.Value;
                        break;
                    }
                case 23:
                    {
                        _role.AntiPoison += eff.Value;
                        break;
                    }
                default:
                    Debug.LogErrorFormat("装备上未知的属性key:{0}", eff.ID);
                    break;
            }//switch
        }//for
    }

    /// <summary>
    /// Weights each stat and adds the total onto the current Fighting. For example, an armor origin
    /// of 10 adds 50, and a critical effect of 2 adds 180. Ids not listed contribute nothing,
    /// including origin 999.
    /// </summary>
    public double CalcEquipFight()
    {
        for (var i = 0; i < Origins.Count; ++i)
        {
            switch (Origins[i].ID)
            {
                case 24:
                    {
                        this.Fighting += Origins[i].Value;
                        break;
                    }
                case 25:
                    {
                        this.Fighting += Origins[i].Value * 5;
                        break;
                    }
                case 9:
                    {
                        this.Fighting += Origins[i].Value * 2;
                        break;
                    }
                case 10:
                    {
                        this.Fighting += Origins[i].Value * 1;
                        break;
                    }
                default:
                    break;
            }
        }
        for (var i = 0; i < Effects.Count; ++i)
        {
            switch (Effects[i].ID)
            {
                case 1:
                    {
                        this.Fighting += Effects[i].Value * 3;
                        break;
                    }
                case 2:
                    {
                        this.Fighting += Effects[i].Value * 4;
                        break;
                    }
                case 3:
                    {
                        this.Fighting += Effects[i].Value * 90;
                        break;
                    }
                case 4:
                    {
                        this.Fighting += Effects[i].Value * 72;
                        break;
                    }
                case 5:
                    {
                        this.Fighting += Effects[i].Value;
                        break;
                    }
                case 6:
                    {
                        this.Fighting += Effects[i].Value * 5;
                        break;
                    }
                case 7:
                    {
                        this.Fighting += Effects[i].Value * 7;
                        break;
                    }
                case 8:
                    {
                        this.Fighting += Effects[i].Value * 8;
                        break;
                    }
                case 9:
                    {
                        this.Fighting += Effects[i].Value * 2;
                        break;
                    }
                case 10:
                    {
                        this.Fighting += Effects[i].Value * 1;
                        break;
                    }
                case 11:
                    {
                        this.Fighting += Effects[i].Value * 20;
                        break;
                    }
                case 12:
                    {
                        this.Fighting += Effects[i].Value * 23;
                        break;
                    }
                case 13:
                    {
                        this.Fighting += Effects[i].Value * 60;
                        break;
                    }
                case 14:
                    {
                        this.Fighting += Effects[i].Value * 15;
                        break;
                    }
                case 15:
                    {
                        this.Fighting += Effects[i].Value * 15;
                        break;
                    }
                // All four elemental damage and four resistance effects share weight 6.
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                    {
                        this.Fighting += Effects[i].Value * 6;
                        break;
                    }
                default:
                    break;
            }
        }
        return Fighting;
    }

    /// <summary>
    /// Returns the strengthen growth for a quality column (value 1..20) at a level, reading entry
    /// level-1. For example, level 3 reads index 2. A level of 0 or below returns 0.0, and an
    /// unknown quality returns 0.
    /// </summary>
    double GetStrenth(StrengthenStruct ss, int value, int level)
    {
        if (level <= 0)
            return 0.0;
        switch (value)
        {
            case 1:
                return ss.e1[level - 1];
            case 2:
                return ss.e2[level - 1];
            case 3:
                return ss.e3[level - 1];
            case 4:
                return ss.e4[level - 1];
            case 5:
                return ss.e5[level - 1];
            case 6:
                return ss.e6[level - 1];
            case 7:
                return ss.e7[level - 1];
            case 8:
                return ss.e8[level - 1];
            case 9:
                return ss.e9[level - 1];
            case 10:
                return ss.e10[level - 1];
            case 11:
                return ss.e11[level - 1];
            case 12:
                return ss.e12[level - 1];
            case 13:
                return ss.e13[level - 1];
            case 14:
                return ss.e14[level - 1];
            case 15:
                return ss.e15[level - 1];
            case 16:
                return ss.e16[level - 1];
            case 17:
                return ss.e17[level - 1];
            case 18:
                return ss.e18[level - 1];
            case 19:
                return ss.e19[level - 1];
            case 20:
                return ss.e20[level - 1];
            default:
                return 0;
        }
    }

    /// <summary>
    /// Success chance from 0 to 1. For example, Level 2 with an item of quality 5 fed with a
    /// quality 4 material gives (100 - 10 - 10)/100 = 0.8. A higher-quality material raises the
    /// chance, and the result is capped at 1.
    /// </summary>
    public float StrongRisk(int id)
    {
        EquipmentStruct equip = Parser.GetEquipment(this.ID.ToString());
        EquipmentStruct mat = Parser.GetEquipment(id.ToString());
        float risk = (100 - 5 * Level - 10 * (equip.value - mat.value)) / 100.0f;
        if (risk > 1.0f)
            risk = 1.0f;
        return risk;
    }

    /// <summary>
    /// A single roll against StrongRisk decides success. A failed roll changes nothing and returns
    /// false.
    /// </summary>
    public bool Strong(EquipItem matItem)
    {
        EquipmentStruct cc = Parser.GetEquipment(this.ID.ToString());

        float risk = this.StrongRisk(matItem.ID);
        float r = GameUtil.Random(0.0f, 1.0f);
        if (r < risk)
        {
            // Level rises before the growth lookups, so GetStrenth reads the new level's row.
            Level += 1;
            string sid1 = "30", sid2 = "31";
            // Weapons (part 1) pick their attack growth tables by speed: up to 1.0 uses 26/27, up
            // to 1.25 uses 28/29, and slower uses 30/31. Parts 2..6 grow health and armor through
            // tables 24/25. Other parts add no origin growth.
            switch (cc.part)
            {
                case 1:
                    {
                        if (cc.speed <= 1.0)
                        {
                            sid1 = "26";
                            sid2 = "27";
                        }
                        else if (cc.speed <= 1.25)
                        {
                            sid1 = "28";
                            sid2 = "29";
                        }
                        else
                        {
                            sid1 = "30";
                            sid2 = "31";
                        }
                        StrengthenStruct ss1 = Parser.GetStrengthen(sid1);
                        double addVal1 = GetStrenth(ss1, cc.value, Level);
                        AddOrigin(9, addVal1);
                        StrengthenStruct ss2 = Parser.GetStrengthen(sid2);
                        double addVal2 = GetStrenth(ss2, cc.value, Level);
                        AddOrigin(10, addVal2);
                        break;
                    }
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    {
                        StrengthenStruct ss1 = Parser.GetStrengthen("24");
                        double addVal1 = GetStrenth(ss1, cc.value, Level);
                        AddOrigin(24, addVal1);
                        StrengthenStruct ss2 = Parser.GetStrengthen("25");
                        double addVal2 = GetStrenth(ss2, cc.value, Level);
                        AddOrigin(25, addVal2);
                        break;
                    }
            }//switch
            // Each non-imbued effect grows by the strengthen table matching its own id, which
            // keeps enchanted stats fixed across strengthening.
            for (int i = 0; i < Effects.Count; ++i)
            {
                var prop = Effects[i];
                if (prop.Imbued) continue;
                StrengthenStruct ss = Parser.GetStrengthen(prop.ID.ToString());
                double val = GetStrenth(ss, cc.value, Level);
                prop.Value = Math.Round((prop.Value + val));
            }
            // Rebuilds the hero's totals so the new values take effect, then broadcasts the item
            // id and its new level.
            GameData.Instance().Data.Build();
            EventKit.Broadcast<int, int>("Strong_One_Equipment", ID, Level);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rerolls the effect at index to a random id with a fresh quality-based value. It returns
    /// false only for an out-of-range index or a missing table row. When the random id has no row,
    /// the slot is left unchanged but the rebuild and broadcast still run.
    /// </summary>
    public bool Deft(int index)
    {
        if (index < 0 || index >= this.Effects.Count)
            return false;
        EquipmentStruct dd = Parser.GetEquipment(this.ID.ToString());
        if (dd == null)
        {
            Debug.LogErrorFormat("无法查找到装备{0}的属性.", ID);
            return false;
        }
        int quality = dd.value;
        int erID = GameUtil.Random(1, 23);
        EquipmentRandomStruct er = Parser.GetEquipRandom(erID.ToString());
        if (er != null)
        {
            double val = PropByQuality(quality, er);
            EquipProp slc = this.Effects[index];
            slc.ID = erID;
            slc.Value = val;
            Debug.Log("1.洗练值:" + slc.Value + " level:" + this.Level);
            StrengthenStruct ss = Parser.GetStrengthen(erID.ToString());
            // Replays growth for every level already earned, so a rerolled stat matches one that
            // was strengthened from the start. For example, at Level 2 it adds the level 1 and
            // level 2 entries. The value is not rounded, and the slot's Imbued flag is left as it
            // was.
            for (var i = 1; i <= this.Level; ++i)
                slc.Value += GetStrenth(ss, quality, i);
            Debug.Log("2.洗练值:" + slc.Value);
        }

        GameData.Instance().Data.Build();
        EventKit.Broadcast("Deft_One");
        return true;
    }

    /// <summary>
    /// Enchants with the material's table row. Success needs a roll under ee.pro out of 100. A
    /// second 50/50 roll then picks the second attribute and its range over the first.
    /// </summary>
    public bool Imbue(int matId)
    {
        EquipmentStruct dd = Parser.GetEquipment(this.ID.ToString());
        EnchantingStruct ee = Parser.GetEnchanting(matId.ToString());
        if (GameUtil.Random(0.0, 100.0) < ee.pro)
        {
            int attr = (int)ee.atttribute1;
            int val = GameUtil.Random((int)ee.effect1[0], (int)ee.effect1[1]);
            if (GameUtil.Random(0.0, 100.0) < 50.0)
            {
                attr = (int)ee.atttribute2;
                val = GameUtil.Random((int)ee.effect2[0], (int)ee.effect2[1]);
            }
            bool ok = false;
            // Rewrites the first imbued slot if one exists, so repeated enchanting keeps a single
            // imbued effect instead of stacking new ones.
            for (var i = 0; i < Effects.Count; ++i)
            {
                var prop = Effects[i];
                if (prop.Imbued)
                {
                    prop.ID = attr;
                    prop.Value = val;
                    ok = true;
                    break;
                }
            }
            // Unlike Strong and Deft, this does not rebuild the hero; it only broadcasts the item
            // id.
            if(!ok)
                this.AddEffect(attr, val, true);
            EventKit.Broadcast<int>("Enchant_One", ID);
            return true;
        }
        return false;
    }

}

/// <summary>
/// The hero's computed stats, worn equipment, skills and spent attribute points. Build recomputes
/// every stat from scratch, so direct edits to the stat fields last only until the next call.
/// </summary>
[System.Serializable]
public class RoleData
{
    public double Life;
    public double Mana;
    public double Power;

    /// <summary>
    /// Holds two attack entries; Build clears it and re-adds two zeros before filling them.
    /// </summary>
    public List<double> Attack = new List<double>();
    public double Armor;
    public double Critical;
    public double Noarmor;
    public double Dodge;
    public double Luck;
    /// <summary>
    /// Default speed, kept until a worn piece with a speed origin overwrites it in Render.
    /// </summary>
    public double Speed = 1f;

    public double LifeRegen;
    public double ManaRegen;
    public double ExtraGold;
    public double ExtraExp;

    public double Fire;
    public double Cold;
    public double Light;
    public double Poison;

    public double AntiFire;
    public double AntiCold;
    public double AntiLight;
    public double AntiPoison;

    public List<EquipItem> Equips = new List<EquipItem>();
    public SkillData Skills = new SkillData();
    /// <summary>
    /// Attribute id mapped to the number of points spent on it, read by Build.
    /// </summary>
    public Dictionary<int, int> AttrDir = new Dictionary<int, int>();

    public double CurLife;
    public double CurMana;
    public int AttrPoint;
    /// <summary>
    /// Any positive value makes Build multiply both attack entries by 1.2.
    /// </summary>
    public int magicNum;

    /// <summary>
    /// Steps run in a fixed order. Percentage bonuses from points and skills scale the sum of base
    /// and equipment stats. Set bonuses added afterwards are not scaled by them, but the final 1.2
    /// attack factor does scale set attack bonuses.
    /// </summary>
    public void Build()
    {
        this.Attack.Clear();
        this.Attack.Add(0);
        this.Attack.Add(0);
        HeroStruct he = Parser.GetHero("1");
        // Growth uses levels above 1. For example, health [100, 10] at level 5 gives 100 + 10*4 =
        // 140.
        int val = GameData.Instance().Level - 1;
        this.Life = he.health[0] + he.health[1] * val;
        this.Mana = he.mana[0] + he.mana[1] * val;
        this.Power = he.power[0] + he.power[1] * val;
        // Hero attack is a four-entry row: entries 0 and 1 are the two starting values, and
        // entries 2 and 3 are their per-level growth.
        this.Attack[0] = he.attack[0] + he.attack[2] * val;
        this.Attack[1] = he.attack[1] + he.attack[3] * val;
        this.Armor = he.armor[0] + he.armor[1] * val;
        this.Critical = he.critical[0] + he.critical[1] * val;
        this.Noarmor = he.noarmor[0] + he.noarmor[1] * val;
        this.Dodge = he.dodge[0] + he.dodge[1] * val;
        this.Luck = he.luck[0] + he.luck[1] * val;
        this.LifeRegen = he.healthadd[0] + he.healthadd[1] * val;
        this.ManaRegen = he.manaadd[0] + he.manaadd[1] * val;
        this.ExtraGold = he.goldadd[0] + he.goldadd[1] * val;
        this.ExtraExp = he.expadd[0] + he.expadd[1] * val;
        this.Fire = he.fire[0] + he.fire[1] * val;
        this.Cold = he.cold[0] + he.cold[1] * val;
        this.Light = he.lightning[0] + he.lightning[1] * val;
        this.Poison = he.poison[0] + he.poison[1] * val;
        this.AntiFire = he.fireres[0] + he.fireres[1] * val;
        this.AntiCold = he.coldres[0] + he.coldres[1] * val;
        this.AntiLight = he.lightningres[0] + he.lightningres[1] * val;
        this.AntiPoison = he.poisonres[0] + he.poisonres[1] * val;
        // Null slots are skipped.
        for (int i = 0; i < this.Equips.Count; ++i)
        {
            var eq = this.Equips[i];
            if (eq == null) continue;
            eq.Render(this);
        }

        //---------- 属性加点增加的力量
        foreach (var kv in AttrDir)
        {
            // Life, mana, attack, armor and power points multiply. For example, 10 life points
            // turn 1000 into 1000*1.06 = 1060. Critical, dodge and luck points add flat amounts.
            // Unlisted keys do nothing.
            switch (kv.Key)
            {
                //生命
                case 5:
                    this.Life *= (1 + 0.006 * kv.Value);
                    break;
                //魔法
                case 7:
                    this.Mana *= (1 + 0.010 * kv.Value);
                    break;
                //攻击
                case 1:
                    this.Attack[0] *= (1 + 0.005 * kv.Value);
                    this.Attack[1] *= (1 + 0.005 * kv.Value);
                    break;
                //防御
                case 6:
                    this.Armor *= (1 + 0.005 * kv.Value);
                    break;
                //暴击
                case 3:
                    this.Critical += (kv.Value * 0.4);
                    break;
                //闪避
                case 4:
                    this.Dodge += (kv.Value * 0.4);
                    break;
                //力量
                case 8:
                    this.Power *= (1 + 0.007 * kv.Value);
                    break;
                //幸运
                case 11:
                    this.Luck += (0.5 * kv.Value);
                    break;
            }
        }

        //---------- 技能增加的力量
        foreach (var skid in Skills.ActiveSkills)
        {
            // Skill 3 raises the four elemental damage stats by 30%. Skill 7 trades 25% more
            // attack for 25% less armor and resistances.
            if (skid == 3)
            {
                this.Fire *= 1.3;
                this.Cold *= 1.3;
                this.Light *= 1.3;
                this.Poison *= 1.3;
            }
            else if (skid == 7)
            {
                //攻击+25%
                this.Attack[0] *= 1.25;
                this.Attack[1] *= 1.25;
                //防御-25%
                this.Armor *= 0.75;
                //元素抗性-25%
                this.AntiFire *= 0.75;
                this.AntiCold *= 0.75;
                this.AntiLight *= 0.75;
                this.AntiPoison *= 0.75;
            }
        }

        //----------------- 套装
        var suits = GetSuitEquipNum();
        // Only sets 2..5 give a bonus, and each needs at least two counted pieces; set 1 is
        // counted but adds nothing here.
        foreach (var suitId in suits.Keys)
        {
            int num;
            suits.TryGetValue(suitId, out num);
            SuitsStruct r = Parser.GetSuit(suitId.ToString());
            switch (suitId)
            {
                case 2:
                    if (num >= 2) this.Life += r.effect2[0];
                    break;
                case 3:
                    if (num >= 2) this.Power += r.effect2[0];
                    break;
                case 4:
                    if (num >= 2) this.Noarmor += r.effect2[0];
                    break;
                case 5:
                    if (num >= 2) { this.Attack[0] += r.effect2[0]; this.Attack[1] += r.effect2[0]; }
                    break;
            }
        }

        if (this.magicNum > 0)
        {
            this.Attack[0] *= 1.2;
            this.Attack[1] *= 1.2;
        }

        // Outside a dungeon the hero is refilled to full. Inside one, current values are only
        // lowered to fit new maximums, so damage taken persists.
        if (!GameData.Instance().InDugeon)
        {
            this.CurLife = this.Life;
            this.CurMana = this.Mana;
        }
        else
        {
            this.CurLife = this.CurLife > this.Life ? this.Life : this.CurLife;
            this.CurMana = this.CurMana > this.Mana ? this.Mana : this.CurMana;
        }
    }

    /// <summary>
    /// Works on the shared GameData instance rather than on this object. The stored value is
    /// clamped to between 0 and Life. The broadcast carries the requested change, not the amount
    /// actually applied, and the death event fires on every call made while life is at 0.
    /// </summary>
    public void ChangeLife(double add)
    {
        RoleData data = GameData.Instance().Data;
        data.CurLife += add;
        data.CurLife = data.CurLife < 0 ? 0 : data.CurLife;
        data.CurLife = data.CurLife > data.Life ? data.Life : data.CurLife;
        EventKit.Broadcast<double>("Hero_Life_Change", add);
        if (data.CurLife <= 0.0f)
        {
            EventKit.Broadcast("Hero_Dead");
        }
    }

    /// <summary>
    /// Like ChangeLife on the shared instance, clamping mana to between 0 and Mana, with no event
    /// at zero.
    /// </summary>
    public void ChangeMana(double add)
    {
        GameData.Instance().Data.CurMana += add;
        GameData.Instance().Data.CurMana = GameData.Instance().Data.CurMana < 0 ? 0 : GameData.Instance().Data.CurMana;
        GameData.Instance().Data.CurMana = GameData.Instance().Data.CurMana > GameData.Instance().Data.Mana ? GameData.Instance().Data.Mana : GameData.Instance().Data.CurMana;
        EventKit.Broadcast<double>("Hero_Mana_Change", add);
    }

    /// <summary>
    /// True if any worn piece has this id.
    /// </summary>
    public bool IsEquipOnRole(int id)
    {
        bool ok = false;
        foreach (EquipItem eq in this.Equips)
        {
            if (eq.ID == id)
            {
                ok = true;
                break;
            }
        }
        return ok;
    }

    /// <summary>
    /// Counts worn pieces per set 1..5. Each piece counts toward only the first set, in order 1 to
    /// 5, whose condition list contains its id. Sets with no pieces are left out of the result.
    /// </summary>
    public Dictionary<int, int> GetSuitEquipNum()
    {
        var suits = new Dictionary<int, int>();
        SuitsStruct s1 = Parser.GetSuit("1");
        int s1num = 0;

        SuitsStruct s2 = Parser.GetSuit("2");
        int s2num = 0;

        SuitsStruct s3 = Parser.GetSuit("3");
        int s3num = 0;

        SuitsStruct s4 = Parser.GetSuit("4");
        int s4num = 0;

        SuitsStruct s5 = Parser.GetSuit("5");
        int s5num = 0;

        foreach (EquipItem eq in this.Equips)
        {
            int id = eq.ID;
            if (s1.condition.Contains(id))
                s1num++;
            else if (s2.condition.Contains(id))
                s2num++;
            else if (s3.condition.Contains(id))
                s3num++;
            else if (s4.condition.Contains(id))
                s4num++;
            else if (s5.condition.Contains(id))
                s5num++;
        }
        if (s1num > 0) suits.Add(1, s1num);
        if (s2num > 0) suits.Add(2, s2num);
        if (s3num > 0) suits.Add(3, s3num);
        if (s4num > 0) suits.Add(4, s4num);
        if (s5num > 0) suits.Add(5, s5num);
        return suits;
    }

    /// <summary>
    /// Id 0 is logged and reported as absent.
    /// </summary>
    public bool IsSkillOnRole(int id)
    {
        if (id == 0)
        {
            Debugger.LogError("id is zero");
            return false;
        }
        return this.Skills.ActiveSkills.Contains(id);
    }
}

/// <summary>
/// A skill entry with its open state.
/// </summary>
[System.Serializable]
public class SkillItem
{
    public int ID;
    public bool Open;
}

[System.Serializable]
public class SkillData
{
    /// <summary>
    /// Ids of skills in use; Build applies bonuses for ids 3 and 7, and IsSkillOnRole checks this
    /// list.
    /// </summary>
    public List<int> ActiveSkills = new List<int>();
    public List<SkillItem> AllSkills = new List<SkillItem>();
}

#region 装备实例

/// <summary>
/// Each subclass passes its fixed id to the rolling constructor and is registered as a prototype in
/// the static constructor. As a result, CreateEquip returns an instance of this subclass for that
/// id.
/// </summary>
[System.Serializable]
public class Equip1831 : EquipItem
{
    public Equip1831() : base(1831) { }

    /// <summary>
    /// Returns a new, freshly rolled instance of the same subclass.
    /// </summary>
    public override EquipItem Clone()
    {
        return new Equip1831();
    }
}

[System.Serializable]
public class Equip2331 : EquipItem
{
    public Equip2331() : base(2331) { }

    public override EquipItem Clone()
    {
        return new Equip2331();
    }
}

[System.Serializable]
public class Equip2537 : EquipItem
{
    public Equip2537() : base(2537) { }

    public override EquipItem Clone()
    {
        return new Equip2537();
    }
}

[System.Serializable]
public class Equip2629 : EquipItem
{
    public Equip2629() : base(2629) { }

    public override EquipItem Clone()
    {
        return new Equip2629();
    }
}

[System.Serializable]
public class Equip2632 : EquipItem
{
    public Equip2632() : base(2632) { }

    public override EquipItem Clone()
    {
        return new Equip2632();
    }
}

[System.Serializable]
public class Equip2729 : EquipItem
{
    public Equip2729() : base(2729) { }

    public override EquipItem Clone()
    {
        return new Equip2729();
    }
}

[System.Serializable]
public class Equip2834 : EquipItem
{
    public Equip2834() : base(2834) { }

    public override EquipItem Clone()
    {
        return new Equip2834();
    }
}

[System.Serializable]
public class Equip2931 : EquipItem
{
    public Equip2931() : base(2931) { }

    public override EquipItem Clone()
    {
        return new Equip2931();
    }
}

#endregion //装备实例
