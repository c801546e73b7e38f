// The game's enums, with the values of its tables.

/// <summary>The chest kinds: the Flag of a TreasureBox, the n of its prefab "Maps/箱子n" (Scenes' casepro order).</summary>
public enum TBOX
{
    COMMON = 1,
    GOLD = 2,
    GEM = 3,
    STATUE = 4,
    JAR = 5
}

/// <summary>
/// Indexes into a Drop chest's quality weights (index i weighs equipment quality i + 1): a gold chest lowers the
/// weight of the normal quality, a gem chest that of the high one (as BattlePanel's elite drop lowers index 2).
/// </summary>
public enum QUALITY
{
    NORMAL = 0,
    HIGH = 2
}

/// <summary>Skill table keys that the code tests for.</summary>
public enum SKILL_ID
{
    COIN_REWARDS_UP = 10
}

/// <summary>Item table keys that the code names.</summary>
public enum ITEMID
{
    USE53 = 53,
    USE54 = 54
}

/// <summary>The active skills: their Skill table keys.</summary>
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

/// <summary>The bosses: their Boss table keys.</summary>
public enum BossType
{
    巨蟹领主 = 90001,
    自然女神 = 90002,
    娜迦女士 = 90003,
    千面人偶 = 90004,
    混沌邪神 = 90005
}
