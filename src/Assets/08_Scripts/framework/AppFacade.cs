// The start: creates the managers, loads the tables and the save, opens the logon panel, then the main screen.
using UnityEngine;
using torveNia;

public class AppFacade : MonoBehaviour
{
    void Awake()
    {
        gameObject.AddComponent<SoundManager>();
    }

    void Start()
    {
        Parser.Init();
        GameData.Load();
        EventKit.Subscribe("Start_Play_Game", OnStartPlayGame);
        Panels.CreatePanel("Logon");
    }

    /// <summary>The game is saved when it quits (inside a dungeon with its map: the next start offers to go back).</summary>
    void OnApplicationQuit()
    {
        GameData.Instance().Save(0, true);
    }

    void OnDestroy()
    {
        EventKit.Unsubscribe("Start_Play_Game", OnStartPlayGame);
    }

    void OnStartPlayGame()
    {
        Panels.CreatePanel("Main");
        Panels.CreatePanel("AuxEx", null, ViewType.ViewPop);
    }
}
