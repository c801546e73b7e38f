/*
 * Tests the smithy's strengthen, reroll and enchant tabs and the warehouse, partly through drags
 * onto ShopPanel and partly by calling EquipItem's StrongRisk, Strong, Deft and Imbue directly.
 * Each test starts its own game, logs on, seeds equipment, bag, warehouse or money in GameData,
 * and checks both the data and the panel's labels. The warehouse cases cover moving items both
 * ways, buying pages with gems, stacking materials in tens and the refusals when bag or warehouse
 * is full.
 */
using System.Linq;
using Xunit;

/// <summary>The smithy (ShopPanel FrameType 2) and the warehouse (FrameType 3), opened from the main screen.</summary>
public class TownSmithyTests
{
    const string P = "UI/Canvas/ShopPanel/";
    /// <summary>
    /// Paths of the first two cells of the bag and warehouse grids, used as drag sources.
    /// </summary>
    const string Bag0 = P + "背包/grid/0/背包物品", Bag1 = P + "背包/grid/1/背包物品";
    const string Ware0 = P + "仓库/grid/0/仓库物品", Ware1 = P + "仓库/grid/1/仓库物品";

    [Fact]
    public void SmithyStrengthensRerollsAndEnchants()
    {
        using (var play = new Play())
        {
            play.Logon();
            GameData d = GameData.Instance();
            EquipItem worn = EquipItem.CreateEquip(10141);
            d.Data.Equips.Add(worn);
            d.AddToBag(10131);
            d.AddToBag(1);
            d.AddToBag(2);
            d.AddToBag(3);
            d.Gold = 1000;
            play.Click("UI/Canvas/MainPanel/bg/duanzaofang");

            // strengthen: the worn equipment (the bag shows it first), then a gold material from the bag
            play.Drag(Bag0, P + "铁匠铺/强化");
            // Bag tab 1 is clicked before the second drag, so Bag0 then holds the gold material.
            play.Click(P + "背包/底/1");
            play.Drag(Bag0, P + "铁匠铺/强化");
            Assert.Equal("100%", Play.TextAt(P + "铁匠铺/强化/成功率/num"));
            // With 10131 on 10141 the preview shows certain success and a cost of 100 gold.
            Assert.Equal("100", Play.TextAt(P + "铁匠铺/强化/cost/num"));
            play.Click(P + "铁匠铺/强化/按钮");
            // Level and gold are read only after 1.1 seconds of frames, not right after the click.
            play.Frames(1.1f);
            Assert.Equal(1, worn.Level);
            Assert.Equal("+1", Play.TextAt(P + "铁匠铺/强化/装备/强化底/lv"));
            Assert.Equal(900, d.Gold);
            Assert.DoesNotContain(d.Items, it => it.ID == 10131);

            // reroll the one effect of the starting sword (now first in the bag)
            play.Click(P + "铁匠铺/标签_2_1");
            EquipItem sword = (EquipItem)d.Items[0];
            play.Drag(Bag0, P + "铁匠铺/洗练");
            play.Click(P + "铁匠铺/洗练/洗练属性_1");
            play.Click(P + "铁匠铺/洗练/按钮");
            // The first reroll costs 20 gems (200 to 180), and the shown cost of the next one is
            // 40.
            Assert.Equal(180, d.Gem);
            Assert.Equal(1, sword.XilianCount);
            Assert.Equal("40", Play.TextAt(P + "铁匠铺/洗练/cost/num"));

            // enchant it with the first row's materials (1, 2, 3): they are used up, and the button goes dead
            play.Click(P + "铁匠铺/标签_3_1");
            play.Drag(Bag0, P + "铁匠铺/附魔");
            play.Click(P + "铁匠铺/附魔/Scroller/Container/1");
            Assert.Equal("60%", Play.TextAt(P + "铁匠铺/附魔/成功率/num"));
            play.Click(P + "铁匠铺/附魔/按钮");
            // Enchanting with row 1 at 60% costs 300 gold (900 to 600) and uses up materials 1, 2
            // and 3 whatever the outcome, so at most one effect ends up imbued.
            Assert.Equal(600, d.Gold);
            Assert.False(d.IsItemExist(1) || d.IsItemExist(2) || d.IsItemExist(3));
            Assert.True(sword.Effects.Count(e => e.Imbued) <= 1);
            // With the materials gone, a second press spends no gold.
            play.Click(P + "铁匠铺/附魔/按钮");
            Assert.Equal(600, d.Gold);
        }
    }

    [Fact]
    public void RerollAfterAnotherItemLeavesNoRowOfItsEffectsToPick()
    {
        using (var play = new Play())
        {
            play.Logon();
            GameData d = GameData.Instance();
            EquipItem sword = (EquipItem)d.Items[0];           // one effect, and an enchanted one
            sword.Effects.Add(new EquipProp { ID = 5, Value = 9, Imbued = true });
            d.Items.Insert(0, EquipItem.CreateEquip(10141));    // three effects
            play.Click("UI/Canvas/MainPanel/bg/duanzaofang");
            play.Click(P + "背包/底/1");
            play.Click(P + "铁匠铺/标签_2_1");
            play.Drag(Bag0, P + "铁匠铺/洗练");
            play.Drag(Bag1, P + "铁匠铺/洗练");

            play.Click(P + "铁匠铺/洗练/洗练属性_2");
            play.Click(P + "铁匠铺/洗练/按钮");                  // row 2 is left over from the first item
            Assert.Equal(200, d.Gem);
            // Nothing is charged and the sword is not rerolled: the gems stay at 200 and the count
            // at 0.
            Assert.Equal(0, sword.XilianCount);
        }
    }

    [Fact]
    public void StrongRiskFallsWithLevelAndValueGapAndDecidesTheOutcome()
    {
        using (var play = new Play())
        {
            play.Logon();
            EquipItem high = EquipItem.CreateEquip(11042);   // value 10
            Assert.Equal(1f, high.StrongRisk(11041));         // same value
            Assert.Equal(0.1f, high.StrongRisk(10132), 3);    // value 1: 100 - 90
            high.Level = 2;
            // At level 2 the same value gap brings the risk down to 0.
            Assert.Equal(0f, high.StrongRisk(10132), 3);
            double life = high.Origins.First(o => o.ID == 24).Value;
            // With risk 0, Strong returns false and leaves the level and attribute 24 as they
            // were.
            Assert.False(high.Strong(EquipItem.CreateEquip(10132)));
            Assert.Equal(2, high.Level);
            Assert.Equal(life, high.Origins.First(o => o.ID == 24).Value);

            EquipItem low = EquipItem.CreateEquip(10132);     // value 1, risk 1 with a value 10 material
            Assert.True(low.Strong(EquipItem.CreateEquip(11042)));
            Assert.Equal(1, low.Level);
            // Success raises the level to 1 and lifts attribute 24 above 42.
            Assert.True(low.Origins.First(o => o.ID == 24).Value > 42);
        }
    }

    [Fact]
    public void DeftRerollsOnlyAnExistingEffectIntoARandomTableRow()
    {
        using (var play = new Play())
        {
            play.Logon();
            EquipItem ei = EquipItem.CreateEquip(10141);
            // An index below 0 or at Effects.Count is rejected.
            Assert.False(ei.Deft(-1));
            Assert.False(ei.Deft(ei.Effects.Count));
            // 200 rounds, each starting from ID 0, check that every reroll keeps three effects and
            // lands on a row of the EquipRandom table.
            for (int i = 0; i < 200; i++)
            {
                ei.Effects[1].ID = 0;                          // no attribute: each reroll must draw a table row
                Assert.True(ei.Deft(1));
                Assert.Equal(3, ei.Effects.Count);
                Assert.NotNull(Parser.GetEquipRandom(ei.Effects[1].ID.ToString()));
            }
        }
    }

    [Fact]
    public void ImbueAddsOneEnchantedEffectAndReplacesItLater()
    {
        using (var play = new Play())
        {
            play.Logon();
            EquipItem ei = EquipItem.CreateEquip(10141);
            int plain = ei.Effects.Count;
            for (int key = 1; key <= 2; key++)
            {
                int tries = 0;
                // Imbue can fail, so it is retried; the hundredth failure fails the test.
                while (!ei.Imbue(key))
                {
                    Assert.True(++tries < 100);
                }
                // Single demands exactly one imbued effect, so the second key must replace the
                // first, and the count stays one above plain.
                EquipProp imbued = ei.Effects.Single(e => e.Imbued);
                EnchantingStruct es = Parser.GetEnchanting(key.ToString());
                // The effect comes from the Enchanting row: one of its two attributes, with a
                // value inside effect1's range.
                Assert.Contains(imbued.ID, new[] { (int)es.atttribute1, (int)es.atttribute2 });
                Assert.InRange(imbued.Value, es.effect1[0], es.effect1[1]);
                Assert.Equal(plain + 1, ei.Effects.Count);
            }
        }
    }

    [Fact]
    public void WarehouseMovesItemsBothWaysAndUnlocksPagesForGems()
    {
        using (var play = new Play())
        {
            play.Logon();
            GameData d = GameData.Instance();
            play.Click("UI/Canvas/MainPanel/bg/cangku");
            Assert.True(Play.At(P + "仓库").activeSelf);

            // The bag's first item, the starting item 3100, moves into the empty warehouse and
            // then back.
            play.Drag(Bag0, P + "仓库");
            Assert.Empty(d.Items);
            Assert.Equal(3100, d.WareHouse.Single().ID);
            Assert.True(Play.At(Ware0).activeSelf);
            play.Drag(Ware0, P + "背包");
            Assert.Empty(d.WareHouse);
            Assert.Equal(3100, d.Items.Single().ID);

            play.Click(P + "仓库/底/2");
            Assert.Equal("是否花费200钻扩充仓库", Play.TextAt(P + "确认/desc"));
            // Confirming the second page costs all 200 gems and selects that page.
            play.Click(P + "确认/grid/确认");
            Assert.Equal(2, d.WareCount);
            Assert.Equal(0, d.Gem);
            Assert.Equal("0", Play.TextAt(P + "钻石/num"));
            Assert.True(Play.At(P + "仓库/底/2/选中").activeSelf);
            play.Click(P + "仓库/底/1");
            Assert.True(Play.At(P + "仓库/底/1/选中").activeSelf);
            // Back on page 1 the first cell is hidden, since its item went back to the bag.
            Assert.True(Play.At(Ware0).activeSelf == false);

            play.Click(P + "背包/底/2");
            Assert.Equal("是否花费50钻扩充背包", Play.TextAt(P + "确认/desc"));
            // A second bag page costs 50 gems; with 0 left it is refused and PackCount stays 1.
            play.Click(P + "确认/grid/确认");
            Assert.Equal("钻石不足", Play.TextAt(P + "确认/desc"));
            Assert.Equal(1, d.PackCount);
        }
    }

    [Fact]
    public void WarehouseStacksMaterialsToTenBothWays()
    {
        using (var play = new Play())
        {
            play.Logon();
            GameData d = GameData.Instance();
            // Five copies of material 1, which the drag below finds at bag cell 1 as one stack.
            for (int i = 0; i < 5; i++)
            {
                d.AddToBag(1);
            }
            d.WareHouse.Add(new Item { ID = 1, StackSize = 8, Stackable = true });
            play.Click("UI/Canvas/MainPanel/bg/cangku");

            play.Drag(Bag1, P + "仓库");                      // 5 onto 8: a full 10 and 3 more
            Assert.Equal(new[] { 10, 3 }, d.WareHouse.Select(it => it.StackSize));
            Assert.Equal("3", Play.TextAt(Ware1 + "/num"));
            play.Drag(Ware1, P + "背包");                      // 3 into a bag without that material
            play.Drag(Ware0, P + "背包");                      // 10 onto 3: a full 10 and 3 more
            Assert.Empty(d.WareHouse);
            // The order of the bag stacks is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { 10, 3 }, d.Items.Where(it => it.ID == 1).Select(it => it.StackSize).OrderByDescending(n => n));
        }
    }

    [Fact]
    public void AFullWarehouseOrAFullFourPageBagSaysSo()
    {
        using (var play = new Play())
        {
            play.Logon();
            GameData d = GameData.Instance();
            d.WareCount = 4;
            // 96 items fill four pages of 24.
            for (int i = 0; i < 96; i++)
            {
                d.WareHouse.Add(EquipItem.CreateEquip(3001));
            }
            play.Click("UI/Canvas/MainPanel/bg/cangku");
            play.Drag(Bag0, P + "仓库");
            Assert.Equal("仓库已满", Play.TextAt(P + "确认/desc"));
            Assert.Equal(96, d.WareHouse.Count);
            // The drag is refused: the warehouse keeps 96 items and the bag its one item.
            Assert.Single(d.Items);

            d.PackCount = 4;
            // 95 more on top of the one already in the bag make 96, four full pages.
            for (int i = 0; i < 95; i++)
            {
                d.AddToBag(3001);
            }
            play.Drag(Ware0, P + "背包");
            Assert.Equal("背包已满", Play.TextAt(P + "确认/desc"));
            // The warehouse item is refused and the bag stays at 96.
            Assert.Equal(96, d.Items.Count);
        }
    }
}
