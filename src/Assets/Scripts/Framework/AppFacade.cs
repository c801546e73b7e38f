using System.Collections.Generic;
using UnityEngine;
using torveNia;

public class AppFacade : MonoBehaviour
{
    public static AppFacade me;

    readonly Dictionary<string, Component> managers = new Dictionary<string, Component>();

    private int OnlineRTime;

    void Awake()
    {
        me = this;
        managers.Add("SoundManager", gameObject.AddComponent<SoundManager>());
    }

    void Start()
    {
        Parser.Init();
        GameData.Load();
        EventKit.Subscribe("Start_Play_Game", OnStartPlayGame);
        Panels.CreatePanel("Logon");
    }

    //在线时长 商店免费刷新用
    void Update()
    {
        int t = (int)Time.realtimeSinceStartup - OnlineRTime;
        if (t > 0)
        {
            OnlineRTime += t;
            GameData.Instance().OnlineTime += t;
        }
    }

    //退出时存档 在地牢中则连地图一起保存,下次启动可返回
    void OnApplicationQuit()
    {
        GameData.Instance().Save(0, true);
    }

    void OnDestroy()
    {
        EventKit.Unsubscribe("Start_Play_Game", OnStartPlayGame);
    }

    public T GetManager<T>(string name) where T : Component
    {
        Component manager;
        managers.TryGetValue(name, out manager);
        return manager as T;
    }

    void OnStartPlayGame()
    {
        Panels.CreatePanel("Main");
        Panels.CreatePanel("AuxEx", null, ViewType.ViewPop);
    }
}
