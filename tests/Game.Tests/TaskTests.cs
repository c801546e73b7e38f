/*
 * Exercises the task and achievement panel and the counters behind it. Each test gets its own
 * Play, seeds the save with three tasks before logon, then either clicks through the panel or
 * broadcasts game events through EventKit and reads counts and flags back from GameData. The tests
 * check that awards are paid once, that kills and chests count only for the task's monster or
 * floor, and that a scene reload does not double count.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Xunit;

/// <summary>Tasks and achievements (AuxExPanel): opened from the main screen's task building, fed by the game's events.</summary>
public class TaskTests : System.IDisposable
{
    const string Panel = "UI/Canvas/AuxExPanel/AchievementAndTask/bg/";
    /// <summary>
    /// Created before the constructor body runs, so the program has already started when the tasks
    /// are seeded and logon follows.
    /// </summary>
    readonly Play play = new Play();

    static GameData Data
    {
        get { return GameData.Instance(); }
    }

    /// <summary>The save's three tasks (of Task row 1): kill goblins (10), strengthen 10131 (1), enchant 10111 (1).</summary>
    public TaskTests()
    {
        // Replaces the save's task list before logon, so the panel is built from these rows;
        // random holds the monster or item each task targets.
        Data.tasks = new List<TaskInfo>
        {
            new TaskInfo { key = 1, task = 1, random = 11001 },
            new TaskInfo { key = 1, task = 5, random = 10131 },
            new TaskInfo { key = 1, task = 6, random = 10111 },
        };
        play.Logon();
    }

    public void Dispose()
    {
        play.Dispose();
    }

    static bool Claimable(string path)
    {
        return Play.At(Panel + path).GetComponent<Button>().interactable;
    }

    [Fact]
    public void TaskBuildingShowsAchievementsAndTasksAndPaysEachAwardOnce()
    {
        play.Click("UI/Canvas/MainPanel/bg/task");
        Assert.Equal("等级 I", Play.TextAt(Panel + "zuo/title"));
        Assert.Equal("1/5", Play.TextAt(Panel + "zuo/desbg/achive/03"));
        Assert.Equal("碎罐 V", Play.TextAt(Panel + "zuo/Scroller/Container/29/29/text"));
        Assert.False(Claimable("zuo/desbg/btn"));

        // Four more levels reach the level achievement's target of 5, and the tab button is
        // clicked again to redraw the panel.
        Data.AddLevel(4);
        play.Click(Panel + "zuobtn");
        Assert.Equal("完成", Play.TextAt(Panel + "zuo/desbg/achive/03"));
        Assert.True(Claimable("zuo/desbg/btn"));
        play.Click(Panel + "zuo/desbg/btn");
        // The second claim must pay nothing: 200 starting gems plus one award of 10 gives 210.
        play.Click(Panel + "zuo/desbg/btn");
        Assert.Equal(210, Data.Gem);
        Assert.Equal("10", Play.TextAt(Panel + "zuo/score/num"));
        Assert.Equal("图标_完成", Play.At(Panel + "zuo/Scroller/Container/0/0/tu").GetComponent<Image>().sprite.name);

        play.Click(Panel + "youbtn");
        Assert.Equal("击杀哥布林", Play.TextAt(Panel + "you/desbg01/text"));
        Assert.Equal("0/10", Play.TextAt(Panel + "you/desbg01/achive/03"));
        Assert.Equal("0/1", Play.TextAt(Panel + "you/desbg02/achive/03"));
        EventKit.Broadcast<int, int>("Strong_One_Equipment", 10131, 1);
        play.Click(Panel + "youbtn");
        Assert.Equal("1/1", Play.TextAt(Panel + "you/desbg02/achive/03"));
        Assert.True(Claimable("you/desbg02/btn"));
        play.Click(Panel + "you/desbg02/btn");
        // Same double claim on the task: gold goes from 0 to 100 and gems from 210 to 215, paid
        // once.
        play.Click(Panel + "you/desbg02/btn");
        Assert.Equal(100, Data.Gold);
        Assert.Equal("100", Play.TextAt("UI/Canvas/MainPanel/bottom/goldbg/num"));
        Assert.Equal(215, Data.Gem);
        // After the claim the slot starts over at zero progress and its button goes dead.
        Assert.Equal("0/", Play.TextAt(Panel + "you/desbg02/achive/03").Substring(0, 2));
        Assert.False(Claimable("you/desbg02/btn"));
    }

    [Fact]
    public void KillsCountForTheTaskOnlyWithItsMonsterAndStopAtTheTarget()
    {
        // Twelve goblin kills and one kill of another monster: the task stops at its target of 10
        // and is flagged done, while achievement 24 counts all 13 and stays unflagged.
        for (int i = 0; i < 12; i++)
        {
            EventKit.Broadcast("Kill_One_Monster", 11001);
        }
        EventKit.Broadcast("Kill_One_Monster", 11002);
        Assert.Equal(10, Data.tasks[0].count);
        Assert.Equal(1, Data.tasks[0].flag);
        Assert.Equal(13, Data.GetAchievementInfo("24").count);
        Assert.Equal(0, Data.GetAchievementInfo("24").flag);
        EventKit.Broadcast("Kill_One_Boss", 90001);
        Assert.Equal(1, Data.GetAchievementInfo("99").flag);
    }

    [Fact]
    public void ChestsCountForTheTaskOnlyOnItsFloors()
    {
        Data.tasks[0] = new TaskInfo { key = 1, task = 2 };
        EventKit.Broadcast("Open_One_Box", 1);
        // The two boxes are opened on different floors, and only one of them may count for the
        // task, while each of the two achievements counts one.
        Data.Floor = 6;
        EventKit.Broadcast("Open_One_Box", 2);
        Assert.Equal(1, Data.tasks[0].count);
        Assert.Equal(1, Data.GetAchievementInfo("14").count);
        Assert.Equal(1, Data.GetAchievementInfo("19").count);
    }

    [Fact]
    public void AfterASceneReloadAKillCountsOnce()
    {
        // Reloads without EventKit.Clear, so handlers from the first start stay registered, yet
        // one kill must still count once.
        UnityEngine.Engine.Reset();
        Program.Start();
        play.Logon();
        EventKit.Broadcast("Kill_One_Monster", 11001);
        Assert.Equal(1, Data.GetAchievementInfo("24").count);
    }

    [Fact]
    public void SmithyGoldAndPowerFinishTheirAchievements()
    {
        // Three strengthens of item 3100 leave the task on 10131 at 0 but count 3 toward
        // achievement 65 without finishing it.
        EventKit.Broadcast<int, int>("Strong_One_Equipment", 3100, 3);
        EventKit.Broadcast<int>("Enchant_One", 10111);
        EventKit.Broadcast("Deft_One");
        Data.AddGold(1500);
        EventKit.Broadcast<double>("Change_Power", 2500.0);
        Assert.Equal(0, Data.tasks[1].count);
        Assert.Equal(1, Data.tasks[2].flag);
        Assert.Equal(3, Data.GetAchievementInfo("65").count);
        foreach (string key in new[] { "64", "69", "74", "9", "49", "50" })
        {
            Assert.Equal(1, Data.GetAchievementInfo(key).flag);
        }
        Assert.Equal(0, Data.GetAchievementInfo("10").flag + Data.GetAchievementInfo("65").flag);
        Assert.Equal(0, Data.GetAchievementInfo("51").flag);
    }
}
