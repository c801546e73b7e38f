/*
 * Checks the GameData layer, mostly without the UI. Each fact gets a fresh Play, reads the
 * GameData singleton through Data and compares the results with tables read through Parser. The
 * bag, experience, equipment rolls and save/load are driven by calling GameData and EquipItem
 * directly. The last three facts go through logon, a damaged save file or the panel to check what
 * the player sees.
 */
using System.IO;
using System.Linq;
using Karcero.Engine;
using Karcero.Engine.Models;
using UnityEngine;
using Xunit;

/// <summary>The data layer: the tables, a new game, the bag, experience, equipment and the save.</summary>
public class DataTests : System.IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so every fact gets its own Play, which Dispose
    /// then ends.
    /// </summary>
    readonly Play play = new Play();

    public void Dispose()
    {
        play.Dispose();
    }

    static GameData Data
    {
        get { return GameData.Instance(); }
    }

    [Fact]
    public void NewGameStartsAtLevelOneWithGemsTheWeaponAndHeroOneStats()
    {
        Assert.Equal(1, Data.Level);
        Assert.Equal(200, Data.Gem);
        Assert.Equal(3100, Data.Items.Single().ID);
        HeroStruct hero = Parser.GetHero("1");
        Assert.Equal(hero.health[0], Data.Data.Life);
        Assert.Equal(hero.attack[0], Data.Data.Attack[0]);
        Assert.Equal(hero.attack[1], Data.Data.Attack[1]);
    }

    [Fact]
    public void BagStacksMaterialsToTenAndKeepsWhatAFullBagRefuses()
    {
        // Eleven units of material 31: the first ten fill one stack and the eleventh opens a
        // second.
        for (int i = 0; i < 11; i++)
        {
            Assert.True(Data.AddToBag(31));
        }
        Assert.Equal(new[] { 10, 1 }, Data.Items.Where(it => it.ID == 31).Select(it => it.StackSize));
        while (!Data.BagFull())
        {
            Data.AddToBag(3001);
        }
        // A full bag refuses both new equipment and a new material, and keeps the refused ID in
        // tempId.
        Assert.False(Data.AddToBag(3002));
        Assert.Equal(3002, Data.tempId);
        Assert.False(Data.AddToBag(32));
        Assert.Equal(32, Data.tempId);
        // 31 is still accepted because its second stack, holding 1, has room.
        Assert.True(Data.AddToBag(31));
    }

    [Fact]
    public void DeductFromBagTakesFromTheSmallerStackAndRemovesAnEmptyOne()
    {
        for (int i = 0; i < 12; i++)
        {
            Data.AddToBag(33);
        }
        // Twelve adds give stacks of 10 and 2. Deducting takes from the 2, leaving 10 and 1; the
        // next deduct empties that stack and removes it.
        Data.DeductFromBag(33);
        Assert.Equal(new[] { 10, 1 }, Data.Items.Where(it => it.ID == 33).Select(it => it.StackSize));
        Data.DeductFromBag(33);
        Assert.Equal(new[] { 10 }, Data.Items.Where(it => it.ID == 33).Select(it => it.StackSize));
        Assert.Equal(10, Data.GetItemCount(33));
    }

    [Fact]
    public void AddExpLevelsUpThroughHeroexpAndGivesAttributePoints()
    {
        int first = Parser.GetHeroExp("1").exp;
        int second = Parser.GetHeroExp("2").exp;
        // This is exactly the experience for levels 1 and 2 plus 5. Two level-ups leave 5 over, 3
        // points each give 6, and life grows by the second health value once per level.
        Data.AddExp(first + second + 5);
        Assert.Equal(3, Data.Level);
        Assert.Equal(5, Data.Exp);
        Assert.Equal(6, Data.Data.AttrPoint);
        HeroStruct hero = Parser.GetHero("1");
        Assert.Equal(hero.health[0] + 2 * hero.health[1], Data.Data.Life);
    }

    [Fact]
    public void AddExpStopsAtTheLastLevel()
    {
        // The number of Heroexp keys serves as the last level; starting one below it, a huge grant
        // stops there.
        int last = Parser.GetFileAllKeys("Heroexp").Count;
        Data.AddLevel(last - 1);
        Data.AddExp(1000000);
        Assert.Equal(last, Data.Level);
    }

    [Fact]
    public void CreateEquipRollsOriginsAndEffectsFromTheTables()
    {
        // Origins come fixed from the table in ID and value; the two effects are rolled, but they
        // are distinct and lie between 1 and 23.
        EquipItem golden = EquipItem.CreateEquip(10131);
        Assert.Equal(new[] { 999, 9, 10 }, golden.Origins.Select(p => p.ID));
        Assert.Equal(new[] { 1.5, 6, 13 }, golden.Origins.Select(p => p.Value));
        Assert.Equal(2, golden.Effects.Count);
        Assert.Equal(2, golden.Effects.Select(p => p.ID).Distinct().Count());
        Assert.All(golden.Effects, p => Assert.InRange(p.ID, 1, 23));

        // Item 1831 rolls three effects, and the first is 14.
        EquipItem ring = EquipItem.CreateEquip(1831);
        Assert.Equal(3, ring.Effects.Count);
        Assert.Equal(14, ring.Effects[0].ID);
    }

    [Fact]
    public void SaveThenLoadGivesBackTheBagTheRoleAndTheMap()
    {
        Data.AddToBag(10131);
        Data.AddExp(150);
        // A fixed seed makes the generated map reproducible; cell (3,3) is flagged Broken to check
        // that the flag survives.
        var map = new DungeonGenerator<Cell>().GenerateA().WithSeed(7).DungeonOfSize(20, 15).WithRoomCount(4)
            .WithRoomSize(3, 6, 3, 6).WithSparseness(0.5).WithRandomness(0.5).Now();
        map.GetCell(3, 3).Broken = true;
        Data.Map = map;
        Data.Save(0, true);
        // Effects are rolled, so their IDs and values are captured before loading and compared
        // afterwards.
        var effects = ((EquipItem)Data.Items[1]).Effects.Select(p => p.ID + ":" + p.Value).ToList();

        GameData.Load();

        Assert.Equal(new[] { 3100, 10131 }, Data.Items.Select(it => it.ID));
        Assert.Equal(effects, ((EquipItem)Data.Items[1]).Effects.Select(p => p.ID + ":" + p.Value));
        // 150 experience gives level 2, so life is rebuilt from hero 1's base plus one level's
        // growth.
        Assert.Equal(2, Data.Level);
        Assert.Equal(Parser.GetHero("1").health[0] + Parser.GetHero("1").health[1], Data.Data.Life);
        Assert.Equal(map.Width, Data.Map.Width);
        Assert.Equal(map.GetAllCells().Select(c => c.Terrain), Data.Map.GetAllCells().Select(c => c.Terrain));
        Assert.True(Data.Map.GetCell(3, 3).Broken);
    }

    [Fact]
    public void QuittingOnTheLogonScreenKeepsTheDungeonToResume()
    {
        // The second quit, on the logon screen, must not drop the dungeon, so logon still offers
        // to resume it.
        play.Enter();
        play.Restart();                         // quit inside
        play.Restart();                         // then quit on the logon screen
        play.Logon();
        Assert.True(Play.At("UI/Canvas/AuxExPanel/firsttip").activeSelf);
    }

    [Fact]
    public void ADamagedSaveStartsANewGame()
    {
        // Gem holds an object instead of a number. After the engine and events are reset and the
        // program restarts, logon falls back to a new game with 200 gems.
        File.WriteAllText(Path.Combine(play.SaveDir, "save.data"), "{\"Gem\": {}}");
        Engine.Reset();
        EventKit.Clear();
        Program.Start();
        play.Logon();
        Assert.Equal("200", Play.TextAt("UI/Canvas/MainPanel/bottom/gembg/num"));
    }

    [Fact]
    public void AHelmetsFightScoreCountsItsLifeAndArmor()
    {
        play.Logon();
        Data.Items.Clear();
        Data.AddToBag(3002);                    // 新手头盔: life 15, armor 3, no effects
        play.Click("UI/Canvas/MainPanel/bottom/headbg");
        play.Frames(0.2f);
        play.Click("UI/Canvas/CharacterPanel/装备/背包/grid/格子/背包物品");
        // The helmet's fight score in the detail panel, built from life 15 and armour 3, is 30.
        Assert.Equal("30", Play.TextAt("UI/Canvas/CharacterPanel/装备/人物/详情/战力/num"));
    }
}
