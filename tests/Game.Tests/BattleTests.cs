/*
 * Drives the battle two ways: scene tests go through the Play host, entering a dungeon room from a
 * picture, holding the direction pad with Pointer, running frames and reading texts and images by
 * path under the battle panel, while rule tests build hero and enemy RoleBattle objects with
 * Against and call OnRoleHited or OnHandlePlaySkill on them directly. Both kinds read and change
 * the shared GameData and RoleData singletons and the Parser tables, so every table change goes
 * through Set or Life, which push an undo onto restore for Dispose. Stats fixes the hero's attack
 * and zeroes critical, dodge and elements, so expected harm can be worked out with Armor. EventKit
 * subscriptions capture the HitInfo and values the game broadcasts.
 */
using System.Collections.Generic;
using System.Linq;
using Sydavo.Game;
using Sydavo.Role;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle: fights in a dungeon entered by play, and the rules of RoleBattle's attacks and hits.</summary>
public class BattleTests : System.IDisposable
{
    /// <summary>
    /// Path prefixes for Play.At and Play.TextAt; EN is the enemy panel inside the battle panel,
    /// which is active only while a fight is on.
    /// </summary>
    const string BP = "UI/Canvas/BattlePanel/", EN = BP + "enemybg/";
    readonly Play play = new Play();

    static GameData Data => GameData.Instance();
    static RoleData Rd => GameData.Instance().Data;
    /// <summary>
    /// Looked up anew on each use, so it only works once Enter has put the instantiated map into
    /// the scene.
    /// </summary>
    static LevelGenerator Level => GameObject.Find("Map(Clone)").GetComponent<LevelGenerator>();

    /// <summary>
    /// xUnit makes a new instance for each test and calls this after it, so each Set or Life change
    /// is put back before the next test; the undo actions run in the order they were added.
    /// </summary>
    public void Dispose()
    {
        restore.ForEach(a => a());
        play.Dispose();
    }

    /// <summary>Logs on and enters scene group 1 from the main screen, on a room with the hero at 1,1 and a monster at 1,2.</summary>
    RoleController Enter()
    {
        // The monster is looked up by the id 10002 and used as its RoleController, so tests can
        // read its RoleID and roleBattle.
        play.Enter(Play.Picture("     ", " UM. ", "     "));
        return (RoleController)Level.FindMonster(10002);
    }

    /// <summary>Presses the direction pad to the right for a frame (a step, onto the monster if it is there), then lets go.</summary>
    void StepRight()
    {
        // The pointer goes down with a positive x offset on the pad, which steps right; one frame
        // of 1/30 s moves the hero, and the frame after the release lets the game see the pad let
        // go.
        Pointer.Down(Play.At(BP + "dirbtn/rect"), new Vector2(40, 0));
        play.Frames(1 / 30f);
        Pointer.Up(Play.At(BP + "dirbtn/rect"), Vector2.zero, null);
        play.Frames(1 / 30f);
    }

    /// <summary>Makes the monster's row sturdier for this test, so the fight lasts.</summary>
    void Life(RoleController m, int life)
    {
        // The change is made on the shared parser row, not on this monster, so every monster of
        // that id gets the new life until Dispose runs the undo, which holds the row and its old
        // value.
        MonsterStruct ms = Parser.GetMonster(m.RoleID.ToString());
        int old = ms.health;
        ms.health = life;
        restore.Add(() => ms.health = old);
    }

    static int HitNumbers(string text)
    {
        // Only active children whose Text matches exactly, colour tag included, are counted, so
        // numbers that are hidden again are left out.
        int n = 0;
        foreach (Transform t in Play.At(BP + "lifenum").transform)
        {
            n += t.gameObject.activeSelf && t.GetComponent<Text>().text == text ? 1 : 0;
        }
        return n;
    }

    [Fact]
    public void SteppingOnAMonsterStartsAFightEachSideHitsAtItsSpeedLifeNumbersFollow()
    {
        // Added before Enter, so the skill buttons for 4 and 5 exist when the fight panel opens.
        Rd.Skills.ActiveSkills.AddRange(new[] { 4, 5 });
        RoleController m = Enter();
        Stats(10);
        Rd.Life = Rd.CurLife = 5000;
        MonsterStruct ms = Parser.GetMonster(m.RoleID.ToString());
        Life(m, 1000);
        int[] hits = new int[3];
        // Hits are counted by the attacker's roleType: index 0 is the hero and 1 the monster, as
        // the asserts below read them.
        EventKit.Subscribe<HitInfo>("Hurt_Life_Num", h => hits[(int)h.attacker.roleCtr.roleType]++);
        StepRight();
        Assert.True(Play.At(BP + "enemybg").activeSelf);
        Assert.Equal(ms.name, Play.TextAt(EN + "enemy/name/Text"));
        Assert.Equal("1000/1000", Play.TextAt(EN + "enemy/life/life/lifenum"));
        Assert.True(Play.At(EN + "escape/skills/4").activeSelf);
        Assert.Equal("skill04_1", Play.At(EN + "escape/skills/4/skill").GetComponent<Image>().sprite.name);
        play.Frames(1.2f);
        // 割裂: a tenth of the first hit as harm per second
        Assert.Equal(1, HitNumbers("<color=white>-1</color>"));
        play.Frames(4.6f);
        // The hit counts are checked after 1.2 + 4.6 = 5.8 s of frames; the monster's count is 5.3
        // s divided by its speed and truncated, so a speed of 1 would give 5.
        Assert.Equal(6, hits[0]);
        Assert.Equal((int)(5.3 / ms.speed), hits[1]);
        double life = m.roleBattle.health;
        Assert.Equal((int)life + "/1000", Play.TextAt(EN + "enemy/life/life/lifenum"));
        Assert.Equal((float)(life / 1000), Play.At(EN + "enemy/life/life/tiao").GetComponent<Image>().fillAmount);
        Assert.Equal((int)Rd.CurLife + "/5000", Play.TextAt(BP + "lifebg/lifenum"));
        // Each monster hit must take between half its low attack and its high attack plus 10, so
        // the bounds are those amounts times the number of monster hits.
        Assert.InRange(Rd.CurLife, 5000 - hits[1] * (ms.attack[1] + 10), 5000 - hits[1] * ms.attack[0] / 2);
    }

    [Fact]
    public void AfterAHitchTheFightGoesOnAtItsSpeed()
    {
        RoleController m = Enter();
        Stats(10);
        Life(m, 1000);
        StepRight();
        int hits = 0;
        // Counts only the hero's hits, matched by reference to the main role's RoleBattle, and it
        // is subscribed after StepRight so the hits around the step are left out.
        EventKit.Subscribe<HitInfo>("Hurt_Life_Num", h => hits += h.attacker == Level.Main.roleBattle ? 1 : 0);
        // A single frame 3 s long, then 3 s of ordinary frames: 3 hero hits over both means the
        // long frame does not yield a batch of catch-up hits.
        Engine.RunFrame(3f);
        play.Frames(3f);
        Assert.Equal(3, hits);
    }

    /// <summary>
    /// Sums stack sizes, so a drop that joins an existing stack counts as well as one in a new
    /// slot.
    /// </summary>
    static int Bag() => Data.Items.Sum(it => it.StackSize);

    [Fact]
    public void AKillPaysGoldAndExpWithExtrasDropsLevelsUpCountsAndClearsTheWay()
    {
        Set(Parser.GetEquipment("2931").espeff, 0, 100.0);
        RoleController m = Enter();
        Rd.Equips.Add(EquipItem.CreateEquip(2931));
        // An attack of 100 kills the monster within the 0.6 s of frames after the step.
        Stats(100);
        Rd.ExtraGold = 3;
        Rd.ExtraExp = 2;
        Data.goldPotion = true;
        Data.Exp = 95;
        int bag = Bag();
        MonsterStruct ms = Parser.GetMonster(m.RoleID.ToString());
        StepRight();
        play.Frames(0.6f);
        Assert.False(Play.At(BP + "enemybg").activeSelf);
        // Extra gold is added before the potion's 30%, and the cast truncates: with a monster gold
        // of 10, (10 + 3) * 1.3 = 16.9 gives 16.
        int gold = (int)((ms.gold + 3) * 1.3);
        Assert.Equal(gold, Data.Gold);
        Assert.Equal(gold.ToString(), Play.TextAt(BP + "goldbg/goldnum"));
        Assert.Equal(2, Data.Level);
        Assert.Equal("2", Play.TextAt(BP + "expbg/explevel"));
        // 95 plus the monster's exp plus the extra 2 reaches 100, so the level goes to 2 and what
        // is over 100 is kept.
        Assert.Equal(95 + ms.exp + 2 - 100, Data.Exp);
        Assert.Equal(bag + 1, Bag());
        Assert.Equal(1, Data.GetAchievementInfo("24").count);
        // The map forgets the monster at once, but m only compares equal to null after another
        // frame, as Destroy takes effect at the end of a frame.
        Assert.True(Level.FindMonster(m.Id) == null);
        play.Frames(0.1f);
        Assert.True(m == null);
        StepRight();
        // With the monster gone, the next step to the right moves the hero onto column 2, where it
        // stood.
        Assert.Equal(2, Level.Pos.column);
    }

    [Fact]
    public void ASkillWithEnoughManaCostsItWorksOnTheHitAndCoolsDownElseNothing()
    {
        Rd.Skills.ActiveSkills.AddRange(new[] { 2, 4 });
        RoleController m = Enter();
        Stats(10);
        Life(m, 1000);
        StepRight();
        play.Frames(0.6f);
        // With 50 life of 200, the heal below can be seen in full.
        Rd.CurLife = 50;
        play.Click(EN + "escape/skills/2/skill");
        // Skill 2 costs 20 mana, 50 going down to 30.
        Assert.Equal("30/50", Play.TextAt(BP + "magicbg/magicnum"));
        // Using skill 2 also covers skill 4's button while the cooldown runs.
        Assert.True(Play.At(EN + "escape/skills/4/meng").activeSelf);
        play.Frames(0.5f);
        // 治疗术: 100 + 150% of the power (10)
        Assert.Equal(50 + 115, Rd.CurLife, 6);
        Assert.Equal("165/200", Play.TextAt(BP + "lifebg/lifenum"));
        play.Frames(1.5f);
        Assert.False(Play.At(EN + "escape/skills/4/meng").activeSelf);
        // 5 mana is below skill 4's cost of 10, so the click is refused: mana stays, no cooldown
        // cover shows and no skill waits for the next hit.
        Rd.CurMana = 5;
        play.Click(EN + "escape/skills/4/skill");
        Assert.Equal(5, Rd.CurMana);
        Assert.False(Play.At(EN + "escape/skills/4/meng").activeSelf);
        Assert.True(string.IsNullOrEmpty(Level.Main.roleBattle.heroSkillId));
    }

    [Fact]
    public void PotionsHealBuffsWorkOncePerDungeonEscapeEndsTheFightTeleportIsRefused()
    {
        // 39 is added twice so one is still left when its second use in the same dungeon is
        // refused.
        foreach (int id in new[] { 31, 39, 39, 52, 53 })
        {
            Data.AddToBag(id);
        }
        RoleController m = Enter();
        const string Props = BP + "allprops/bottom_props/props/content/";
        const string Toast = "UI/Canvas/AuxExPanel/infotip/Text";
        // The escape scroll used outside a fight only shows the toast.
        play.Click(Props + "53/tu");
        Assert.Equal("非战斗状态下不可使用逃脱卷轴", Play.TextAt(Toast));
        Life(m, 1000);
        StepRight();
        Rd.CurLife = 20;
        play.Click(Props + "31/tu");
        Assert.Equal("200/200", Play.TextAt(BP + "lifebg/lifenum"));
        Assert.Equal(1, HitNumbers("<color=#33FF41FF>+200</color>"));
        play.Click(Props + "39/tu");
        Assert.True(Data.expPotion);
        play.Click(Props + "39/tu");
        Assert.Equal("本次探险已经使用过了经验药水", Play.TextAt(Toast));
        Assert.Equal("1", Play.TextAt(Props + "39/tu/num"));
        play.Click(Props + "52/tu");
        Assert.Equal("战斗过程中不能使用不稳定传送卷轴", Play.TextAt(Toast));
        Assert.Equal(1, Data.GetItemCount(52));
        // The escape scroll ends the fight, the monster is back at its full 1000 life and the hero
        // stops attacking; both the escape scroll and the healing potion are spent.
        play.Frames(1.5f);
        play.Click(Props + "53/tu");
        Assert.False(Play.At(BP + "enemybg").activeSelf);
        Assert.Equal(1000, m.roleBattle.health);
        Assert.False(Level.Main.m_attacking);
        Assert.Equal(0, Data.GetItemCount(53));
        Assert.Equal(0, Data.GetItemCount(31));
    }

    [Fact]
    public void TheTownScrollIsSpentOnlyWhenTheReturnIsConfirmed()
    {
        Data.AddToBag(54);
        Enter();
        const string Scroll = BP + "allprops/bottom_props/props/content/54/tu", Box = "UI/Canvas/AuxExPanel/msgbox/dialog/";
        play.Click(Scroll);
        // Clicking no on the confirm box keeps the scroll; only ok spends it and returns to the
        // main panel.
        play.Click(Box + "no");
        Assert.Equal(1, Data.GetItemCount(54));
        play.Click(Scroll);
        play.Click(Box + "ok");
        Assert.Equal(0, Data.GetItemCount(54));
        Assert.True(Play.At("UI/Canvas/MainPanel").activeInHierarchy);
    }

    [Fact]
    public void DeathDialogRevivesFor150GemsAndEndsTheFightElseOpensTheGemPurchase()
    {
        RoleController m = Enter();
        // With an attack of 1 against 1000 life and 1 life left, the monster's first hit kills the
        // hero within 2.5 s.
        Stats(1);
        Life(m, 1000);
        Rd.CurLife = 1;
        StepRight();
        play.Frames(2.5f);
        Assert.True(Play.At(BP + "herodie").activeSelf);
        Assert.True(Level.Main.IsDead());
        play.Click(BP + "herodie/dialog/revive");
        Assert.False(Play.At(BP + "herodie").activeSelf);
        // Reviving costs 150 gems, leaving 50, and restores the hero to his full 200 life.
        Assert.Equal("50", Play.TextAt(BP + "gembg/num"));
        Assert.Equal("200/200", Play.TextAt(BP + "lifebg/lifenum"));
        // the fight ended with the death: the monster is whole again, the hero walks on
        Assert.False(Play.At(BP + "enemybg").activeSelf);
        Assert.Equal(1000, m.roleBattle.health);
        Rd.CurLife = 1;
        StepRight();
        play.Frames(2.5f);
        // With 50 gems, below the 150 needed, revive opens the gem purchase and the death dialog
        // stays, with the gems unchanged.
        play.Click(BP + "herodie/dialog/revive");
        Assert.True(Play.At(BP + "herodie").activeSelf);
        Assert.True(Play.At("UI/Canvas/AuxExPanel/charge").activeSelf);
        Assert.Equal(50, Data.Gem);
    }

    [Fact]
    public void BossAfterFloor20LifeBarFollowsKillPaysAndLeavesTheDropTable()
    {
        Enter();
        Data.Floor = 20;
        // The broadcast shows the next-level tip; clicking next after floor 20 puts the game on
        // floor 10001, where the boss stands.
        EventKit.Broadcast("ui next level");
        play.Click(BP + "nextleveltip/dialog/next");
        play.Frames(0.6f);
        Assert.Equal(10001, Data.Floor);
        Assert.False(Play.At(BP + "task_01").activeSelf);
        Stats(2000);
        Rd.Life = Rd.CurLife = 100000;
        Rd.Luck = 5;
        Data.treasurePotion = true;
        // The pad is held right without release for up to 150 frames of 1/30 s, that is 5 s, until
        // the boss fight opens.
        Pointer.Down(Play.At(BP + "dirbtn/rect"), new Vector2(40, 0));
        for (int i = 0; i < 150 && !Play.At(BP + "enemybg").activeSelf; i++)
        {
            play.Frames(1 / 30f);
        }
        Assert.Equal("巨蟹领主", Play.TextAt(EN + "enemy/name/Text"));
        play.Frames(0.6f);
        // One hero hit of 2000 against armor 168: 2000 / (168 / 900 + 1) is about 1685.4, leaving
        // about 2614.6, shown as "2614/4300".
        double life = 4300 - Armor(2000, 168);
        Assert.Equal((int)life + "/4300", Play.TextAt(EN + "enemy/life/life/lifenum"));
        Assert.Equal((float)(life / 4300), Play.At(EN + "enemy/life/life/tiao").GetComponent<Image>().fillAmount);
        play.Frames(2);
        Assert.False(Play.At(BP + "enemybg").activeSelf);
        Assert.Equal(500, Data.Gold);
        Assert.Equal(1, Data.GetAchievementInfo("99").flag);
        // Luck and the treasure potion raise the drop chances for this kill only; the boss's
        // shared drop row must be unchanged afterwards.
        Assert.Equal(new List<int> { 0, 0, 60, 30, 10 }, Parser.GetBoss("90001").drop[1]);
    }

    /// <summary>
    /// Undo actions for the table changes made by Set and Life, run by Dispose.
    /// </summary>
    readonly List<System.Action> restore = new List<System.Action>();

    /// <summary>Sets a table value for this test (a chance to 100, a range to one value); Dispose puts it back.</summary>
    void Set<T>(List<T> row, int i, T v)
    {
        T old = row[i];
        row[i] = v;
        // The undo holds the row, the index and the old value, so it works for any list in the
        // tables.
        restore.Add(() => row[i] = old);
    }

    /// <summary>A role as the map makes it (the hero is id 0), then the fight started both ways as OnTrigger does.</summary>
    static RoleBattle Role(int id)
    {
        // The GameObject is named by the id; the RoleController gets the RoleID before the
        // RoleBattle is added.
        GameObject go = new GameObject(id.ToString());
        go.AddComponent<RoleController>().RoleID = id;
        return go.AddComponent<RoleBattle>();
    }

    /// <summary>
    /// The hero built by the last Against, for hero-side calls such as OnHandlePlaySkill and
    /// OnRoleHited.
    /// </summary>
    RoleBattle hero;

    /// <summary>The hero against the enemy: started as OnTrigger starts them; no frame runs after, so none attacks by itself.</summary>
    RoleBattle Against(int id, params int[] equips)
    {
        foreach (int e in equips)
        {
            // Equips are added before the roles are built, so the hero's stats already include
            // them.
            Rd.Equips.Add(EquipItem.CreateEquip(e));
        }
        hero = Role(0);
        RoleBattle enemy = Role(id);
        // One frame runs between creating the roles and StartBattle, so the new components have
        // had their first frame.
        play.Frames(1 / 30f);
        hero.StartBattle(enemy.roleCtr);
        enemy.StartBattle(hero.roleCtr);
        return enemy;
    }

    /// <summary>The hero's stats for a rule test: attack a..a, no critical hit, no dodge.</summary>
    static void Stats(double attack, double critical = 0)
    {
        // Attack min and max are the same value, so harm is fixed; critical is a percentage, and
        // 100 makes each hit critical.
        Rd.Attack = new List<double> { attack, attack };
        Rd.Critical = critical;
        Rd.Dodge = 0;
        Rd.Fire = Rd.Cold = Rd.Light = Rd.Poison = 0;
    }

    /// <summary>
    /// Harm divided by armor / 900 + 1: with armor 40 the divisor is about 1.0444, so a critical of
    /// 47 * 2 = 94 gives 90.
    /// </summary>
    static double Armor(double harm, int armor) => harm / (armor / 900.0 + 1);

    [Fact]
    public void HeroHitOnMonsterArmorElementsResistanceWeaknessAndCritical()
    {
        // 蜥蜴人: life 410, armor 40, poison resistance 9, weak to cold (the rule tests' monster)
        RoleBattle m = Against(11010);
        Stats(47, 100);
        Rd.Fire = 10;
        Rd.Cold = 15;
        Rd.Poison = 20;
        HitInfo hit = null;
        double shown = 0;
        EventKit.Subscribe<HitInfo>("Hurt_Life_Num", h => hit = h);
        EventKit.Subscribe<string, double>("Monster_Hited", (k, v) => shown = v);
        m.OnRoleHited();
        // The element part is 10 fire, 15 cold doubled for the weakness and 20 poison less 9
        // resistance, 51 in all.
        Assert.Equal(410 - 90 - (10 + 30 + 11), m.health, 6);
        Assert.Equal(m.health, shown);
        Assert.True(hit.isCritical);
        Assert.Equal(90, hit.harm, 6);
        Assert.Equal(51, hit.elements, 6);
    }

    [Fact]
    public void MagicOnABossIgnoresArmorMagicianMakesAllElementsWeakBreakHitsTheWeakenedBossHarder()
    {
        // 自然女神: life 8300, armor 328, resistances 20; 奥数冲击 deals 300% power; 魔术师 at 100%; the scythe kills monsters only
        Set(Parser.GetSkill("13").effect, 0, 100.0);
        Set(Parser.GetEquipment("2931").espeff, 0, 100.0);
        Rd.Skills.ActiveSkills.AddRange(new[] { 13, 14 });
        RoleBattle b = Against(90002, 2931);
        Stats(500);
        Rd.Power = 20;
        Rd.Fire = Rd.Cold = 30;
        Rd.Light = 25;
        Rd.Poison = 20;
        double bar = 0;
        EventKit.Subscribe<int, double>("Boss_Life_Change", (id, v) => bar = v);
        // Skill 11 waits for the hero's next hit: 300% of power 20 is 60 and goes through armor
        // whole.
        hero.OnHandlePlaySkill("11");
        b.OnRoleHited();
        // 破空 adds 20% to each element: (36 - 20) * 2, twice, (30 - 20) * 2, (24 - 20) * 2
        Assert.Equal(8300 - 60 - 92, b.health, 6);
        Assert.Equal(b.health, bar);
        // The second hit is a plain attack, the skill being used up; at 2000 life the break makes
        // it 500 * 1.5 = 750 before armor, with the same 92 from elements.
        b.health = 2000;
        b.OnRoleHited();
        Assert.Equal(2000 - Armor(750, 328) - 92, b.health, 6);
    }

    [Fact]
    public void EquipmentSpecialsColdPoisonPalsyAndCriticalAtLowLife()
    {
        foreach (string e in new[] { "2834", "2729", "2331" })
        {
            Set(Parser.GetEquipment(e).espeff, 0, 100.0);
        }
        RoleBattle m = Against(11010, 2834, 2729, 2331, 2537);
        Stats(47);
        // At a fifth of full life the critical-at-low-life special applies, giving the 90 harm
        // worked out in Armor's example.
        Rd.CurLife = Rd.Life / 5;
        float attackTime = m.attackTime;
        m.OnRoleHited();
        // 50 cold doubled for the weakness, poison 100 less the resistance of 9; the palsy delays
        // the monster's next attack by 1.5 s.
        Assert.Equal(410 - 90 - 50 * 2 - (100 - 9), m.health, 6);
        Assert.Equal(attackTime + 1.5f, m.attackTime);
    }

    [Fact]
    public void SuitsHealOnCriticalAddFireParalyseAndHitHarderForLostLife()
    {
        Set(Parser.GetSuit("2").effect5, 0, 100.0);
        Set(Parser.GetSuit("4").effect5, 0, 100.0);
        RoleBattle m = Against(11010, 10452, 10453, 10851, 10852, 10853, 10857, 10858,
            11652, 11653, 11654, 11656, 11658, 12051, 12052, 12053, 12054, 12055);
        Stats(50, 100);
        Rd.Life = 1000;
        Rd.CurLife = 550;
        float attackTime = m.attackTime;
        m.OnRoleHited();
        // 泰坦 heals 5% first, so 狂战士 counts 40% lost: 50 * 1.4, doubled
        Assert.Equal(600, Rd.CurLife);
        Assert.Equal(410 - Armor(140, 40) - 100, m.health, 6);
        Assert.Equal(attackTime + 1, m.attackTime);
    }

    [Fact]
    public void MagicEaterSuitRaisesSkillsAndSparesTheNextSkillsMana()
    {
        // Suit 3's chance is set to 100 so the effect shows on every use.
        Set(Parser.GetSuit("3").effect5, 0, 100.0);
        RoleBattle m = Against(11010, 11252, 11253, 11255, 11257, 11258);
        Stats(50);
        Rd.Fire = 10;
        Rd.Mana = Rd.CurMana = 100;
        hero.OnHandlePlaySkill("4");
        m.OnRoleHited();
        // Skill 4 costs 10 mana, 100 going down to 90.
        Assert.Equal(90, Rd.CurMana);
        Assert.Equal(410 - Armor(50 + 15 + 40, 40) - 13, m.health, 6);
        hero.OnHandlePlaySkill("4");
        hero.OnHandlePlaySkill("4");
        // Two more casts lower mana by only 10 in all, as the suit spares the mana of the next
        // skill.
        Assert.Equal(80, Rd.CurMana);
    }

    [Fact]
    public void EachActiveSkillWorksOnTheNextHitAndCostsItsMana()
    {
        RoleBattle m = Against(11010);
        Stats(90);
        Rd.Power = 20;
        Rd.Life = Rd.CurLife = 1000;
        Rd.Mana = Rd.CurMana = 500;
        double healed = 0, mana = 0;
        EventKit.Subscribe<Transform, double>("Hero_Recovery_Life", (t, v) => healed = v);
        EventKit.Subscribe<double>("Hero_Recovery_Mana", v => mana = v);
        // Resets the monster's life to 100000 before each hit and gives back what the hit took; a
        // null key is a plain attack.
        System.Func<string, double> hit = key =>
        {
            m.health = 100000;
            if (key != null)
            {
                hero.OnHandlePlaySkill(key);
            }
            m.OnRoleHited();
            return 100000 - m.health;
        };
        // Skill 1 hits for 90 * 1.3 = 117 and heals 20 plus 30% of 90.
        Assert.Equal(Armor(117, 40), hit("1"), 6);
        Assert.Equal(20 + 27, healed, 6);
        Assert.Equal(Armor(90, 40), hit("2"), 6);
        // Skill 2 heals 100 plus 150% of power 20 and leaves the hit a plain 90.
        Assert.Equal(100 + 30, healed, 6);
        Assert.Equal(Armor(162, 40), hit("4"), 6);
        // Skills 1, 2 and 4 cost 10, 20 and 10 mana.
        Assert.Equal(500 - 10 - 20 - 10, Rd.CurMana);
        // sword and shield: this hit starts it; while it lasts, hits are 150% and the enemy's hit is parried
        Assert.Equal(Armor(90, 40), hit("6"), 6);
        Assert.Equal(Armor(135, 40), hit(null), 6);
        // A skill set on the hero is parried while the sword and shield lasts: life stays whole,
        // the skill is cleared and the hero's attack time is reset to now.
        hero.heroSkillId = "4";
        hero.attackTime = 0;
        hero.OnRoleHited();
        Assert.Equal(1000, Rd.CurLife);
        Assert.Null(hero.heroSkillId);
        Assert.Equal(Time.time, hero.attackTime);
        hero.isInJianDun = false;
        // With the shield ended, skill 9 hits for 90 * 2.5 = 225 and costs the hero 100 life.
        Assert.Equal(Armor(225, 40), hit("9"), 6);
        Assert.Equal(900, Rd.CurLife);
        Assert.Equal(60, hit("11"), 6);
        Rd.CurMana = 100;
        // Skill 12 hits for 50 plus 30 and restores 35 mana after costing 5.
        Assert.Equal(50 + 30, hit("12"), 6);
        Assert.Equal(35, mana, 6);
        Assert.Equal(100 - 5 + 35, Rd.CurMana);
        hit("16");
        // Skill 16 raises power by 20%, 20 to 24, and gives an energy shield of 200 plus the new
        // power.
        Assert.Equal(24, Rd.Power, 6);
        Assert.Equal(200 + 24, hero.powerHuDun, 6);
        Rd.Critical = 100;
        Assert.Equal(Armor(135 * 3, 40), hit("17"), 6);
        // magic weapon: the stats are built anew with 20% more attack for 8 attacks
        hit("18");
        Assert.Equal(8, Rd.magicNum);
        // Attack is rebuilt from the hero's own stats, 12, times 1.2, so the 90 from Stats is
        // gone.
        Assert.Equal(12 * 1.2, Rd.Attack[1], 6);
        Rd.magicNum = 1;
        // One more attack with a count of 1 ends the magic weapon and brings attack back to 12.
        hit(null);
        Assert.Equal(12, Rd.Attack[1], 6);
    }

    [Fact]
    public void PassivesBleedThreeHitsBreakAndColdBloodHitTheWeakenedHarder()
    {
        Set(Parser.GetSkill("15").effect, 0, 100.0);
        Rd.Skills.ActiveSkills.AddRange(new[] { 5, 14, 15 });
        RoleBattle m = Against(11010);
        Stats(20);
        Rd.Fire = 10;
        Rd.Poison = 20;
        // 120 of 410 life is below 30%, so break and cold blood both apply.
        m.health = 120;
        m.OnRoleHited();
        // 破空 under 30% life: +50% harm, +20% on each element; 冷血: +10% of the life left
        Assert.Equal(120 - Armor(20 + 10 + 12, 40) - (12 + 24 - 9), m.health, 6);
        Assert.Equal(2, hero.heroHurtPerSec, 6);
        for (int i = 0; i < 3; i++)
        {
            m.health = 10000;
            m.OnRoleHited();
        }
        // Three more hits at 10000 life leave the harm per second at 6.
        Assert.Equal(6, hero.heroHurtPerSec, 6);
    }

    [Fact]
    public void MonsterHitOnHeroArmorResistanceSuitsAndEnergyShield()
    {
        // The monster's attack range is fixed at 60 so the hit has one value.
        Set(Parser.GetMonster("11010").attack, 0, 60);
        Set(Parser.GetMonster("11010").attack, 1, 60);
        Set(Parser.GetSuit("2").effect4, 0, 100.0);
        Set(Parser.GetSuit("5").effect4, 0, 100.0);
        RoleBattle m = Against(11010, 10851, 10852, 10853, 10857, 11652, 11653, 11654, 11656, 12051, 12052, 12053, 12054);
        Stats(1);
        Rd.Armor = 90;
        Rd.AntiPoison = 1;
        Rd.Life = 1000;
        Rd.CurLife = 500;
        HitInfo hit = null;
        EventKit.Subscribe<HitInfo>("Hurt_Life_Num", h => hit = h);
        hero.OnRoleHited();
        // Armor 90 makes the hit 60 / 1.1; the second term is the rest of what the hero loses, and
        // the monster loses the same amount.
        double lost = 60 / 1.1 + (21 * 0.7 - 1);
        Assert.Equal(60 / 1.1, hit.harm, 6);
        // The suit heals 5% of 1000 life, 50, on the hit, so 500 becomes 550 less what was lost.
        Assert.Equal(550 - lost, Rd.CurLife, 6);
        Assert.Equal(410 - lost, m.health, 6);
        // the energy shield takes whole hits while it lasts; the hit that breaks it goes through beyond what is left of it and the power boost ends
        Rd.Power = 24;
        hero.powerHuDun = 100;
        hero.OnRoleHited();
        Assert.Equal(600 - lost, Rd.CurLife, 6);
        Assert.Equal(100 - lost, hero.powerHuDun, 6);
        hero.OnRoleHited();
        // Only the part beyond what was left of the shield, lost - (100 - lost), reaches life,
        // after another heal of 50.
        Assert.Equal(650 - lost - (lost - (100 - lost)), Rd.CurLife, 6);
        Assert.Equal(0, hero.powerHuDun);
        // The power boost ends with the shield: 24 goes back to 20.
        Assert.Equal(20, Rd.Power, 6);
    }

    [Fact]
    public void DodgeCappedAt45RestoresManaWithTheBootsAndLifeWithAgility()
    {
        Set(Parser.GetEquipment("2632").espeff, 0, 100.0);
        Rd.Skills.ActiveSkills.Add(8);
        Against(11001, 2632);
        // 1000 dodge is capped at 45%, so about 90 of 200 attacks are dodged; the range allows for
        // chance.
        Rd.Dodge = 1000;
        Rd.Life = Rd.CurLife = 100000;
        Rd.Mana = 1000;
        int dodged = 0, manas = 0, lifes = 0;
        EventKit.Subscribe<Transform, int>("Hero_Avoid_Hit", (t, d) => dodged++);
        // Counts only restorations of exactly 100 mana and 5000 life, so each dodge must bring one
        // of each.
        EventKit.Subscribe<double>("Hero_Recovery_Mana", v => manas += v == 100 ? 1 : 0);
        EventKit.Subscribe<Transform, double>("Hero_Recovery_Life", (t, v) => lifes += v == 5000 ? 1 : 0);
        for (int i = 0; i < 200; i++)
        {
            hero.OnRoleHited();
        }
        Assert.InRange(dodged, 40, 140);
        Assert.Equal(dodged, manas);
        Assert.Equal(dodged, lifes);
    }

    static AttackArg BossAttack(RoleBattle b)
    {
        // StartBossAttack moves the boss's attack count on before its attack arguments are read.
        b.StartBossAttack();
        return b.GetBossAttackArg();
    }

    [Fact]
    public void CrabAndPuppetChangeEveryNthAttackThePuppetBurnsAndHeals()
    {
        RoleBattle crab = Against(90001);
        for (int i = 1; i <= 3; i++)
        {
            BossAttack(crab);
            Assert.Equal("skill_1", crab.attackName);
        }
        BossAttack(crab);
        Assert.Equal("attack_1", crab.attackName);
        // The crab's count is back at 0 after its fourth attack.
        Assert.Equal(0, crab.bossAttackNum);
        RoleBattle puppet = Against(90004);
        puppet.health = 16000;
        for (int i = 1; i <= 4; i++)
        {
            Assert.Equal(20, BossAttack(puppet).fire);
        }
        // The puppet's fifth attack burns for 200 instead of 20 and heals it by 300.
        Assert.Equal(200, BossAttack(puppet).fire);
        Assert.Equal(16300, puppet.health);
        Assert.Equal("attack_1", puppet.attackName);
    }

    [Fact]
    public void CrabEveryFourthAttackHitsHalfAgainAsHard()
    {
        Set(Parser.GetBoss("90001").attack, 0, 100);
        Set(Parser.GetBoss("90001").attack, 1, 100);
        Against(90001);
        Rd.Life = Rd.CurLife = 10000;
        Rd.Armor = Rd.Dodge = 0;
        List<double> harms = new List<double>();
        EventKit.Subscribe<HitInfo>("Hurt_Life_Num", h => harms.Add(h.harm));
        for (int i = 0; i < 4; i++)
        {
            hero.OnRoleHited();
        }
        // Attack fixed at 100 with no armor or dodge, so the crab's fourth hit shows as 150.
        Assert.Equal(new List<double> { 100, 100, 100, 150 }, harms);
    }

    [Fact]
    public void GoddessEveryFifthAttackCastsHarmPerSecondThatDoesNotHurt()
    {
        RoleBattle goddess = Against(90002);
        Rd.Life = Rd.CurLife = 10000;
        Rd.Dodge = 0;
        for (int i = 1; i <= 4; i++)
        {
            // Four reads of the attack arguments move the goddess's count on, so the hero's next
            // hit is her fifth attack.
            Assert.False(goddess.GetBossAttackArg().isBossSkill);
        }
        hero.OnRoleHited();
        Assert.Equal(10000, Rd.CurLife);
        Assert.Equal(20, goddess.bossHurtPerSec);
        double perSecond = 0;
        EventKit.Subscribe<double, Vector3, int>("Hero_Hurt_Per_Second", (v, p, d) => perSecond = v);
        // The hero stops attacking and the goddess's next attack is put far off, so the life lost
        // in the next 1.05 s comes only from the harm per second, 20.
        hero.isStartBattle = false;
        goddess.attackTime = 1000;
        play.Frames(1.05f);
        Assert.Equal(20, perSecond);
        Assert.Equal(10000 - 20, Rd.CurLife);
    }

    [Fact]
    public void NagaAttacksFasterFromTheFifthAttack()
    {
        RoleBattle naga = Against(90003);
        for (int i = 1; i <= 5; i++)
        {
            Assert.Equal(1.2f, naga.intervalTime);
            BossAttack(naga);
        }
        // From the fifth attack the naga's interval halves to 0.6 s; the next StartBossAttack
        // doubles its animation speed.
        Assert.Equal(0.6f, naga.intervalTime);
        Assert.Equal(1, naga.roleCtr.sa.timeScale);
        naga.StartBossAttack();
        Assert.Equal(2, naga.roleCtr.sa.timeScale);
    }

    [Fact]
    public void ChaosEveryFourthAttackAllElementsAndHalfArmorThreeTimes()
    {
        RoleBattle chaos = Against(90005);
        Rd.Armor = 100;
        for (int round = 1; round <= 4; round++)
        {
            for (int i = 1; i <= 3; i++)
            {
                AttackArg plain = BossAttack(chaos);
                Assert.Equal(25, plain.poison);
                Assert.Equal(100, plain.armorDefense);
            }
            AttackArg fourth = BossAttack(chaos);
            Assert.Equal(round <= 3 ? "skill_1" : "attack_1", chaos.attackName);
            // For the first three rounds the fourth attack casts the skill, with cold 300 and the
            // hero's armor halved from 100 to 50; in the fourth round it is a plain attack.
            Assert.Equal(round <= 3 ? 300 : 25, fourth.cold);
            Assert.Equal(round <= 3 ? 50 : 100, fourth.armorDefense);
        }
    }
}
