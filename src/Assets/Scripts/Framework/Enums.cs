//宝箱类型 即TreasureBox的Flag,预制体"Maps/箱子n"的n,顺序同Scene表的casepro
public enum TBOX
{
    COMMON = 1,
    GOLD = 2,
    GEM = 3,
    STATUE = 4,
    JAR = 5
}

//Drop表宝箱品质权重的下标(下标i为装备品质i+1)
//金币箱降低普通品质的权重,钻石箱降低高品质的(同BattlePanel精英怪掉落降低下标2)
public enum QUALITY
{
    NORMAL = 0,
    HIGH = 2
}

//Skill表的key
public enum SKILL_ID
{
    BEST_QUALITY_UP = 10
}

//Item表的key
public enum ITEMID
{
    ESCAPE_SCROLL = 53,
    TOWN_SCROLL = 54
}

//主动技能 值为Skill表的key
public enum HeroSkillEnum
{
    嗜血 = 1,
    治疗术 = 2,
    猛击 = 4,
    剑盾猛攻 = 6,
    狂暴 = 9,
    奥数冲击 = 11,
    嗜魔 = 12,
    能量护盾 = 16,
    无情突袭 = 17,
    魔法武器 = 18
}

//值为Boss表的key
public enum BossType
{
    巨蟹领主 = 90001,
    自然女神 = 90002,
    娜迦女士 = 90003,
    千面人偶 = 90004,
    混沌邪神 = 90005
}
