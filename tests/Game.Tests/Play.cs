using System;
using System.IO;
using Karcero.Engine;
using Karcero.Engine.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the player does, on a save folder of its own, and plays it with pointer events.</summary>
public class Play : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so each Play, and so each test, writes
    /// its saves to a folder no other test shares.
    /// </summary>
    public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Play()
    {
        Directory.CreateDirectory(SaveDir);
        // This has to be set before Program.Start, so that the game's saves land in SaveDir and
        // not in a shared folder.
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveDir);
        Engine.Reset();
        // Listeners registered by an earlier start are cleared here, so that one broadcast is
        // handled once.
        EventKit.Clear();
        Sydavo.Game.LevelGenerator.inBattle = false;   // a new process starts out of any dungeon
        Program.Start();
        // Frames(0.1f) runs about three frames of 1/30 s; the exact count depends on how the float
        // sum rounds.
        Frames(0.1f);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(SaveDir, true);
    }

    public static GameObject At(string path)
    {
        GameObject go = GameObject.FindPath(path);
        Assert.True(go != null, "no object at " + path);
        return go;
    }

    public static string TextAt(string path)
    {
        return At(path).GetComponent<Text>().text;
    }

    public void Click(string path)
    {
        GameObject go = At(path);
        // The order is down, then up with no drop target, then click, the same as a tap.
        Pointer.Down(go, Vector2.zero);
        Pointer.Up(go, Vector2.zero, null);
        Pointer.Click(go, Vector2.zero);
        Frames(1 / 30f);
    }

    public void Drag(string from, string to)
    {
        GameObject go = At(from);
        Pointer.Down(go, Vector2.zero);
        Pointer.Move(go, Vector2.zero);
        // The object under the pointer on release is the drop target; At asserts that it exists.
        Pointer.Up(go, Vector2.zero, At(to));
        Frames(1 / 30f);
    }

    public void Frames(float seconds)
    {
        // A frame runs while t is below seconds, so Frames(1 / 30f) runs exactly one frame and
        // Frames(0) runs none.
        for (float t = 0; t < seconds; t += 1 / 30f)
        {
            Engine.RunFrame(1 / 30f);
        }
    }

    /// <summary>Quits the game, which saves, and starts it again as the player does.</summary>
    public void Restart()
    {
        // Quit comes before Reset, so the save is written while the game still runs.
        Engine.Quit();
        Engine.Reset();
        EventKit.Clear();
        Program.Start();
    }

    /// <summary>Logon, then the main screen.</summary>
    public void Logon()
    {
        Click("UI/Canvas/LogonPanel/UI/button");
        Frames(0.1f);
    }

    /// <summary>A map drawn row by row: ' ' void, '.' room, U start, D gate, T buff, O obstacle, I chest, M monster.</summary>
    public static Map<Cell> Picture(params string[] rows)
    {
        // Seed 1 keeps generation repeatable. The width comes from the first row, so every row
        // must be at least that long, and rows must not be empty.
        Map<Cell> map = new DungeonGenerator<Cell>().GenerateA().WithSeed(1).DungeonOfSize(rows[0].Length, rows.Length).Now();
        foreach (Cell cell in map.GetAllCells())
        {
            // The position in the string gives the terrain: ' ' is 0, '.' is 1, 'U' is 2. Any
            // other character gives -1.
            cell.Terrain = (TerrainType)" .UDTOIM".IndexOf(rows[cell.Row][cell.Column]);
            if (cell.Terrain == TerrainType.UpStairway)
            {
                // Row and column are packed as row * 10000 + column, so row 3, column 7 gives
                // 30007. With several U cells, the last one wins.
                GameData.Instance().LastPos = cell.Row * 10000 + cell.Column;
            }
        }
        return map;
    }

    /// <summary>Logs on, takes the items, opens the scene list from the main screen and picks group 1 (on the given map, if any).</summary>
    public void Enter(Map<Cell> map = null, params int[] items)
    {
        Logon();
        GameData.Instance().Map = map;
        foreach (int id in items)
        {
            GameData.Instance().AddToBag(id);
        }
        Click("UI/Canvas/MainPanel/bg/fuben");
        Click("UI/Canvas/AuxExPanel/sceneselect/bg/sv/Viewport/Content/1");
        Frames(1f);
        GameData.Instance().mapBuffer = null; // a preset map went into the entry save's buffer; from town there is none
    }
}
