using System;
using System.Collections.Generic;

public class BaseStruct
{
}

public class BaseStructs
{
    public Dictionary<string, BaseStruct> dic;

    public BaseStruct GetValue(string key)
    {
        BaseStruct value;
        dic.TryGetValue(key, out value);
        return value;
    }
}

public class EquipmentStructs : BaseStructs
{
    //value(档次)在vals中且通过filter的装备,按表中顺序
    public List<EquipmentStruct> GetEquipsByVals(List<int> vals, Func<EquipmentStruct, bool> filter)
    {
        List<EquipmentStruct> list = new List<EquipmentStruct>();
        foreach (BaseStruct bs in dic.Values)
        {
            EquipmentStruct es = bs as EquipmentStruct;
            if (vals.Contains(es.value) && filter(es))
            {
                list.Add(es);
            }
        }
        return list;
    }
}

public class SuitsStructs : BaseStructs
{
}

public class HeroStruct : BaseStruct
{
    //每项为[1级数值, 每级成长];attack为[最小, 最大, 最小成长, 最大成长]
    public List<double> health;
    public List<double> mana;
    public List<double> power;
    public List<double> attack;
    public List<double> armor;
    public List<double> critical;
    public List<double> noarmor;
    public List<double> dodge;
    public List<double> luck;
    public List<double> healthadd;
    public List<double> manaadd;
    public List<double> goldadd;
    public List<double> expadd;
    public List<double> fire;
    public List<double> cold;
    public List<double> lightning;
    public List<double> poison;
    public List<double> fireres;
    public List<double> coldres;
    public List<double> lightningres;
    public List<double> poisonres;
}

public class DropStruct : BaseStruct
{
    //宝箱:[装备value, 品质1~5的权重]
    public List<List<int>> commonchest;
    public List<List<int>> goldchest;
    public List<List<int>> gemchest;
    public List<int> statue;
    public List<int> jar;
    //精英怪:[装备value, 品质1~5的权重]
    public List<List<int>> elitemon;
    //普通怪:[装备/道具/材料的权重, 装备value, 品质1~5的权重, 道具]
    public List<List<int>> mondrop;
}

public class EquipmentStruct : BaseStruct
{
    public int key;
    public string name;
    public string pic;
    public int part;
    public int quality;
    public int value;
    public double health;
    public double armor;
    public double speed;
    public List<double> attack;
    public int bonusnum;
    public List<double> certain;
    public List<double> random;
    public List<double> espeff;
    public string especially;
    public string des;
    public double price;
}

public class EquipmentRandomStruct : BaseStruct
{
    //value为1~20的装备 该属性的[最小, 最大]
    public List<double> e1;
    public List<double> e2;
    public List<double> e3;
    public List<double> e4;
    public List<double> e5;
    public List<double> e6;
    public List<double> e7;
    public List<double> e8;
    public List<double> e9;
    public List<double> e10;
    public List<double> e11;
    public List<double> e12;
    public List<double> e13;
    public List<double> e14;
    public List<double> e15;
    public List<double> e16;
    public List<double> e17;
    public List<double> e18;
    public List<double> e19;
    public List<double> e20;
}

public class HeroExpStruct : BaseStruct
{
    public int exp;
}

public class ItemStruct : BaseStruct
{
    public string name;
    public string pic;
    public string des;
    public double price;
}

public class MonsterStruct : BaseStruct
{
    public int key;
    public string name;
    public string model;
    public int elite;
    public int health;
    public int armor;
    public double speed;
    public List<int> attack;
    public int fire;
    public int cold;
    public int lightning;
    public int poison;
    public int fireres;
    public int coldres;
    public int lightningres;
    public int poisonres;
    public int weakness;
    public int gold;
    public int exp;
    public int material;
}

public class SceneStruct : BaseStruct
{
    //宝箱种类1~n的权重;[怪物id, 权重, 怪物id, 权重, ...]
    public List<double> casepro;
    public List<double> monspro;
}

public class EnchantingStruct : BaseStruct
{
    public int key;
    public List<int> cost;
    public List<int> cost2;
    public double pro;
    public double atttribute1;
    public List<double> effect1;
    public double atttribute2;
    public List<double> effect2;
}

public class SkillStruct : BaseStruct
{
    public string name;
    public string des;
    public string pic;
    public string skillname;
    public int mode;
    public int level;
    public List<double> effect;
    public List<double> cost;
}

public class StrengthenStruct : BaseStruct
{
    //value为1~20的装备 强化1~10级的加成
    public List<double> e1;
    public List<double> e2;
    public List<double> e3;
    public List<double> e4;
    public List<double> e5;
    public List<double> e6;
    public List<double> e7;
    public List<double> e8;
    public List<double> e9;
    public List<double> e10;
    public List<double> e11;
    public List<double> e12;
    public List<double> e13;
    public List<double> e14;
    public List<double> e15;
    public List<double> e16;
    public List<double> e17;
    public List<double> e18;
    public List<double> e19;
    public List<double> e20;
}

public class ShopStruct : BaseStruct
{
    //装备id;价格[价格类型, 最小, 最大]
    public List<int> e1;
    public List<int> e2;
    public List<int> e3;
    public List<int> p1;
    public List<int> p2;
    public List<int> p3;
}

public class BossStruct : BaseStruct
{
    public int key;
    public string name;
    public string model;
    public int health;
    public int armor;
    public double speed;
    public List<int> attack;
    public int fire;
    public int cold;
    public int lightning;
    public int poison;
    public int fireres;
    public int coldres;
    public int lightningres;
    public int poisonres;
    public int weakness;
    public int gold;
    public int exp;
    public List<double> effect;
    public List<List<int>> drop;
}

public class TaskStruct : BaseStruct
{
    //km,enhance,enchant:[id..., 数量];oc,oj,os:[起始层, 结束层, 数量]
    public List<int> km;
    public List<int> oc;
    public List<int> oj;
    public List<int> os;
    public List<int> enhance;
    public List<int> enchant;
    public string kmdes;
    public string ocdes;
    public string ojdes;
    public string osdes;
    public string enhancedes;
    public string enchantdes;
    //奖励:[11, 钻石, 10, 金币]
    public List<int> kmrewards;
    public List<int> ocrewards;
    public List<int> ojrewards;
    public List<int> osrewards;
    public List<int> ehrewards;
    public List<int> ecrewards;
}

public class AchievementStruct : BaseStruct
{
    public string name;
    public string des;
    public int effect;
    //[0, 积分, 11, 钻石]
    public List<int> rewards;
}

public class StrCostStruct : BaseStruct
{
    //从0~9级强化的[价格类型, 花费]
    public List<int> s1;
    public List<int> s2;
    public List<int> s3;
    public List<int> s4;
    public List<int> s5;
    public List<int> s6;
    public List<int> s7;
    public List<int> s8;
    public List<int> s9;
    public List<int> s10;
}

public class SuitsStruct : BaseStruct
{
    public int key;
    public string suitname;
    public string des;
    public List<int> condition;
    public List<double> effect2;
    public List<double> effect4;
    public List<double> effect5;
}
