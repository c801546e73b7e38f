/*
 * Drives the character panel through the Play harness as xUnit facts. Each fact logs on, may edit
 * the GameData singleton before the panel opens, then clicks or drags UI paths and checks both the
 * shown text and the data underneath. The path constants all grow from one panel root, so every
 * fact addresses the same hierarchy. One fact skips the UI and calls RoleData.Build directly to
 * pin the stat arithmetic that the panel displays. The settings fact restores sound and language
 * in a finally block because those managers hold state outside GameData.
 */
using System.Linq;
using torveNia;
using UnityEngine;
using Xunit;

/// <summary>The character panel (main screen's head): tabs, equipment, bag, attribute points, skills, bestiary, settings.</summary>
public class CharacterTests
{
    /// <summary>
    /// Every path below is appended to P, so it keeps its trailing slash; the settings fact trims
    /// the slash to address the panel object itself.
    /// </summary>
    const string P = "UI/Canvas/CharacterPanel/";
    /// <summary>
    /// The item object in the first bag cell, which the facts drag and click as the bag's first
    /// item.
    /// </summary>
    const string Bag0 = P + "装备/背包/grid/格子/背包物品";
    const string Pages = P + "装备/背包/底/";
    const string Attr = P + "技能/属性/";
    const string Sk = P + "技能/技能/";

    /// <summary>Logs on, lets prepare the save, then opens the panel by the head.</summary>
    static Play Open(System.Action<GameData> prepare = null)
    {
        var play = new Play();
        play.Logon();
        if (prepare != null)
        {
            // Runs after Logon but before the panel opens, so the panel is built from the edited
            // data.
            prepare(GameData.Instance());
        }
        play.Click("UI/Canvas/MainPanel/bottom/headbg");
        // Gives the panel time to open before the caller reads or clicks anything in it.
        play.Frames(0.2f);
        return play;
    }

    static string Attack()
    {
        // The attack shown on the panel as min-max, for example 8-12 for the starting role.
        return Play.TextAt(P + "装备/属性上/攻击/num");
    }

    [Fact]
    public void TabsSwitchBetweenEquipmentSkillsAndSettings()
    {
        using (var play = Open())
        {
            Assert.True(Play.At(P + "装备").activeSelf);
            // Each tab button activates its page and hides the previous one, and the clicked tab's
            // _2 variant becomes visible.
            play.Click(P + "标签_2_1");
            Assert.True(Play.At(P + "技能").activeSelf);
            Assert.False(Play.At(P + "装备").activeSelf);
            Assert.True(Play.At(P + "标签_2_2").activeSelf);
            play.Click(P + "标签_3_1");
            Assert.True(Play.At(P + "设置").activeSelf);
            Assert.False(Play.At(P + "技能").activeSelf);
            play.Click(P + "标签_1_1");
            Assert.True(Play.At(P + "装备").activeSelf);
        }
    }

    [Fact]
    public void DraggingABagItemOntoTheCharacterWearsItAndBackTakesItOff()
    {
        using (var play = Open())
        {
            GameData gd = GameData.Instance();
            // 8-12 is the bare attack with no weapon worn; the same text must come back once the
            // weapon is taken off.
            Assert.Equal("8-12", Attack());
            play.Drag(Bag0, P + "装备/人物");
            Assert.Equal(3100, gd.Data.Equips.Single().ID);
            Assert.Empty(gd.Items);
            Assert.True(Play.At(P + "装备/人物/1/人物装备底").activeSelf);
            // The panel rounds each end of the rebuilt attack, so the expected text is derived
            // from the data instead of being fixed.
            Assert.Equal(System.Math.Round(gd.Data.Attack[0]) + "-" + System.Math.Round(gd.Data.Attack[1]), Attack());
            Assert.NotEqual("8-12", Attack());
            play.Drag(P + "装备/人物/1/人物装备底", P + "装备/背包");
            Assert.Empty(gd.Data.Equips);
            Assert.Equal(3100, gd.Items.Single().ID);
            Assert.Equal("8-12", Attack());
        }
    }

    [Fact]
    public void ABagItemIsComparedWithTheWornOneAndReplacesIt()
    {
        using (var play = Open(gd => { gd.Items.Clear(); gd.AddToBag(10111); gd.AddToBag(3001); }))
        {
            GameData gd = GameData.Instance();
            // The starting 8-12 plus the sword's 4-9 gives 12-21.
            play.Drag(Bag0, P + "装备/人物");          // 10111: 4-9
            Assert.Equal("12-21", Attack());
            play.Click(Bag0);                           // 3001: 4-7, min same, max 2 less
            Assert.Equal("新手长剑", Play.TextAt(P + "装备/人物/详情/name"));
            // Selecting a bag item previews the swap: 12-21 minus 4-9 plus 4-7 is 12-19, and only
            // the lower maximum is coloured red.
            Assert.Equal("12-<color=#FF0000FF>19</color>", Attack());
            play.Drag(Bag0, P + "装备/人物");
            Assert.Equal(3001, gd.Data.Equips.Single().ID);
            Assert.Equal(10111, gd.Items.Single().ID);
            // After the swap the preview colouring is gone and the replaced sword is back in the
            // bag.
            Assert.Equal("12-19", Attack());
        }
    }

    [Fact]
    public void BagPagesOpenForGemsAndMarkedItemsAreDeleted()
    {
        using (var play = Open())
        {
            GameData gd = GameData.Instance();
            // The second page costs 100 gems, so the starting 200 drop to 100 and the page opens.
            play.Click(Pages + "2");
            Assert.Equal("是否花费100钻扩充背包", Play.TextAt(P + "确认/desc"));
            play.Click(P + "确认/确认");
            Assert.Equal(2, gd.PackCount);
            Assert.Equal(100, gd.Gem);
            Assert.True(Play.At(P + "装备/背包/滑轮/2").activeSelf);
            // The new page is shown, so the first bag slot of page one stays hidden until page one
            // is picked again.
            Assert.False(Play.At(Bag0).activeSelf);
            play.Click(Pages + "3");                    // 1000 gems: too few
            play.Click(P + "确认/确认");
            // With 100 gems left the confirm is refused, the prompt text changes and PackCount
            // stays 2.
            Assert.Equal("钻石不足，到商店进行购买", Play.TextAt(P + "确认/desc"));
            Assert.Equal(2, gd.PackCount);
            play.Click(P + "确认/取消");
            play.Click(Pages + "1");
            Assert.True(Play.At(Bag0).activeSelf);
            // In delete mode clicking an item marks it instead of selecting it, and the second
            // button removes every marked item.
            play.Click(Pages + "删除");
            play.Click(Bag0);
            Assert.True(Play.At(Bag0 + "/叹号").activeSelf);
            play.Click(Pages + "删除中");
            Assert.Empty(gd.Items);
            Assert.False(Play.At(Bag0).activeSelf);
        }
    }

    [Fact]
    public void AttributePointsFromLevelsAreSpentUntilNoneAreLeft()
    {
        // 2000 experience takes level 1 to level 5, and four level-ups at three points each give
        // the 12 points shown.
        using (var play = Open(gd => gd.AddExp(2000)))
        {
            GameData gd = GameData.Instance();
            Assert.Equal(5, gd.Level);
            play.Click(P + "标签_2_1");
            Assert.Equal("12", Play.TextAt(Attr + "属性点/属性点"));
            play.Click(Attr + "点击/1");
            Assert.True(Play.At(Attr + "选中/1").activeSelf);
            Assert.Equal("每级提升0.5%攻击力", Play.TextAt(P + "技能/描述/desc"));
            // Thirteen clicks for twelve points, so the last click must do nothing; the plus
            // button hides once points reach zero.
            for (int i = 0; i < 13; i++)
            {
                play.Click(Attr + "grid2/1/+");
            }
            Assert.Equal(12, gd.Data.AttrDir[1]);
            Assert.Equal(0, gd.Data.AttrPoint);
            Assert.False(Play.At(Attr + "grid2/1/+").activeSelf);
            Assert.Equal("12", Play.TextAt(Attr + "grid2/1/Text"));
            // Twelve points at 0.5% each add 6%, so the minimum attack of 16 becomes 16 × 1.06.
            Assert.Equal(16 * 1.06, gd.Data.Attack[0], 6);
        }
    }

    [Fact]
    public void SkillsAreShownAndDraggedIntoAndOutOfTheActiveSlots()
    {
        using (var play = Open())
        {
            GameData gd = GameData.Instance();
            play.Click(P + "标签_2_1");
            // Selecting a skill only shows its description and level; it does not equip it.
            play.Click(Sk + "2/Image");
            Assert.Equal("恢复生命，受魔力加成", Play.TextAt(P + "技能/描述/desc"));
            Assert.Equal("Lv.3", Play.TextAt(P + "技能/描述/lv"));
            // Dropping onto the first active slot writes the skill ID into ActiveSkills[0] and
            // marks the skill in the list; dragging it back onto the page resets the slot to 0.
            play.Drag(Sk + "1/Image", Sk + "技能装备_1");
            Assert.Equal(1, gd.Data.Skills.ActiveSkills[0]);
            Assert.True(Play.At(Sk + "技能装备_1/1").activeSelf);
            Assert.True(Play.At(Sk + "1/开启").activeSelf);
            play.Drag(Sk + "技能装备_1/1", P + "技能");
            Assert.Equal(0, gd.Data.Skills.ActiveSkills[0]);
            Assert.False(Play.At(Sk + "1/开启").activeSelf);
        }
    }

    [Fact]
    public void TheBestiaryShowsAMonsterAndSwitchesToItsNeighbours()
    {
        using (var play = Open())
        {
            play.Click(P + "标签_3_1");
            // Clicking an entry keyed by a monster ID opens the bestiary card for that monster.
            play.Click(P + "设置/scroll/Container/11002");
            Assert.True(Play.At(P + "图鉴").activeSelf);
            Assert.Equal("骷髅", Play.TextAt(P + "图鉴/name/text"));
            Assert.Equal("90", Play.TextAt(P + "图鉴/生命/num"));
            // The left button moves to the previous monster and hides on the first one, so 11001
            // has no left neighbour.
            play.Click(P + "图鉴/左");
            Assert.Equal("哥布林", Play.TextAt(P + "图鉴/name/text"));
            Assert.False(Play.At(P + "图鉴/左").activeSelf);
            // The model under the card is replaced rather than stacked, so exactly one child
            // remains after switching.
            Assert.Equal(1, Play.At(P + "图鉴/骨骼").transform.childCount);
            play.Click(P + "图鉴");
            Assert.False(Play.At(P + "图鉴").activeSelf);
        }
    }

    [Fact]
    public void SettingsToggleMusicAndLanguageAndRefuseBackToTownOutsideADungeon()
    {
        using (var play = Open())
        {
            // SoundManager and LocalizationManager keep their state across tests, so the finally
            // block turns sound back on and resets the language even when an assert fails.
            try
            {
                play.Click(P + "标签_3_1");
                play.Click(P + "设置/开关/音乐开关");
                Assert.False(SoundManager.GetSoundsStatus());
                Assert.True(Play.At(P + "设置/开关/音乐开关/off").activeSelf);
                play.Click(P + "设置/开关/语言开关");
                // Switching language re-renders the bestiary names, and a second click switches
                // them back.
                Assert.Equal("english", LocalizationManager.Instance.Language);
                Assert.Equal("Goblin", Play.TextAt(P + "设置/scroll/Container/11001/name"));
                play.Click(P + "设置/开关/语言开关");
                Assert.Equal("哥布林", Play.TextAt(P + "设置/scroll/Container/11001/name"));
                // Outside a dungeon the back-to-town button opens no dialog and leaves the
                // character panel open.
                play.Click(P + "回城/取消");
                play.Click(P + "设置/回城");
                Assert.False(Play.At(P + "回城").activeSelf);
                Assert.True(Play.At(P.TrimEnd('/')).activeSelf);
            }
            finally
            {
                if (!SoundManager.GetSoundsStatus())
                {
                    SoundManager.SoundsToggle();
                }
                LocalizationManager.Instance.ChangedLanguage("chinese");
            }
        }
    }

    [Fact]
    public void BuildAddsEquipmentAttributePointsAndSkills()
    {
        // There is no logon and no panel here; Build is called directly, so only the data
        // arithmetic is checked.
        using (var play = new Play())
        {
            GameData gd = GameData.Instance();
            RoleData d = gd.Data;
            // Base role: life 200 and armour 5.
            d.Build();
            Assert.Equal(200, d.Life);
            Assert.Equal(5, d.Armor);
            d.Equips.Add(EquipItem.CreateEquip(10112));  // armour: life 30, armour 5
            d.Equips.Add(EquipItem.CreateEquip(10111));  // sword: 4-9
            // Build recomputes from the base plus worn items: 200 + 30 life, 5 + 5 armour, and
            // 8-12 plus 4-9 attack.
            d.Build();
            Assert.Equal(230, d.Life);
            Assert.Equal(10, d.Armor);
            Assert.Equal(new double[] { 12, 21 }, d.Attack);
            // Ten points in attribute 5 add 6% life (230 × 1.06), and five points in attribute 3
            // put critical at 7.
            d.AttrDir[5] = 10;
            d.AttrDir[3] = 5;
            d.Build();
            Assert.Equal(230 * 1.06, d.Life, 6);
            Assert.Equal(7, d.Critical, 6);
            // Skill 7 scales attack by 1.25 and armour by 0.75, so 12 becomes 15 and 10 becomes
            // 7.5.
            d.Skills.ActiveSkills.Add(7);
            d.Build();
            Assert.Equal(12 * 1.25, d.Attack[0], 6);
            Assert.Equal(10 * 0.75, d.Armor, 6);
            // Inside a dungeon Build keeps the current life; outside, it refills current life to
            // the maximum.
            gd.InDugeon = true;
            d.CurLife = 1;
            d.Build();
            Assert.Equal(1, d.CurLife);
            gd.InDugeon = false;
            d.Build();
            Assert.Equal(d.Life, d.CurLife);
        }
    }

    [Fact]
    public void AttrResetAsksFor300GemsThenGivesBackThreePointsALevel()
    {
        // 100 experience reaches level 2 and gives 3 points, one of which is spent on attribute 5.
        using (var play = Open(gd => gd.AddExp(100)))
        {
            GameData gd = GameData.Instance();
            play.Click(P + "标签_2_1");
            play.Click(Attr + "grid2/5/+");
            Assert.Equal(2, gd.Data.AttrPoint);
            play.Click(Attr + "重置/重置");
            Assert.Equal("是否花费300钻重置属性点", Play.TextAt(P + "确认/desc"));
            play.Click(P + "确认/确认");
            // With 200 gems the 300-gem reset is refused, and the spent point stays spent.
            Assert.Equal("钻石不足，到商店进行购买", Play.TextAt(P + "确认/desc"));
            Assert.Equal(2, gd.Data.AttrPoint);
            play.Click(P + "确认/确认");                // on to the gem purchase, which pays nothing
            Assert.True(Play.At("UI/Canvas/AuxExPanel/charge").activeSelf);
            // Opening the purchase panel leaves the balance at 200, so 100 gems are added to
            // afford the reset.
            Assert.Equal(200, gd.Gem);
            gd.AddGem(100);
            play.Click(Attr + "重置/重置");
            play.Click(P + "确认/确认");
            Assert.Equal(0, gd.Gem);
            Assert.Empty(gd.Data.AttrDir);
            // Reset clears every spent point and grants 3 per level, so level 2 gives 6, more than
            // the 3 held before.
            Assert.Equal(6, gd.Data.AttrPoint);
            Assert.Equal("6", Play.TextAt(Attr + "属性点/属性点"));
            Assert.False(Play.At(P + "确认").activeSelf);
        }
    }

    [Fact]
    public void SkillDragReleaseKeepsModesAndLocksAndSwapsSlots()
    {
        using (var play = Open(gd => gd.AddExp(100)))
        {
            var active = GameData.Instance().Data.Skills.ActiveSkills;
            play.Click(P + "标签_2_1");
            play.Drag(Sk + "2/Image", Sk + "技能装备_1");    // needs level 3
            play.Drag(Sk + "1/Image", Sk + "技能装备_4");    // active skill, passive slot
            // Both drops are refused: skill 2 is above level 2, and skill 1 is not allowed in slot
            // 4. All six slots stay 0.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, active);
            play.Drag(Sk + "1/Image", Sk + "技能装备_1");
            play.Drag(Sk + "1/Image", Sk + "技能装备_2");    // already worn
            play.Drag(Sk + "4/Image", Sk + "技能装备_2");
            Assert.Equal(new[] { 1, 4, 0, 0, 0, 0 }, active);
            // Dragging a worn skill onto an occupied slot swaps the two slots.
            play.Drag(Sk + "技能装备_1/1", Sk + "技能装备_2");
            Assert.Equal(new[] { 4, 1, 0, 0, 0, 0 }, active);
            // Slot 5 refuses skill 1 just as slot 4 did, so nothing moves.
            play.Drag(Sk + "技能装备_2/1", Sk + "技能装备_5");
            Assert.Equal(new[] { 4, 1, 0, 0, 0, 0 }, active);
            // Dropped onto an empty slot, the skill moves; its old slot becomes 0 and its icon
            // child is hidden.
            play.Drag(Sk + "技能装备_1/4", Sk + "技能装备_3");
            Assert.Equal(new[] { 0, 1, 4, 0, 0, 0 }, active);
            Assert.False(Play.At(Sk + "技能装备_1").transform.GetChild(1).gameObject.activeSelf);
        }
    }

    [Fact]
    public void EquipmentDropsElsewhereChangeNothing()
    {
        // Item 1 goes in behind the starting weapon at index 1, in the second bag cell.
        using (var play = Open(gd => gd.AddToBag(1)))
        {
            GameData gd = GameData.Instance();
            Assert.Equal(1, gd.Items[1].ID);
            play.Drag(P + "装备/背包/grid/格子1/背包物品", P + "装备/人物");   // a material
            // Dropping a bag item onto the bag, and a worn item onto the character, both change
            // nothing.
            play.Drag(Bag0, P + "装备/背包");
            Assert.Empty(gd.Data.Equips);
            play.Drag(Bag0, P + "装备/人物");
            play.Drag(P + "装备/人物/1/人物装备底", P + "装备/人物");
            Assert.Equal(3100, gd.Data.Equips.Single().ID);
            Assert.Equal(1, gd.Items.Single().ID);
            play.Click(Pages + "删除");
            play.Drag(P + "装备/人物/1/人物装备底", P + "装备/背包");   // no taking off while deleting
            Assert.Single(gd.Data.Equips);
        }
    }
}
