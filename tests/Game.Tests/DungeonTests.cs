/*
 * Drives the dungeon through the Play harness. Enter builds a floor, often from a Play.Picture row
 * layout, and the tests move the hero with the on-screen pad, tap cells, click scroll buttons and
 * broadcast EventKit events. They then check GameData and the LevelGenerator on the Map(Clone)
 * object. Cells map to scene positions as (column + 0.5, -row - 0.5), and objects are looked up by
 * row × 10000 + column. Floors above 10000 are boss floors, and several facts check how Floor and
 * MaxFloor move around them.
 */
using System.Collections.Generic;
using System.Linq;
using Karcero.Engine;
using Karcero.Engine.Models;
using Sydavo.Game;
using Sydavo.Role;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The dungeon: scene selection, the map, walking, chests, buffs, the gate, the boss floor, scrolls, monster info, back to town.</summary>
public class DungeonTests : System.IDisposable
{
    const string Battle = "UI/Canvas/BattlePanel/";
    const string Pad = Battle + "dirbtn/rect";
    const string Props = Battle + "allprops/bottom_props/props/content/";
    const string Scenes = "UI/Canvas/AuxExPanel/sceneselect/bg/sv/Viewport/Content/";
    /// <summary>
    /// Direction codes shared by Walk and LevelGenerator.Step.
    /// </summary>
    const int Right = 1, Left = 2, Up = 3, Down = 4;
    readonly Play play = new Play();

    public void Dispose()
    {
        play.Dispose();
    }

    static GameData Data
    {
        get { return GameData.Instance(); }
    }

    static LevelGenerator Level
    {
        // The first LevelGenerator on the live map object, which exists only while a floor is
        // loaded.
        get { return Play.At("Map(Clone)").GetComponents<LevelGenerator>()[0]; }
    }

    /// <summary>Presses the direction pad in direction dir, holds it for seconds, releases.</summary>
    void Walk(int dir, float seconds = 0.1f)
    {
        // Pad offsets indexed by direction code, 40 units from the centre; index 0 is never used
        // by the callers.
        Vector2[] at = { Vector2.zero, new Vector2(40, 0), new Vector2(-40, 0), new Vector2(0, 40), new Vector2(0, -40) };
        Pointer.Down(Play.At(Pad), at[dir]);
        play.Frames(seconds);
        Pointer.Up(Play.At(Pad), at[dir], null);
        // Waits after release so the last step finishes before positions are read.
        play.Frames(0.4f);
    }

    void Tap(int row, int column)
    {
        // Presses the world point at the centre of the cell, using the same (column + 0.5, -row -
        // 0.5) mapping as the map objects.
        Input.Press(new Vector2(column + 0.5f, -row - 0.5f));
        play.Frames(0.1f);
    }

    static int[] Pos()
    {
        return new[] { Level.Pos.row, Level.Pos.column };
    }

    static T At<T>(int row, int column) where T : BaseObject
    {
        // Objects are keyed by row × 10000 + column, so (2,1) is 20001; the cast gives null for an
        // object of another type.
        return Level.FindMonster(row * 10000 + column) as T;
    }

    static string Toast
    {
        get { return Play.TextAt("UI/Canvas/AuxExPanel/infotip/Text"); }
    }

    [Fact]
    public void SceneListShowsGroupsOfFiveFloorsAndAnOpenGroupEntersTheDungeon()
    {
        play.Logon();
        play.Click("UI/Canvas/MainPanel/bg/fuben");
        // There are twenty entries, the first labelled 1 - 5; the second is still locked and shows
        // question marks.
        Assert.Equal(20, Play.At(Scenes + "1").transform.parent.childCount);
        Assert.Equal("关卡 1 - 5", Play.TextAt(Scenes + "1/name02"));
        Assert.Equal("????", Play.TextAt(Scenes + "2/name02"));
        // A locked entry neither closes the selection nor builds a map.
        play.Click(Scenes + "2");
        Assert.True(Play.At("UI/Canvas/AuxExPanel/sceneselect").activeSelf);
        Assert.Null(GameObject.FindPath("Map(Clone)"));
        play.Click(Scenes + "1");
        play.Frames(1f);
        Assert.False(Play.At("UI/Canvas/AuxExPanel/sceneselect").activeSelf);
        // Entering writes a temporary save beside the main one.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(play.SaveDir, "save.data.tmp")));
        Assert.True(Play.At("UI/Canvas/BattlePanel").activeSelf);
        Assert.Equal("Level 1", Play.TextAt(Battle + "task_01/bg/Text"));
        Assert.True(Data.InDugeon);
        Assert.Equal("Map", GameObject.FindGameObjectWithTag("Map").name.Replace("(Clone)", ""));
    }

    [Fact]
    public void NewMapHoldsEachThingAtItsCellTheHeroInHisGearAndAMiniMap()
    {
        play.Enter();
        Map<Cell> map = Data.Map;
        Assert.InRange(map.Width, 10, 15);
        Assert.InRange(map.Height, 10, 15);
        // The terrain each kind of map object must sit on.
        var kinds = new Dictionary<System.Type, TerrainType> { { typeof(Gate), TerrainType.DownStairway }, { typeof(TreasureBox), TerrainType.Item },
            { typeof(Drop), TerrainType.Trap }, { typeof(Obstacle), TerrainType.Obstacle }, { typeof(RoleController), TerrainType.Monster } };
        var monsters = new List<int> { 11001, 11002, 11003, 11004 };
        int things = 0;
        foreach (Transform t in Play.At("Map(Clone)").transform)
        {
            BaseObject o = t.gameObject.GetComponents<BaseObject>().FirstOrDefault();
            // The hero is skipped here and checked separately against the up stairway.
            if (o == null || o == Level.Main)
            {
                continue;
            }
            things++;
            Assert.Equal(kinds[o.GetType()], map.GetCell(o.X, o.Y).Terrain);
            // X is the row and Y the column, since localPosition is (Y + 0.5, -X - 0.5).
            Assert.Equal(new Vector3(o.Y + 0.5f, -o.X - 0.5f, 0), t.localPosition);
            RoleController rc = o as RoleController;
            if (rc != null)
            {
                // IDs above 50000 are elites. The base monster is found through its elite field,
                // and only elites carry a jingying child.
                int id = rc.RoleID > 50000 ? monsters.Find(m => Parser.GetMonster(m.ToString()).elite == rc.RoleID) : rc.RoleID;
                Assert.Contains(id, monsters);
                Assert.Equal(rc.RoleID > 50000, t.Cast<Transform>().Any(c => c.name == "jingying"));
            }
        }
        // Every cell past UpStairway holds one object, except that traps past the fourth get none;
        // with 6 trap cells, 2 cells stay empty.
        int cells = map.GetAllCells().Count(c => c.Terrain > TerrainType.UpStairway);
        Assert.Equal(cells, things + System.Math.Max(0, map.GetAllCells().Count(c => c.Terrain == TerrainType.Trap) - 4));
        Rotorz.Tile.TileSystem tiles = Play.At("Map(Clone)/TileMap").GetComponents<Rotorz.Tile.TileSystem>()[0];
        foreach (Cell c in map.GetAllCells().Where(c => c.Terrain == TerrainType.Room))
        {
            Assert.Equal((c.Row + c.Column) % 2 == 0 ? "Sand1" : "Sand2", tiles.GetTile(c.Column, c.Row).brush.name); // painted as (Column, Row)
        }
        Assert.Equal(TerrainType.UpStairway, map.GetCell(Pos()[0], Pos()[1]).Terrain);
        Assert.Equal(new Vector3(Pos()[1] + 0.5f, -Pos()[0] - 0.5f, 0), Level.Main.transform.localPosition);
        Assert.Equal(RoleType.Hero, Level.Main.roleType);
        // The hero wears 3001, 3002 and 3003 in the weapon, head and shield slots.
        Assert.Equal(3001, Level.Main.Equipped["weapon"]);
        Assert.Equal(3002, Level.Main.Equipped["head"]);
        Assert.Equal(3003, Level.Main.Equipped["shield"]);

        play.Click(Battle + "minmap");
        Transform root = Play.At("Map(Clone)/Camera/MiniMap/root").transform;
        Assert.True(root.gameObject.activeInHierarchy);
        foreach (Transform icon in root)
        {
            BaseObject o = icon.gameObject.GetComponents<BaseObject>().FirstOrDefault();
            int[] cell = o != null ? new[] { o.X, o.Y } : (icon.name == "主角(Clone)" ? Pos() : null);
            if (cell != null)
            {
                // Mini-map icons use the same cell mapping scaled by 0.3; icons that are neither
                // map objects nor the hero are not checked.
                Assert.Equal(new Vector3((cell[1] + 0.5f) * 0.3f, -(cell[0] + 0.5f) * 0.3f, 0), icon.localPosition);
            }
        }
    }

    [Fact]
    public void DirectionPadWalksTheHeroUntilReleasedOrStoppedAndTheCameraFollows()
    {
        // Row 1 has the hero at column 1, floor up to column 3 and an obstacle at column 4; below
        // the hero only (2,1) is floor.
        play.Enter(Play.Picture("       ", " U..O. ", " .     ", "       "));
        // Held for 1.5 s, the hero stops at (1,3) in front of the obstacle.
        Walk(Right, 1.5f);
        Assert.Equal(new[] { 1, 3 }, Pos());
        Assert.Equal(new Vector3(3.5f, -1.5f, 0), Level.Main.transform.localPosition);
        play.Frames(1f);
        Assert.Equal(Level.Main.transform.position, Play.At("Map(Clone)/Camera").transform.position);
        // (2,3) is void, so walking down is refused.
        Walk(Down);
        Assert.Equal(new[] { 1, 3 }, Pos());
        // 0.3 s covers two steps, back to (1,1).
        Walk(Left, 0.3f);
        Assert.Equal(new[] { 1, 1 }, Pos());
        // Left of (1,1) is void, so only the second walk moves, down to (2,1).
        Walk(Left);
        Walk(Down);
        Assert.Equal(new[] { 2, 1 }, Pos());
    }

    [Fact]
    public void SteppingOnAChestOpensItAndOnABuffPicksIt()
    {
        play.Enter(Play.Picture("      ", " UI.  ", " T    ", "      "));
        // Three tasks under key 1 (tasks 2, 3 and 4); opening the chest advances exactly one of
        // them by one.
        Data.tasks = new List<TaskInfo> { new TaskInfo { key = 1, task = 2 }, new TaskInfo { key = 1, task = 3 }, new TaskInfo { key = 1, task = 4 } };
        Walk(Right);
        // The chest blocks the step. The hero stays at (1,1) while the chest opens, is marked
        // Broken on the map and adds a second bag item.
        Assert.Equal(new[] { 1, 1 }, Pos());
        Assert.True(At<TreasureBox>(1, 2).Status);
        Assert.True(Data.Map.GetCell(1, 2).Broken);
        Assert.Equal(2, Data.Items.Count);
        Assert.True(Play.At("UI/Canvas/AuxExPanel/awards").activeSelf);
        Assert.Equal(1, Data.tasks.Sum(t => t.count));
        Assert.Single(new[] { 1, 2, 3 }, i => Play.TextAt(Battle + "task_02/num0" + i).StartsWith("1/"));

        // Flag is read first because the drop object is gone after pickup.
        int flag = At<Drop>(2, 1).Flag;
        Walk(Down);
        Assert.Equal(new[] { 2, 1 }, Pos());
        Assert.Null(At<Drop>(2, 1));
        Assert.Equal(1, Data.BuffDrops["1"]);
        // Only a drop with flag 1 gives 100 gold.
        Assert.Equal(flag == 1 ? "100" : "0", Play.TextAt(Battle + "goldbg/goldnum"));
    }

    [Fact]
    public void TheGateAsksAndNextGoesToTheNextFloor()
    {
        Map<Cell> map = Play.Picture("     ", " UD. ", " ... ", "     ");
        play.Enter(map);
        Walk(Right);
        Assert.True(Play.At(Battle + "nextleveltip").activeSelf);
        // Exit closes the prompt and keeps floor 1; the hero stays beside the gate, so walking
        // right asks again.
        play.Click(Battle + "nextleveltip/dialog/exit");
        Assert.False(Play.At(Battle + "nextleveltip").activeSelf);
        Assert.Equal(1, Data.Floor);
        Walk(Right);
        play.Click(Battle + "nextleveltip/dialog/next");
        play.Frames(0.5f);
        Assert.Equal(2, Data.Floor);
        Assert.Equal(2, Data.MaxFloor);
        // Floor 2 maps are larger than floor 1's 10 to 15.
        Assert.InRange(Data.Map.Width, 12, 19);
        Assert.Equal(TerrainType.UpStairway, Data.Map.GetCell(Pos()[0], Pos()[1]).Terrain);
        Assert.Equal("Level 2", Play.TextAt(Battle + "task_01/bg/Text"));
    }

    [Theory]
    [InlineData(5, 6, 6)]
    [InlineData(20, 10001, 20)]
    [InlineData(10001, 21, 21)]
    [InlineData(10005, 1, 100)]
    public void NextFloorAfterEveryTwentiethIsTheBossAndAfterTheBossTheStory(int floor, int next, int max)
    {
        play.Enter();
        Data.Floor = floor;
        // Boss floors set MaxFloor to (floor - 10000) × 20, so 10005 gives 100; ordinary floors
        // use the floor itself.
        Data.MaxFloor = floor < 10000 ? floor : (floor - 10000) * 20;
        // Floor 10005 advances through the UI event and the others through the plain one. From 20
        // the next floor is 10001 with MaxFloor kept at 20; from 10001 it is 21.
        EventKit.Broadcast(floor == 10005 ? "ui next level" : "next level");
        Assert.Equal(next, Data.Floor);
        Assert.Equal(max, Data.MaxFloor);
    }

    [Fact]
    public void BossFloorIsTheArenaWithTheBossOnNineCellsAndRefusesTeleports()
    {
        // Items 51 and 52 go into the bag for the teleport checks, and Floor 20 makes the gate
        // lead to a boss floor.
        play.Enter(Play.Picture("     ", " UD. ", " ... ", "     "), 51, 52);
        Data.Floor = 20;
        Walk(Right);
        play.Click(Battle + "nextleveltip/dialog/next");
        play.Frames(0.5f);
        Assert.Equal(10001, Data.Floor);
        Assert.Equal(21, Data.Map.Width);
        Assert.Equal(9, Data.Map.Height);
        // The arena is fixed at 21 × 9, with the hero at (5,2) and the boss centred at (5,13).
        Assert.Equal(new[] { 5, 2 }, Pos());
        RoleController boss = At<RoleController>(5, 13);
        Assert.Equal(90001, boss.RoleID);
        Assert.Equal(RoleType.Boss, boss.roleType);
        // The boss is registered on every cell of the 3 × 3 block around its centre.
        for (int r = 4; r <= 6; r++)
        {
            for (int c = 12; c <= 14; c++)
            {
                Assert.Same(boss, At<RoleController>(r, c));
            }
        }
        Assert.NotNull(At<Gate>(5, 19));
        Assert.Equal(3, At<TreasureBox>(2, 17).Flag);
        play.Click(Battle + "minmap");
        // The mini-map stays hidden on the boss floor.
        Assert.False(Play.At("Map(Clone)/Camera/MiniMap").activeSelf);
        play.Click(Props + "51/tu");
        Assert.Equal("Boss关卡中不能使用大师传送卷轴", Toast);
        play.Click(Props + "52/tu");
        Assert.Equal("Boss关卡中不能使用不稳定传送卷轴", Toast);
        // A refused scroll is not consumed.
        Assert.Equal(1, Data.GetItemCount(52));
    }

    [Fact]
    public void ScrollsTeleportWithinFourStepsAtRandomAndBackToTown()
    {
        // The bag gets two 51s, one 52 and one 54, and the hero starts at (1,1).
        play.Enter(Play.Picture("         ", " U...... ", " ....... ", "         "), 51, 51, 52, 54);
        play.Click(Props + "51/tu");
        // Scroll 51 shows eight destination markers.
        Assert.Equal(8, Play.At(Battle + "transfer_effects").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        // (1,6) is five columns away, out of range. (2,4) is one row and three columns, four
        // steps, so the hero jumps there and one 51 is used.
        Tap(1, 6);
        Assert.Equal(new[] { 1, 1 }, Pos());
        Tap(2, 4);
        Assert.Equal(new[] { 2, 4 }, Pos());
        Assert.Equal(new Vector3(4.5f, -2.5f, 0), Level.Main.transform.localPosition);
        Assert.Equal(1, Data.GetItemCount(51));

        // Holding the pad keeps the hero moving, so the scroll is refused; the pad is released and
        // the test waits before the next scroll.
        Pointer.Down(Play.At(Pad), new Vector2(40, 0));
        play.Click(Props + "51/tu");
        Assert.Equal("移动过程中不能使用传送卷轴", Toast);
        Pointer.Up(Play.At(Pad), Vector2.zero, null);
        play.Frames(0.5f);

        play.Click(Props + "52/tu");
        // Scroll 52 drops the hero on a random Room cell and is used up.
        Assert.Equal(TerrainType.Room, Data.Map.GetCell(Pos()[0], Pos()[1]).Terrain);
        Assert.Equal(0, Data.GetItemCount(52));

        play.Click(Props + "54/tu");
        Assert.Equal("是否确定回城?", Play.TextAt("UI/Canvas/AuxExPanel/msgbox/dialog/title"));
        // The town scroll asks first; confirming removes the map, returns to the main screen and
        // uses up the scroll.
        play.Click("UI/Canvas/AuxExPanel/msgbox/dialog/ok");
        play.Frames(0.1f);
        Assert.True(Play.At("UI/Canvas/MainPanel").activeSelf);
        Assert.Null(GameObject.FindPath("Map(Clone)"));
        Assert.Equal(0, Data.GetItemCount(54));
    }

    [Fact]
    public void ScrollsAreRefusedInBattle()
    {
        play.Enter(Play.Picture("      ", " UM.  ", "      ", "      "), 51, 54);
        // The monster right of the hero stops the step and starts a battle; both scrolls are then
        // refused and not consumed.
        Walk(Right);
        play.Click(Props + "51/tu");
        Assert.Equal("战斗过程中不能使用大师传送卷轴", Toast);
        play.Click(Props + "54/tu");
        Assert.Equal("战斗过程中不能使用回城卷轴", Toast);
        Assert.Equal(1, Data.GetItemCount(54));
    }

    [Fact]
    public void TappingAMonsterShowsItsInfo()
    {
        play.Enter(Play.Picture("      ", " U..M ", "      ", "      "));
        Transform bg = Play.At(Battle + "enemyinfo/bg").transform;
        // Tapping a floor cell leaves the info hidden at scale zero; tapping the monster shows it
        // at scale one.
        Tap(1, 2);
        Assert.Equal(Vector3.zero, bg.localScale);
        Tap(1, 4);
        Assert.Equal(Vector3.one, bg.localScale);
        Assert.Equal(Parser.GetMonster(At<RoleController>(1, 4).RoleID.ToString()).name, Play.TextAt(Battle + "enemyinfo/bg/namebg/name"));
        play.Click(Battle + "enemyinfo");
        Assert.Equal(Vector3.zero, bg.localScale);
    }

    [Fact]
    public void QuitInsideResumesTheSameMapAndExitFromDeathRestoresTheEntrySave()
    {
        Map<Cell> map = Play.Picture("      ", " U... ", " ...D ", "      ");
        play.Enter(map);
        Walk(Right);
        // Quitting inside keeps the map; logon offers to resume, and the hero is back at (1,2) on
        // the same terrain.
        play.Restart();
        play.Logon();
        Assert.True(Play.At("UI/Canvas/AuxExPanel/firsttip").activeSelf);
        play.Click("UI/Canvas/AuxExPanel/firsttip/dialog/ok");
        play.Frames(1f);
        Assert.Equal(new[] { 1, 2 }, Pos());
        Assert.True(map.GetAllCells().Select(c => c.Terrain).SequenceEqual(Data.Map.GetAllCells().Select(c => c.Terrain)));

        Data.Gold = 777;
        Data.Data.CurLife = 1;
        // The death exit undoes the run: gold, floor, map and life return to the entry state, and
        // the save no longer holds a map buffer.
        EventKit.Broadcast("Hero_Die");
        play.Click(Battle + "herodie/dialog/exit");
        play.Frames(0.1f);
        Assert.Equal(0, Data.Gold);
        Assert.Equal(1, Data.Floor);
        Assert.Null(Data.Map);
        Assert.Equal(Data.Data.Life, Data.Data.CurLife);
        Assert.Null(GameObject.FindPath("Map(Clone)"));
        Assert.True(Play.At("UI/Canvas/MainPanel").activeSelf);
        Assert.DoesNotContain("mapBuffer\": \"", System.IO.File.ReadAllText(System.IO.Path.Combine(play.SaveDir, "save.data")));
    }

    [Fact]
    public void ExitFromDeathShowsTheEntrySaveOnTheMainScreen()
    {
        play.Enter(Play.Picture("      ", " U... ", " ...D ", "      "));
        Data.Gold = 36;
        EventKit.Broadcast("Hero_Die");
        // Revive once, then die again and exit. The main screen shows the entry save's 200 gems
        // and 0 gold, not the 36 gold set inside.
        play.Click(Battle + "herodie/dialog/revive");
        EventKit.Broadcast("Hero_Die");
        play.Click(Battle + "herodie/dialog/exit");
        Assert.Equal("200", Play.TextAt("UI/Canvas/MainPanel/bottom/gembg/num"));
        Assert.Equal("0", Play.TextAt("UI/Canvas/MainPanel/bottom/goldbg/num"));
    }

    [Fact]
    public void StepStopsAtVoidAndAtObstaclesOnlyOnStoryFloors()
    {
        play.Enter(Play.Picture("      ", " UO.  ", " .    ", "      "));
        // Above (1,1) is void and to the right is an obstacle, so both steps fail; a null cell is
        // never enterable.
        Assert.False(Level.Step(Up));
        Assert.False(Level.Step(Right));
        Assert.False(Level.CheckTile(null));
        // The same obstacle cell is refused on floor 10000 and accepted on 10001.
        Data.Floor = 10000;
        Assert.False(Level.CheckTile(Data.Map.GetCell(1, 2)));
        Data.Floor = 10001;
        Assert.True(Level.CheckTile(Data.Map.GetCell(1, 2)));
        Assert.True(Level.Step(Down));
        Assert.Equal(new[] { 2, 1 }, Pos());
        // After stepping down, LastPos is the key of (2,1): 2 × 10000 + 1.
        Assert.Equal(20001, Data.LastPos);
    }

    /// <summary>Opens a chest of that kind on floor 1 and gives the item it put in the bag.</summary>
    int OpenChest(int flag)
    {
        var go = new GameObject("box");
        var box = go.AddComponent<TreasureBox>();
        box.Flag = flag;
        // The chest is initialised at cell (0,0) and given a few frames before it is triggered.
        box.Init(0, 0);
        play.Frames(0.05f);
        // Counts are taken per ID before opening. The result is the first item that is new or
        // whose count grew, or 0 when nothing was added.
        var before = Data.Items.Select(i => i.ID).Distinct().ToDictionary(id => id, id => Data.GetItemCount(id));
        box.OnTrigger(null);
        Item got = Data.Items.FirstOrDefault(i => !before.ContainsKey(i.ID) || Data.GetItemCount(i.ID) > before[i.ID]);
        return got != null ? got.ID : 0;
    }

    [Fact]
    public void ChestDrawsLuckPotionAndSkillLowerTheLowQualityAndAFullBagAsks()
    {
        play.Enter();
        // Luck 25, the treasure potion and the quality skill together must keep quality 1 out of
        // ten gold chest draws.
        Data.Data.Luck = 25;
        Data.treasurePotion = true;
        Data.Data.Skills.ActiveSkills.Add((int)SKILL_ID.BEST_QUALITY_UP);
        for (int i = 0; i < 10; i++)
        {
            Assert.NotEqual(1, Parser.GetEquipment(OpenChest((int)TBOX.GOLD).ToString()).quality);
        }
        // The bag is cut down to 53 and 54 so the jar and statue draws show up as new items from
        // floor 1's drop table.
        Data.Items.Clear();
        Data.AddToBag(53);
        Data.AddToBag(54);
        Assert.Contains(OpenChest((int)TBOX.JAR), Parser.GetDrop("1").jar);
        Assert.Contains(OpenChest((int)TBOX.STATUE), Parser.GetDrop("1").statue);
        while (!Data.BagFull())
        {
            Data.AddToBag(3100);
        }
        // With the bag full, a common chest adds nothing and shows the bag-full panel.
        Assert.Equal(0, OpenChest((int)TBOX.COMMON));
        Assert.True(Play.At(Battle + "bagfull").activeSelf);
    }
}
