using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the player does, on a save folder of its own, and plays it with pointer events.</summary>
public class Play : IDisposable
{
    public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Play()
    {
        Directory.CreateDirectory(SaveDir);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveDir);
        Engine.Reset();
        EventKit.Clear();
        Sydavo.Game.LevelGenerator.inBattle = false;   // a new process starts out of any dungeon
        Program.Start();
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
        Pointer.Up(go, Vector2.zero, At(to));
        Frames(1 / 30f);
    }

    public void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 1 / 30f)
        {
            Engine.RunFrame(1 / 30f);
        }
    }

    /// <summary>Logon, then the main screen.</summary>
    public void Logon()
    {
        Click("UI/Canvas/LogonPanel/UI/button");
        Frames(0.1f);
    }
}
