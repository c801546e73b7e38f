/*
 * Runs a Unity UI panel that holds several overlays: a toast, an award popup, a message box, a
 * first-run prompt, a charge screen, a floor-range selector that starts a battle, and a two-tab
 * achievement and task window. It also tracks achievement and task progress. OnAwake wires the
 * buttons and calls Init, which seeds three tasks into GameData and subscribes the game-event
 * handlers. Each handler updates achievement counters through AddAchievementOne, then
 * HandleAchievement sets flag 1 on entries whose thresholds are met, and the task loops advance
 * matching TaskInfo entries and broadcast Success_* events. Flags run from 0 (in progress) to 1
 * (reward ready) to 2 (claimed), and the claim handlers pay out gold, gems or achievement score.
 * OnDestroy unsubscribes every event that OnAwake and InitListener subscribe.
 */
using DG.Tweening;
using torveNia;
using System;
using System.Collections.Generic;
using Sydavo.Game;
using UnityEngine;
using UnityEngine.UI;

public class AuxExPanel : UIBehaviour
{
    /// <summary>
    /// Static handle to the panel, assigned in OnStart rather than OnAwake, so it stays unset until
    /// a panel has started, and any later instance overwrites it.
    /// </summary>
    public static AuxExPanel me;

    private Transform achievAndTask;
    /// <summary>
    /// zuobtn and youbtn are the two tab buttons; zuobg is the achievement page and youbg is the
    /// task page that OnClickTag shows or hides.
    /// </summary>
    private Transform zuobtn;
    private Transform youbtn;
    private Transform zuobg;
    private Transform youbg;

    // 成就界面
    // 滑动区域中的控制
    private ScrCtrl achievementScrCtrl;

    /// <summary>
    /// Holds the name of the active tab button ("zuobtn" or "youbtn"), or null while the window is
    /// closed; OnClickTag skips the tab sound while it is null, so the automatic first selection
    /// plays no sound.
    /// </summary>
    private string curSelectedTag = null;

    // 成就
    private GameObject achievementItem;
    /// <summary>
    /// All keys of the Achievement table in parser order; a scroll row's data index indexes this
    /// list, and SetAchievementItem renames the row's child to that index so clicks can map back to
    /// the key.
    /// </summary>
    private List<String> achievementKeys = null;
    /// <summary>
    /// The two background sprites alternate by row parity; of the status sprites,
    /// achievementStatus02 marks flag 1 and achievementStatus01 marks flag 2.
    /// </summary>
    private Sprite achievementBg01;
    private Sprite achievementBg02;
    private Sprite achievementStatus01;
    private Sprite achievementStatus02;

    // 选关界面

    // 每一关的根节点
    private Transform scene_content;

    // 提示界面
    private Transform infotipTr;
    private Transform firsttipTr;
    private Transform chargeTr;
    private Transform awardTr;
    /// <summary>
    /// Counts award popups whose 1.5 s hide timer is still pending, so the popup hides only after
    /// the last timer ends.
    /// </summary>
    private int tipAwardNum = 0;

    /// <summary>
    /// Row child last clicked in the achievement list; the claim handler swaps its status icon, and
    /// a null value makes OnClickAchievementItem skip its click sound.
    /// </summary>
    private GameObject selectedAchievementItem = null;
    private Transform msgboxTr;
    /// <summary>
    /// True from the start of a toast until its shrink tween finishes; Toast reads it to decide
    /// whether running tweens must be killed first.
    /// </summary>
    private bool toastFlag;

    /// <summary>
    /// Caches child transforms by fixed paths, wires the button handlers, seeds tasks and
    /// subscribes game events through Init, then subscribes the four panel events. Each path must
    /// exist in the prefab, because the chained Find and GetComponent calls dereference the result
    /// directly.
    /// </summary>
    public override void OnAwake()
    {
        achievAndTask = transform.Find("AchievementAndTask");
        zuobtn = achievAndTask.Find("bg/zuobtn");
        youbtn = achievAndTask.Find("bg/youbtn");
        zuobg = achievAndTask.Find("bg/zuo");
        youbg = achievAndTask.Find("bg/you");

        #region 成就
        achievementScrCtrl = zuobg.Find("Scroller/ScrCtrl").GetComponent<ScrCtrl>();

        achievementItem = Resources.Load<GameObject>("achievementItem");
        achievementKeys = Parser.GetFileAllKeys("Achievement");
        achievementBg01 = Resources.Load<Sprite>("Sprites/底背景_10");
        achievementBg02 = Resources.Load<Sprite>("Sprites/技能_属性_背景_02");
        achievementStatus01 = Resources.Load<Sprite>("Sprites/图标_完成");
        achievementStatus02 = Resources.Load<Sprite>("Sprites/图标_惊叹号");

        #endregion 成就


        #region 选择关卡
        scene_content = transform.Find("sceneselect/bg/sv/Viewport/Content");
        #endregion 选择关卡

        #region infotip
        infotipTr = transform.Find("infotip");
        // The toast stays active but is scaled to zero, so Toast can show and hide it purely by
        // tweening the scale.
        infotipTr.gameObject.SetActive(true);
        infotipTr.localScale = new Vector3(0, 0, 0);
        #endregion

        #region award
        awardTr = transform.Find("awards");
        #endregion

        #region firsttip
        firsttipTr = transform.Find("firsttip");
        AddClick(firsttipTr.Find("dialog/cancel").gameObject, OnClickFirstTipBtn);
        AddClick(firsttipTr.Find("dialog/ok").gameObject, OnClickFirstTipBtn);
        // Hidden until OnStart decides, from GameData's Map, whether to open it.
        firsttipTr.gameObject.SetActive(false);
        #endregion firsttip

        #region 充值

        chargeTr = transform.Find("charge");
        chargeTr.gameObject.SetActive(false);
        Transform ops = chargeTr.Find("bottom/options");
        // A click on the charge root itself closes the screen, while the option buttons below it
        // get their own handler.
        AddClick(chargeTr.gameObject, OnCloseCharge);

        // Each option child must contain a "btn"; OnClickChargeBtn picks the product from the
        // sibling index of that button's parent, so the order of the children sets the products.
        foreach (Transform tr in ops)
        {
            GameObject go = tr.Find("btn").gameObject;
            AddClick(go, OnClickChargeBtn);
        }

        #endregion

        // 每一关的选择
        foreach (Transform child in scene_content)
        {
            // OnSelectedOneScene turns the child's sibling index into a floor range, so the child
            // order decides which floors each entry starts.
            AddClick(child.gameObject, OnSelectedOneScene);
        }

        AddClick(transform.Find("sceneselect").gameObject, OnClickCloseSceneSelect);

        AddClick(zuobg.Find("desbg/btn").gameObject, OnClickAchievementAwardBtn);
        // Wires the three task slots desbg01 to desbg03; OnClickTaskItemBtn parses the slot number
        // back out of these names.
        for (int i = 1; i <= 3; i++)
        {
            Transform tr = youbg.Find("desbg0" + i);
            AddClick(tr.Find("btn").gameObject, OnClickTaskItemBtn);
        }

        AddClick(zuobtn.gameObject, OnClickTag);
        AddClick(youbtn.gameObject, OnClickTag);
        // Clicking the window's root closes it and clears both selection fields, so the next open
        // through OnHandleViewAchievementAndTask starts without click sounds.
        AddClick(achievAndTask.gameObject, (GameObject go) =>
        {
            curSelectedTag = null;
            selectedAchievementItem = null;
            achievAndTask.gameObject.SetActive(false);
        });

        // Init runs before any tab can open, so tasks[0..2] exist by the time OnClickTag and the
        // event handlers index them.
        Init();

        EventKit.Subscribe("Selecte_One_Battle_Scene", OnHandleSelectBattleScene);
        EventKit.Subscribe("View_Task_Achievement", OnHandleViewAchievementAndTask);
        EventKit.Subscribe("Open_Charge", OnHandleOpenCharge);
        EventKit.Subscribe<bool>("Loading", OnToggleWait);

        // 支持多语言
        for (int i = 1; i <= 3; i++)
        {
            Transform title = youbg.Find("title0" + i);
            Text text = title.GetComponent<Text>();
            // The loop variable is copied so each callback captures its own slot number (1, 2 or
            // 3) and appends it to the text returned for the "任务" key.
            int index = i;
            ExtensionText.SetTextContent(text, "任务", (string s) =>
            {
                s += index;
                return s;
            });
        }

        msgboxTr = transform.Find("msgbox");
    }

    /// <summary>
    /// Undoes all twenty subscriptions: the four from OnAwake and the sixteen from InitListener.
    /// </summary>
    public void OnDestroy()
    {
        base.OnDestroy();
        EventKit.Unsubscribe("Selecte_One_Battle_Scene", OnHandleSelectBattleScene);
        EventKit.Unsubscribe("View_Task_Achievement", OnHandleViewAchievementAndTask);
        EventKit.Unsubscribe("Open_Charge", OnHandleOpenCharge);
        EventKit.Unsubscribe<bool>("Loading", OnToggleWait);
        EventKit.Unsubscribe<int>("Level_Up", OnHandleLevelUp);
        EventKit.Unsubscribe<int>("Gold_Add", OnHandleGoldUp);
        EventKit.Unsubscribe<int>("Open_One_Box", OnHandleOpenOneBox);
        EventKit.Unsubscribe<int>("Kill_One_Monster", OnHandleKillOneMonster);
        EventKit.Unsubscribe("Open_One_Jar", OnHandleOpenOneJar);
        EventKit.Unsubscribe("Open_One_Statue", OnHandleOpenOneStatue);
        EventKit.Unsubscribe("Pick_One_Purse", OnHandlePickOnePurse);
        EventKit.Unsubscribe("Through_One_Scene", OnHandleThroughOneScene);
        EventKit.Unsubscribe<double>("Change_Power", OnHandleChangePower);
        EventKit.Unsubscribe<int>("Get_One_Equipment", OnHandleGetOneEquipment);
        EventKit.Unsubscribe<int, int>("Strong_One_Equipment", OnHandleStrongOneEquipment);
        EventKit.Unsubscribe<int>("Enchant_One", OnHandleEnchantOne);
        EventKit.Unsubscribe("Deft_One", OnHandleDeftOne);
        EventKit.Unsubscribe("Hero_Die", OnHandleHeroDie);
        EventKit.Unsubscribe<int>("Use_One_Props", OnHandleUseOneProps);
        EventKit.Unsubscribe<int>("Kill_One_Boss", OnHandleKillOneBoss);
    }

    public override void OnStart()
    {
        // The first-run prompt opens only when GameData already holds a Map.
        me = this;

        if (GameData.Instance().Map != null)
        {
            OpenFirstTip();
        }
    }

    /// <summary>
    /// Each time the panel becomes enabled, the achievement window and the floor selector start
    /// closed.
    /// </summary>
    void OnEnable()
    {
        achievAndTask.gameObject.SetActive(false);
        CloseSceneDialog();
    }

    /// <summary>
    /// Goes through the Loading event rather than touching this panel, so every subscriber reacts,
    /// including this panel through OnToggleWait.
    /// </summary>
    public static void ToggleWait(bool flag)
    {
        EventKit.Broadcast<bool>("Loading", flag);
    }

    void OnToggleWait(bool flag)
    {
        transform.Find("Loading").gameObject.SetActive(flag);
    }

    /// <summary>
    /// Shows str on the toast: it grows in 0.4 s, holds for 1 s, then shrinks in 0.4 s, 1.8 s in
    /// all, and clears toastFlag at the end.
    /// </summary>
    public void Toast(string str)
    {
        if (toastFlag)
        {
            // Kills the running tweens without completing them, so the old OnComplete that would
            // clear toastFlag never runs, and the new grow tween starts from the current scale.
            infotipTr.DOKill(false);
        }

        Text text = infotipTr.Find("Text").GetComponent<Text>();
        ExtensionText.SetTextContent(text, str, null);
        toastFlag = true;
        infotipTr.DOScale(1, 0.4f).SetEase(Ease.InQuart).OnComplete(() =>
        {
            infotipTr.DOScale(0, 0.4f).SetDelay(1f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                toastFlag = false;
            });
        });
    }

    /// <summary>
    /// Fills the title and both button labels, then shows the box; each button runs its callback if
    /// one was given and then hides the box, and either callback may be null.
    /// </summary>
    public void Msgbox(string title, string ok, string no, Action cb1, Action cb2)
    {
        Text text1 = msgboxTr.Find("dialog/title").GetComponent<Text>();
        ExtensionText.SetTextContent(text1, title, null);
        text1 = msgboxTr.Find("dialog/ok/Text").GetComponent<Text>();
        ExtensionText.SetTextContent(text1, ok, null);
        text1 = msgboxTr.Find("dialog/no/Text").GetComponent<Text>();
        ExtensionText.SetTextContent(text1, no, null);
        AddClick(msgboxTr.Find("dialog/ok").gameObject, (GameObject obj) =>
        {
            if (cb1 != null)
            {
                cb1();
            }

            msgboxTr.gameObject.SetActive(false);
        });

        AddClick(msgboxTr.Find("dialog/no").gameObject, (GameObject obj) =>
        {
            if (cb2 != null)
            {
                cb2();
            }

            msgboxTr.gameObject.SetActive(false);
        });

        msgboxTr.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows one award popup; when no sprite is given, it is loaded by id through
    /// GameUtil.LoadSprite.
    /// </summary>
    public void ShowAward(int id, Sprite s = null, int count = 1)
    {
        if (s == null)
        {
            s = GameUtil.LoadSprite(id);
        }

        awardTr.gameObject.SetActive(true);
        tipAwardNum += 1;
        awardTr.Find("tubg/tu").GetComponent<Image>().sprite = s;
        // Ids above 1000 are read as equipment and framed by quality; all other ids are read from
        // the item table and get the plain item frame.
        if (id > 1000)
        {
            EquipmentStruct equipment = Parser.GetEquipment(id + "");
            awardTr.Find("name").GetComponent<Localization>().SetContent(equipment.name);
            awardTr.Find("tubg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_" + equipment.quality);
        }
        else
        {
            ItemStruct item = Parser.GetItem(id + "");
            awardTr.Find("name").GetComponent<Localization>().SetContent(item.name);
            awardTr.Find("tubg").GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_物品");
        }

        // A count of 1 or less leaves the label empty, so single awards show no number.
        if (count > 1)
        {
            awardTr.Find("tubg/label").GetComponent<Text>().text = count.ToString();
        }
        else
        {
            awardTr.Find("tubg/label").GetComponent<Text>().text = string.Empty;
        }

        // Example: two awards 0.5 s apart raise the counter to 2; the first timer brings it to 1
        // and the popup stays, and the second brings it to 0 and hides it.
        DOVirtual.DelayedCall(1.5f, () =>
        {
            tipAwardNum -= 1;
            if (tipAwardNum <= 0)
            {
                awardTr.gameObject.SetActive(false);
            }
        });
    }

    private void OpenFirstTip()
    {
        firsttipTr.gameObject.SetActive(true);
    }

    private void CloseFirstTip()
    {
        firsttipTr.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both buttons close the prompt. "cancel" calls GameData.Load(1), sets Floor to 1 and calls
    /// Save(0, true); "ok" enters battle on the current data.
    /// </summary>
    void OnClickFirstTipBtn(GameObject go)
    {
        CloseFirstTip();

        if (go.name.Equals("cancel"))
        {
            GameData.Load(1);
            GameData.Instance().Floor = 1;
            GameData.Instance().Save(0, true);
        }
        else if (go.name.Equals("ok"))
        {
            EnterBattle();
        }
    }

    /// <summary>
    /// Opens the charge screen and shows the bottom note if any entry of payItems is 0; for
    /// example, [1, 0, 1] shows it and [1, 1, 1] hides it.
    /// </summary>
    void OnHandleOpenCharge()
    {
        chargeTr.gameObject.SetActive(true);
        Transform ops = chargeTr.Find("bottom/options");

        bool flag = false;
        List<int> li = GameData.Instance().payItems;
        for (int i = 0; i < li.Count; i++)
        {
            bool f = li[i] == 0;
            if (f && !flag)
            {
                flag = true;
            }
        }

        chargeTr.Find("bottom/Text").gameObject.SetActive(flag);
    }

    /// <summary>
    /// Maps the option's sibling index 0 to 5 onto a product id string; any other index leaves the
    /// id empty and only logs an error.
    /// </summary>
    void OnClickChargeBtn(GameObject go)
    {
        SoundManager.PlayCommonUI();

        string id = string.Empty;
        int num = go.transform.parent.GetSiblingIndex();

        switch (num)
        {
            case 0:
                id = "6";
                break;
            case 1:
                id = "30";
                break;
            case 2:
                id = "68";
                break;
            case 3:
                id = "128";
                break;
            case 4:
                id = "328";
                break;
            case 5:
                id = "648";
                break;
        }

        if (string.IsNullOrEmpty(id))
        {
            Debug.LogError("id is empty");
        }
        else
        {
            string orderid = SystemInfo.deviceUniqueIdentifier;
            // The product id string is sent as the id, the name and the price alike, with a count
            // of 1; the role, server and coin fields are fixed strings.
            Dictionary<string, string> parames = new Dictionary<string, string>();
            parames.Add("Product_Id", id);
            parames.Add("Product_Name", id);
            parames.Add("Product_Price", id);
            parames.Add("Product_Count", "1");
            parames.Add("Coin_Name", "Gem");
            parames.Add("Coin_Rate", "10");
            parames.Add("Role_Id", "RoleId");
            parames.Add("Role_Name", "RoleName");
            parames.Add("Role_Grade", "1");
            parames.Add("Role_Balance", "0");
            parames.Add("Vip_Level", "1");
            parames.Add("Party_Name", "PartyName");
            parames.Add("Server_Id", "1");
            parames.Add("Server_Name", "NoServerName");

            StoreSDK.Instance.Pay(parames);
        }
    }

    void OnCloseCharge(GameObject go)
    {
        chargeTr.gameObject.SetActive(false);
    }

    /// <summary>
    /// 打开选择关卡的界面
    /// </summary>
    private void OpenSceneDialog()
    {
        GameObject lobby = transform.Find("sceneselect").gameObject;
        lobby.SetActive(true);

        // Entry i covers floors i*5+1 to i*5+5; with MaxFloor 12, entry 2 (floors 11 to 15) shows
        // "11 - 15" because 11 <= 12, and entry 3 (floor 16 and up) shows "????".
        int maxFloor = GameData.Instance().MaxFloor;
        // 初始化一个关卡范围
        for (int i = 0; i < scene_content.childCount; i++)
        {
            int floor = i * 5 + 1;

            Transform child = scene_content.GetChild(i);

            Text name02 = child.Find("name02").GetComponent<Text>();
            if (floor > maxFloor)
            {
                ExtensionText.SetTextContent(name02, "????", null);
            }
            else
            {
                ExtensionText.SetTextContent(name02, "关卡 []", (string s) =>
                {
                    // The callback fills the "[]" placeholder of the localized text with the floor
                    // range.
                    return s.Replace("[]", string.Format("{0} - {1}", floor, floor + 4));
                });
            }
        }
    }

    /// <summary>
    /// 关闭关卡场景的选择界面
    /// </summary>
    private void CloseSceneDialog()
    {
        GameObject lobby = transform.Find("sceneselect").gameObject;
        lobby.SetActive(false);
    }

    void OnClickCloseSceneSelect(GameObject go)
    {
        CloseSceneDialog();
    }

    /// <summary>
    /// 选择了其中一个关卡场景
    /// </summary>
    void OnSelectedOneScene(GameObject go)
    {
        SoundManager.PlayCommonUI();

        int index = go.transform.GetSiblingIndex();
        // Uses the same mapping as OpenSceneDialog, so a locked entry (start floor above MaxFloor)
        // ignores the click without closing the dialog.
        int floor = index * 5 + 1;

        if (floor > GameData.Instance().MaxFloor)
        {
            return;
        }

        CloseSceneDialog();

        // 先保存上次数据
        GameData.Instance().Save(1, false);

        GameData.Instance().Floor = floor;

        EnterBattle();
    }

    /// <summary>
    /// 进入战场
    /// </summary>
    private void EnterBattle()
    {
        // Shows the loading overlay through the Loading event before the battle panel and map are
        // created.
        ToggleWait(true);

        UIBehaviour panel = Panels.GetPanel("BattlePanel");
        // With no BattlePanel yet, the map loads in the creation callback; when the panel already
        // exists, CreatePanel gets no callback and the map loads right away.
        if (panel == null)
        {
            Panels.CreatePanel("Battle", (GameObject gg) =>
            {
                LoadBattleMap();
            });
        }
        else
        {
            Panels.CreatePanel("Battle", null);
            LoadBattleMap();
        }
    }

    private void LoadBattleMap()
    {
        // Instantiates the "Map" prefab with unit scale at the local origin and starts its
        // LevelGenerator if one is attached; a null prefab does nothing.
        ResManager.LoadPrefab("Map", (GameObject o) =>
        {
            if (o != null)
            {
                GameObject go = Instantiate(o);

                Transform tr = go.transform;
                tr.localScale = Vector3.one;
                tr.localPosition = Vector3.zero;

                LevelGenerator lg = go.GetComponent<LevelGenerator>();
                if (lg != null)
                {
                    lg.StartLevel();
                }
            }
        });
    }

    void OnHandleSelectBattleScene()
    {
        OpenSceneDialog();
    }

    /// <summary>
    /// Switches tabs by the clicked button's name. The active tab gets the transparent sprite and
    /// loses its text outline, and the other tab gets the tab sprite and the outline.
    /// </summary>
    void OnClickTag(GameObject go)
    {
        if (curSelectedTag != null)
        {
            SoundManager.Play("Sfx/UI/标签页按键音");
        }

        curSelectedTag = go.name;

        Sprite transparent = Resources.Load<Sprite>("Sprites/全透明");
        Sprite tag_06 = Resources.Load<Sprite>("Sprites/标签_06");
        switch (go.name)
        {
            case "zuobtn":
                zuobtn.GetComponent<Image>().sprite = transparent;
                youbtn.GetComponent<Image>().sprite = tag_06;
                zuobtn.Find("Text").GetComponent<Outline>().enabled = false;
                youbtn.Find("Text").GetComponent<Outline>().enabled = true;
                zuobg.gameObject.SetActive(true);
                youbg.gameObject.SetActive(false);

                // Refreshes the score, then rebuilds the list with one row per achievement key.
                // selectedAchievementItem is cleared first, so the automatic selection of row 0 is
                // silent.
                zuobg.Find("score/num").GetComponent<Text>().text = GameData.Instance().achievementScore.ToString();

                int length = achievementKeys.Count;

                selectedAchievementItem = null;
                achievementScrCtrl.StartScrollView(achievementItem, length, SetAchievementItem);

                break;
            case "youbtn":
                zuobtn.GetComponent<Image>().sprite = tag_06;
                youbtn.GetComponent<Image>().sprite = transparent;
                zuobtn.Find("Text").GetComponent<Outline>().enabled = true;
                youbtn.Find("Text").GetComponent<Outline>().enabled = false;
                zuobg.gameObject.SetActive(false);
                youbg.gameObject.SetActive(true);

                // 显示任务
                for (int i = 0; i < 3; i++)
                {
                    // Always shows exactly three task slots, read from tasks[0] to tasks[2].
                    TaskInfo info = GameData.Instance().tasks[i];

                    ShowTaskInfo(info, i);
                }

                break;
        }
    }

    /// <summary>
    /// Claims a finished task (flag 1): it pays gold and gems, replaces the slot with a new task
    /// and disables the button; any other flag only logs an error.
    /// </summary>
    void OnClickTaskItemBtn(GameObject go)
    {
        SoundManager.PlayCommonUI();

        // Finds the slot from the parent's name: "desbg02" splits on '0' into "desbg" and "2",
        // giving 2 - 1 = 1.
        int index = int.Parse(go.transform.parent.name.Split('0')[1]) - 1;
        TaskInfo info = GameData.Instance().tasks[index];

        if (info.flag == 1)
        {
            info.flag = 2;

            // 计算获得金币奖励
            Transform tr = go.transform.parent;
            // The reward amounts are read back from the labels that ShowTaskInfo filled, so a
            // claim pays exactly what the slot shows.
            string str = tr.Find("goldbg/Text").GetComponent<Text>().text;
            int temp = int.Parse(str);
            GameData.Instance().AddGold(temp);
            str = tr.Find("gembg/Text").GetComponent<Text>().text;
            temp = int.Parse(str);
            GameData.Instance().AddGem(temp);

            // The new task starts at flag 0, so ShowTaskInfo also leaves the button disabled; the
            // extra interactable = false matches that.
            info = UpdateOneTask(index);
            ShowTaskInfo(info, index);

            go.GetComponent<Button>().interactable = false;
        }
        else
        {
            Debug.LogError("error,info.flag:" + info.flag);
        }
    }

    /// <summary>
    /// Replaces the task in slot index with a fresh one keyed to MaxFloor, with count and flag
    /// reset to 0, and returns the updated entry.
    /// </summary>
    TaskInfo UpdateOneTask(int index)
    {
        int maxFloor = GameData.Instance().MaxFloor;
        TaskStruct ts = Parser.GetTask("" + maxFloor);

        TaskInfo info = GameData.Instance().tasks[index];
        info.key = maxFloor;
        info.count = 0;
        info.flag = 0;

        // 以3为模，更新任务类型
        // 更好的方式：判断list中的内容是否<3，为保持初次和后续迭代，采用相对繁琐的方式
        info.random = 0;
        // The two other slots are excluded so the three types stay distinct. Example: for index 0,
        // slots 1 and 2 holding types 2 and 5 leave candidates {1, 3, 4, 6}; the slot's own old
        // type is allowed again.
        int i1 = (index + 1) % 3;
        int i2 = (index + 2) % 3;
        List<int> types = new List<int>();
        for (int i = 1; i <= 6; i++)
        {
            if (i != GameData.Instance().tasks[i1].task && i != GameData.Instance().tasks[i2].task)
            {
                types.Add(i);
            }
        }

        int index2 = UnityEngine.Random.Range(0, types.Count);
        info.task = types[index2];

        // 计算关卡种类
        switch (info.task)
        {
            case 1:
                // Unity's integer Random.Range excludes its upper bound, so the last km entry,
                // which ShowTaskInfo uses as the required count, is never picked as the target id;
                // with four entries only indices 0 to 2 can be chosen.
                int index3 = UnityEngine.Random.Range(0, ts.km.Count - 1);
                info.random = ts.km[index3];
                break;
            case 5:
                int index5 = UnityEngine.Random.Range(0, ts.enhance.Count - 1);
                info.random = ts.enhance[index5];
                break;
            case 6:
                int index6 = UnityEngine.Random.Range(0, ts.enchant.Count - 1);
                info.random = ts.enchant[index6];
                break;
        }

        return info;
    }

    /// <summary>
    /// Callback that ScrCtrl calls to fill a row for dataIndex: it sets the background by parity,
    /// stores the index in the child's name for click lookup, sets the name text, and shows a
    /// status icon by flag (hidden at 0, achievementStatus02 at 1, achievementStatus01 at 2).
    /// </summary>
    void SetAchievementItem(GameObject go, int dataIndex)
    {
        go.transform.localScale = Vector3.one;

        Transform tr = go.transform.GetChild(0);
        Sprite s = null;
        if (dataIndex % 2 == 0)
        {
            s = achievementBg01;
        }
        else
        {
            s = achievementBg02;
        }

        Transform tempTr = tr;
        int temp = dataIndex;
        tempTr.name = temp.ToString();
        AddClick(tempTr.gameObject, OnClickAchievementItem);
        tempTr.GetComponent<Image>().sprite = s;
        string str = achievementKeys[temp];
        AchievementStruct ts = Parser.GetAchievement(str);
        ExtensionText.SetTextContent(tempTr.Find("text").GetComponent<Text>(), ts.name, null);

        // 修改图标
        Image img = tempTr.Find("tu").GetComponent<Image>();
        AchievementInfo info = GameData.Instance().GetAchievementInfo(str);
        int num = 0;
        // An achievement with no info entry is treated as flag 0, so its icon stays hidden.
        if (info != null)
        {
            num = info.flag;
        }
        switch (num)
        {
            case 0:
                img.gameObject.SetActive(false);
                break;
            case 1:
                img.gameObject.SetActive(true);
                img.sprite = achievementStatus02;
                break;
            case 2:
                img.gameObject.SetActive(true);
                img.sprite = achievementStatus01;
                break;
        }

        // Filling row 0 also selects it, so the detail area is never blank after the list opens.
        if (dataIndex == 0)
        {
            OnClickAchievementItem(tr.gameObject);
        }
    }

    /// <summary>
    /// Shows the details of the clicked achievement: name, description, rewards and progress
    /// against ac.effect, with the claim button enabled only at flag 1.
    /// </summary>
    void OnClickAchievementItem(GameObject go)
    {
        if (selectedAchievementItem != null)
        {
            SoundManager.PlayCommonUI();
        }

        selectedAchievementItem = go;

        int index = int.Parse(go.name);
        string key = achievementKeys[index];
        AchievementStruct ac = Parser.GetAchievement(key);
        if (ac == null)
        {
            Debug.LogError("ac is null,key:" + key);
            return;
        }

        AchievementInfo info = GameData.Instance().GetAchievementInfo(key);

        zuobg.Find("title").GetComponent<Text>().text = ac.name;
        Transform desbg = zuobg.Find("desbg");
        Text text = desbg.Find("text").GetComponent<Text>();
        ExtensionText.SetTextContent(text, ac.des, null);
        desbg.Find("achbg/Text").GetComponent<Text>().text = ac.rewards[1].ToString();
        desbg.Find("gembg/Text").GetComponent<Text>().text = ac.rewards[3].ToString();
        string str = ac.effect.ToString();
        // Large targets are shortened for display, so an effect of 5000 shows as "5K" and one of
        // 3000000 as "3M".
        if (ac.effect >= 1000000)
        {
            str = (ac.effect / 1000000).ToString() + "M";
        }
        else if (ac.effect >= 1000)
        {
            str = (ac.effect / 1000).ToString() + "K";
        }
        // Keys 1 to 5 take their progress directly from the player Level, and keys 44 to 48 from
        // MaxFloor - 1, rather than from a stored counter.
        switch (key)
        {
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
                info.count = GameData.Instance().Level;
                break;
            case "44":
            case "45":
            case "46":
            case "47":
            case "48":
                info.count = GameData.Instance().MaxFloor - 1;
                break;
        }

        // While the achievement is in progress it shows "count/target" with the button disabled;
        // once it is done, a fixed localized label replaces the count.
        if (info.flag == 0)
        {
            desbg.Find("achive/03").GetComponent<Text>().text = string.Format("{0}/{1}", info.count, str);

            Transform btnTr = desbg.Find("btn");
            btnTr.GetComponent<Button>().interactable = false;
        }
        else
        {
            ExtensionText.SetTextContent(desbg.Find("achive/03").GetComponent<Text>(), "完成", null);
            if (info.flag == 1)
            {
                GameObject btn = desbg.Find("btn").gameObject;
                btn.GetComponent<Button>().interactable = true;
                // Writes the key into the button's first child's name, where
                // OnClickAchievementAwardBtn reads it back.
                btn.transform.GetChild(0).name = key;
            }
            else if (info.flag == 2)
            {
                Transform btnTr = desbg.Find("btn");
                btnTr.GetComponent<Button>().interactable = false;
            }
            else
            {
                Debug.LogError("flag:" + info.flag);
            }
        }
    }

    /// <summary>
    /// Pays out the achievement whose key the button carries, only if its flag is 1: it sets flag
    /// 2, marks the selected row as claimed, adds rewards[3] as gems and rewards[1] as achievement
    /// score, and disables the button.
    /// </summary>
    void OnClickAchievementAwardBtn(GameObject go)
    {
        SoundManager.PlayCommonUI();

        string str = go.transform.GetChild(0).name;
        AchievementInfo info = GameData.Instance().GetAchievementInfo(str);
        if (info == null)
        {
            Debug.LogError("info is null,key:" + str);
            return;
        }
        if (info.flag != 1)
        {
            Debug.LogError("info.flag is not 1,key:" + str);
            return;
        }
        AchievementStruct t = Parser.GetAchievement(str);

        // 奖励
        info.flag = 2;
        selectedAchievementItem.transform.Find("tu").GetComponent<Image>().sprite = achievementStatus01;
        GameData.Instance().AddGem(t.rewards[3]);

        GameData.Instance().AddAchievementScore(t.rewards[1]);
        zuobg.Find("score/num").GetComponent<Text>().text = GameData.Instance().achievementScore.ToString();

        go.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Fills one task slot from the TaskStruct of info.key: the description, the goal (the last
    /// entry of the type's list), the gold and gem rewards, and "count/goal" progress.
    /// </summary>
    void ShowTaskInfo(TaskInfo info, int index)
    {
        TaskStruct ts = Parser.GetTask("" + info.key);

        Transform tr = youbg.Find("desbg0" + (index + 1));
        string text = string.Empty;
        int num = 0;
        int gold = 0;
        int diamond = 0;
        switch (info.task)
        {
            case 1:
                text = ts.kmdes;
                // For every type, the last list entry is the goal count; types 2 to 4 also keep
                // their floor range in entries 0 and 1, which the description callback shows as
                // "a~b".
                num = ts.km[ts.km.Count - 1];
                gold = ts.kmrewards[3];
                diamond = ts.kmrewards[1];
                break;
            case 2:
                text = ts.ocdes;
                num = ts.oc[ts.oc.Count - 1];
                gold = ts.ocrewards[3];
                diamond = ts.ocrewards[1];
                break;
            case 3:
                text = ts.ojdes;
                num = ts.oj[ts.oj.Count - 1];
                gold = ts.ojrewards[3];
                diamond = ts.ojrewards[1];
                break;
            case 4:
                text = ts.osdes;
                num = ts.os[ts.os.Count - 1];
                gold = ts.osrewards[3];
                diamond = ts.osrewards[1];
                break;
            case 5:
                text = ts.enhancedes;
                num = ts.enhance[ts.enhance.Count - 1];
                gold = ts.ehrewards[3];
                diamond = ts.ehrewards[1];
                break;
            case 6:
                text = ts.enchantdes;
                num = ts.enchant[ts.enchant.Count - 1];
                gold = ts.ecrewards[3];
                diamond = ts.ecrewards[1];
                break;
        }
        // Replaces "[0]" in the localized description with the localized monster name (type 1),
        // the floor range (types 2 to 4) or the equipment name (types 5 and 6).
        ExtensionText.SetTextContent(tr.Find("text").GetComponent<Text>(), text, (string s) =>
        {
            string str = string.Empty;
            if (info.task == 1)
            {
                string n = Parser.GetMonster(info.random.ToString()).name;
                str = LocalizationManager.Instance.GetText(n);
            }
            else if (info.task == 2)
            {
                str = string.Format("{0}~{1}", ts.oc[0], ts.oc[1]);
            }
            else if (info.task == 3)
            {
                str = string.Format("{0}~{1}", ts.oj[0], ts.oj[1]);
            }
            else if (info.task == 4)
            {
                str = string.Format("{0}~{1}", ts.os[0], ts.os[1]);
            }
            else if (info.task == 5)
            {
                string eN = Parser.GetEquipment(info.random.ToString()).name;
                str = LocalizationManager.Instance.GetText(eN);
            }
            else if (info.task == 6)
            {
                string eN = Parser.GetEquipment(info.random.ToString()).name;
                str = LocalizationManager.Instance.GetText(eN);
            }

            s = s.Replace("[0]", str);
            return s;
        });
        tr.Find("goldbg/Text").GetComponent<Text>().text = gold.ToString();
        tr.Find("gembg/Text").GetComponent<Text>().text = diamond.ToString();
        tr.Find("achive/03").GetComponent<Text>().text = string.Format("{0}/{1}", info.count, num);

        // The claim button is enabled only when the task is finished and not yet claimed (flag 1).
        if (info.flag == 1)
        {
            tr.Find("btn").GetComponent<Button>().interactable = true;
        }
        else
        {
            tr.Find("btn").GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Opens the window and selects the achievement tab; curSelectedTag is null at that point, so
    /// no tab sound plays.
    /// </summary>
    void OnHandleViewAchievementAndTask()
    {
        achievAndTask.gameObject.SetActive(true);
        OnClickTag(zuobtn.gameObject);
    }

    /// <summary>
    /// Seeds the tasks and then subscribes the game-event handlers; OnAwake calls it once.
    /// </summary>
    public void Init()
    {
        InitTask();
        InitListener();
    }

    /// <summary>
    /// Makes sure tasks exists. Only when the list is empty does it build three tasks for the
    /// current Floor with distinct types, and it logs an error if that floor is not 1.
    /// </summary>
    void InitTask()
    {
        if (GameData.Instance().tasks == null)
        {
            GameData.Instance().tasks = new List<TaskInfo>();
        }

        if (GameData.Instance().tasks.Count <= 0)
        {
            TaskStruct ts = Parser.GetTask("" + GameData.Instance().Floor);
            if (GameData.Instance().Floor != 1)
            {
                Debug.LogError("floor is not one");
            }

            // 从6种任务类型中不重复地随机3种
            List<int> types = new List<int>();
            for (int i = 1; i <= 6; i++)
            {
                types.Add(i);
            }

            // Each pick removes its type from the pool, so the three tasks never share a type; the
            // pool shrinks from 6 to 4.
            for (int i = 1; i <= 3; i++)
            {
                TaskInfo info = new TaskInfo();
                info.key = GameData.Instance().Floor;
                int index = UnityEngine.Random.Range(0, types.Count);
                info.task = types[index];
                types.RemoveAt(index);
                info.random = 0;
                info.count = 0;
                info.flag = 0;

                switch (info.task)
                {
                    case 1:
                        int index1 = UnityEngine.Random.Range(0, ts.km.Count - 1);
                        info.random = ts.km[index1];
                        break;
                    case 5:
                        int index5 = UnityEngine.Random.Range(0, ts.enhance.Count - 1);
                        info.random = ts.enhance[index5];
                        break;
                    case 6:
                        int index6 = UnityEngine.Random.Range(0, ts.enchant.Count - 1);
                        info.random = ts.enchant[index6];
                        break;
                }

                GameData.Instance().tasks.Add(info);
            }
        }
    }

    /// <summary>
    /// Subscribes the sixteen game-event handlers that drive achievement and task progress;
    /// OnDestroy unsubscribes the same set.
    /// </summary>
    public void InitListener()
    {
        EventKit.Subscribe<int>("Level_Up", OnHandleLevelUp);
        EventKit.Subscribe<int>("Gold_Add", OnHandleGoldUp);
        EventKit.Subscribe<int>("Open_One_Box", OnHandleOpenOneBox);
        EventKit.Subscribe<int>("Kill_One_Monster", OnHandleKillOneMonster);
        EventKit.Subscribe("Open_One_Jar", OnHandleOpenOneJar);
        EventKit.Subscribe("Open_One_Statue", OnHandleOpenOneStatue);
        EventKit.Subscribe("Pick_One_Purse", OnHandlePickOnePurse);
        EventKit.Subscribe("Through_One_Scene", OnHandleThroughOneScene);
        EventKit.Subscribe<double>("Change_Power", OnHandleChangePower);
        EventKit.Subscribe<int>("Get_One_Equipment", OnHandleGetOneEquipment);
        EventKit.Subscribe<int, int>("Strong_One_Equipment", OnHandleStrongOneEquipment);
        EventKit.Subscribe<int>("Enchant_One", OnHandleEnchantOne);
        EventKit.Subscribe("Deft_One", OnHandleDeftOne);
        EventKit.Subscribe("Hero_Die", OnHandleHeroDie);
        EventKit.Subscribe<int>("Use_One_Props", OnHandleUseOneProps);
        EventKit.Subscribe<int>("Kill_One_Boss", OnHandleKillOneBoss);
    }

    #region 成就系统
    /// <summary>
    /// Keys 1 to 5 compare the player Level directly, so no counter is bumped first.
    /// </summary>
    void OnHandleLevelUp(int add)
    {
        HandleAchievement(1, 5);
    }

    /// <summary>
    /// The counter update runs first so HandleAchievement checks the updated gold value for keys 9
    /// to 13.
    /// </summary>
    void OnHandleGoldUp(int add)
    {
        AddGold();

        HandleAchievement(9, 13);
    }

    /// <summary>
    /// Common chests feed keys 14 to 18 and gold chests keys 19 to 23; any other flag leaves min
    /// and max at 0, and HandleAchievement then returns at once.
    /// </summary>
    void OnHandleOpenOneBox(int _flag)
    {
        AddOpenedBox(_flag);

        int min = 0;
        int max = 0;
        switch (_flag)
        {
            case (int)TBOX.COMMON:
                min = 14;
                max = 18;
                break;
            case (int)TBOX.GOLD:
                min = 19;
                max = 23;
                break;
        }
        HandleAchievement(min, max);

        // 处理任务
        bool sendEvent = false;
        // Advances every unfinished type-2 task by one when the current Floor lies inside [oc[0],
        // oc[1]]; finished tasks (flag not 0) are skipped.
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];
            if (info.task == 2)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                TaskStruct ts = Parser.GetTask("" + info.key);
                int curFloor = GameData.Instance().Floor;
                // Example: with oc = [5, 10, 3], a chest opened on floor 7 counts and one on floor
                // 11 does not; the third counted chest sets flag 1.
                if (curFloor >= ts.oc[0] && curFloor <= ts.oc[1])
                {
                    info.count += 1;
                    if (!sendEvent)
                    {
                        sendEvent = true;
                    }

                    // Counts rise by exactly 1 and stop once flag leaves 0, so this equality test
                    // catches the goal.
                    if (info.count == ts.oc[ts.oc.Count - 1])
                    {
                        info.flag = 1;
                    }
                }
            }
        }

        // Success_Open_One_Box is broadcast at most once per chest, however many tasks advanced.
        if (sendEvent)
        {
            EventKit.Broadcast("Success_Open_One_Box");
        }
    }

    /// <summary>
    /// Bumps keys 24 to 28, then advances unfinished type-1 tasks whose target id equals the killed
    /// monster's id.
    /// </summary>
    void OnHandleKillOneMonster(int id)
    {
        AddKilledMonster();

        HandleAchievement(24, 28);

        // 处理任务
        bool sendEvent = false;
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];

            if (info.task == 1 && info.random == id)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                info.count += 1;
                if (!sendEvent)
                {
                    sendEvent = true;
                }
                TaskStruct ts = Parser.GetTask("" + info.key);
                int max = ts.km[ts.km.Count - 1];
                if (info.count == max)
                {
                    info.flag = 1;
                }
            }
        }

        if (sendEvent)
        {
            EventKit.Broadcast("Success_Kill_One_Monster", id);
        }
    }

    /// <summary>
    /// Same pattern as chests, with keys 29 to 33 and task type 3 over the floor range in oj.
    /// </summary>
    void OnHandleOpenOneJar()
    {
        AddOpenedJar();

        HandleAchievement(29, 33);

        // 处理任务
        bool sendEvent = false;
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];

            if (info.task == 3)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                TaskStruct ts = Parser.GetTask("" + info.key);
                int curFloor = GameData.Instance().Floor;

                if (curFloor >= ts.oj[0] && curFloor <= ts.oj[1])
                {
                    info.count += 1;
                    if (!sendEvent)
                    {
                        sendEvent = true;
                    }

                    if (info.count == ts.oj[ts.oj.Count - 1])
                    {
                        info.flag = 1;
                    }
                }
            }
        }

        if (sendEvent)
        {
            EventKit.Broadcast("Success_Open_One_Jar");
        }
    }

    /// <summary>
    /// Same pattern, with keys 34 to 38 and task type 4 over the floor range in os.
    /// </summary>
    void OnHandleOpenOneStatue()
    {
        AddOpenedStatue();

        HandleAchievement(34, 38);

        // 处理任务
        bool sendEvent = false;
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];

            if (info.task == 4)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                TaskStruct ts = Parser.GetTask("" + info.key);
                int curFloor = GameData.Instance().Floor;

                if (curFloor >= ts.os[0] && curFloor <= ts.os[1])
                {
                    info.count += 1;
                    if (!sendEvent)
                    {
                        sendEvent = true;
                    }

                    if (info.count == ts.os[ts.os.Count - 1])
                    {
                        info.flag = 1;
                    }
                }
            }
        }

        if (sendEvent)
        {
            EventKit.Broadcast("Success_Open_One_Statue");
        }
    }

    void OnHandlePickOnePurse()
    {
        AddPickPurse();

        HandleAchievement(39, 43);
    }

    /// <summary>
    /// Keys 44 to 48 have no counter here; HandleAchievement compares MaxFloor with each target.
    /// </summary>
    void OnHandleThroughOneScene()
    {
        HandleAchievement(44, 48);
    }

    /// <summary>
    /// Power arrives as a double and is cast to int, dropping the fraction, before it reaches the
    /// running-maximum counter for keys 49 to 53.
    /// </summary>
    void OnHandleChangePower(double m)
    {
        AddPower((int)m);

        HandleAchievement(49, 53, (int)m);
    }

    /// <summary>
    /// Quality 3 updates keys 54 to 58 and quality 4 keys 59 to 63, using the number of owned items
    /// of that quality; other qualities leave min at 0, so only the suit check runs.
    /// </summary>
    void OnHandleGetOneEquipment(int key)
    {
        EquipmentStruct equip = Parser.GetEquipment(key.ToString());

        int min = 0;
        int max = 0;
        int num = 0;
        if (equip.quality == 3)
        {
            num = GameData.Instance().GetEquipNumByQuality(3);
            AddGoldEquipment(num);

            min = 54;
            max = 58;
        }
        else if (equip.quality == 4)
        {
            num = GameData.Instance().GetEquipNumByQuality(4);
            AddDarkGoldEquipment(num);

            min = 59;
            max = 63;
        }
        HandleAchievement(min, max, num);

        // 检查该item是否属于某套装，如果有则需要处理
        min = 79;
        max = 83;
        HandleAchievement(min, max);
    }

    /// <summary>
    /// num is the enhancement level: keys 64 to 68 keep its maximum, and unfinished type-5 tasks
    /// advance when their target id equals id.
    /// </summary>
    void OnHandleStrongOneEquipment(int id, int num)
    {
        AddStrongEquipment(num);

        HandleAchievement(64, 68, num);

        // 任务
        bool sendFlag = false;
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];
            if (info.task == 5)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                TaskStruct ts = Parser.GetTask("" + info.key);
                if (info.random == id)
                {
                    info.count += 1;
                    if (!sendFlag)
                    {
                        sendFlag = true;
                    }

                    if (info.count == ts.enhance[ts.enhance.Count - 1])
                    {
                        info.flag = 1;
                    }
                }
            }
        }

        if (sendFlag)
        {
            EventKit.Broadcast("Success_Strong_One_Equipment", id, num);
        }
    }

    /// <summary>
    /// Bumps keys 69 to 73, then advances unfinished type-6 tasks whose target id equals the
    /// enchanted id.
    /// </summary>
    void OnHandleEnchantOne(int id)
    {
        AddEnchant();

        HandleAchievement(69, 73);

        bool sendFlag = false;
        for (int i = 0; i < 3; i++)
        {
            TaskInfo info = GameData.Instance().tasks[i];
            if (info.task == 6)
            {
                if (info.flag != 0)
                {
                    continue;
                }

                TaskStruct ts = Parser.GetTask("" + info.key);
                if (info.random == id)
                {
                    info.count += 1;
                    if (!sendFlag)
                    {
                        sendFlag = true;
                    }

                    if (info.count == ts.enchant[ts.enchant.Count - 1])
                    {
                        info.flag = 1;
                    }
                }
            }
        }

        if (sendFlag)
        {
            EventKit.Broadcast("Success_Enchant_One", id);
        }
    }

    void OnHandleDeftOne()
    {
        AddDeft();

        HandleAchievement(74, 78);
    }

    void OnHandleHeroDie()
    {
        AddHeroDie();

        HandleAchievement(84, 88);
    }

    /// <summary>
    /// Prop key 51 feeds achievements 94 to 98 and key 52 feeds 89 to 93; other props change
    /// nothing.
    /// </summary>
    void OnHandleUseOneProps(int key)
    {
        if (key == 51)
        {
            AddCertainTransfer();

            HandleAchievement(94, 98);
        }
        else if (key == 52)
        {
            AddRandomTransfer();

            HandleAchievement(89, 93);
        }
    }

    /// <summary>
    /// The boss key goes as m to the boss branch of HandleAchievement, which maps it to a single
    /// achievement.
    /// </summary>
    void OnHandleKillOneBoss(int key)
    {
        HandleAchievement(99, 103, key);
    }

    /// <summary>
    /// Uses the same chest-to-range mapping as OnHandleOpenOneBox.
    /// </summary>
    void AddOpenedBox(int flag)
    {
        int min = 0;
        int max = 0;
        switch (flag)
        {
            case (int)TBOX.COMMON:
                min = 14;
                max = 18;
                break;
            case (int)TBOX.GOLD:
                min = 19;
                max = 23;
                break;
        }
        AddAchievementOne(min, max);
    }

    void AddKilledMonster()
    {
        AddAchievementOne(24, 28);
    }

    void AddOpenedJar()
    {
        AddAchievementOne(29, 33);
    }

    void AddOpenedStatue()
    {
        AddAchievementOne(34, 38);
    }

    void AddPickPurse()
    {
        AddAchievementOne(39, 43);
    }

    void AddEnchant()
    {
        AddAchievementOne(69, 73);
    }

    void AddDeft()
    {
        AddAchievementOne(74, 78);
    }

    void AddHeroDie()
    {
        AddAchievementOne(84, 88);
    }

    void AddRandomTransfer()
    {
        AddAchievementOne(89, 93);
    }

    void AddCertainTransfer()
    {
        AddAchievementOne(94, 98);
    }

    void AddStrongEquipment(int num)
    {
        AddAchievementOne(64, 68, num);
    }

    void AddGoldEquipment(int num)
    {
        AddAchievementOne(54, 58, num);
    }

    void AddDarkGoldEquipment(int num)
    {
        AddAchievementOne(59, 63, num);
    }

    void AddGold()
    {
        AddAchievementOne(9, 13);
    }

    void AddPower(int num)
    {
        AddAchievementOne(49, 53, num);
    }

    /// <summary>
    /// Marks the achievement as ready to claim and sets its count to the target, so the progress
    /// shows as full.
    /// </summary>
    void OnHandleFinishOneAchievement(string key)
    {
        AchievementInfo info = GameData.Instance().GetAchievementInfo(key);
        AchievementStruct temp = Parser.GetAchievement(key);

        info.flag = 1;
        info.count = temp.effect;
    }

    int GetAchievementStatus(string key)
    {
        AchievementInfo info = GameData.Instance().GetAchievementInfo(key);
        return info.flag;
    }

    /// <summary>
    /// Checks the achievements with keys min to max and calls OnHandleFinishOneAchievement on each
    /// one still at flag 0 whose condition holds. m is read only by the boss branch (99 to 103);
    /// the other callers' m is ignored.
    /// </summary>
    void HandleAchievement(int min, int max, int m = 0)
    {
        if (min == 0 || max == 0)
        {
            return;
        }

        if (min == 1 && max == 5)
        {
            // Level branch: a key completes once Level >= effect, so one level-up can complete
            // several keys at once.
            for (int i = min; i <= max; i++)
            {
                string k = i.ToString();
                int flag = GetAchievementStatus(k);
                if (flag != 0)
                {
                    continue;
                }

                AchievementStruct a = Parser.GetAchievement(k);
                if (GameData.Instance().Level >= a.effect)
                {
                    OnHandleFinishOneAchievement(k);
                }
            }
        }
        else if (min == 44 && max == 48)
        {
            // Floor branch: this test needs equality, so a key with effect 10 completes only when
            // MaxFloor is exactly 10 at the time of the event.
            for (int i = min; i <= max; i++)
            {
                string k = i.ToString();
                int flag = GetAchievementStatus(k);
                if (flag != 0)
                {
                    continue;
                }

                AchievementStruct a = Parser.GetAchievement(k);
                if (GameData.Instance().MaxFloor == a.effect)
                {
                    OnHandleFinishOneAchievement(k);
                }
            }
        }
        else if (min == 79 && max == 83)
        {
            for (int i = min; i <= max; i++)
            {
                string k = i.ToString();
                int flag = GetAchievementStatus(k);
                if (flag != 0)
                {
                    continue;
                }

                // Suit branch: key i reads suit i - 78 (79 gives "1", 83 gives "5") and completes
                // when every item in the suit's condition exists.
                string topKey = string.Empty;
                switch (i)
                {
                    case 79:
                        topKey = "1";
                        break;
                    case 80:
                        topKey = "2";
                        break;
                    case 81:
                        topKey = "3";
                        break;
                    case 82:
                        topKey = "4";
                        break;
                    case 83:
                        topKey = "5";
                        break;
                }
                SuitsStruct suite = Parser.GetSuit(topKey);

                bool flag2 = true;
                foreach (int key in suite.condition)
                {
                    if (!GameData.Instance().IsItemExist(key))
                    {
                        flag2 = false;
                        break;
                    }
                }

                if (flag2)
                {
                    OnHandleFinishOneAchievement(k);
                }
            }
        }
        else if (min == 99 && max == 103)
        {
            // Boss branch: each BossType value maps to one key from 99 to 103; an unknown value
            // logs an error and changes nothing.
            int num = 0;
            switch (m)
            {
                case (int)BossType.巨蟹领主:
                    num = 99;
                    break;
                case (int)BossType.自然女神:
                    num = 100;
                    break;
                case (int)BossType.娜迦女士:
                    num = 101;
                    break;
                case (int)BossType.千面人偶:
                    num = 102;
                    break;
                case (int)BossType.混沌邪神:
                    num = 103;
                    break;
            }

            if (num == 0)
            {
                Debug.LogError("boss成就错误,m:" + m);
                return;
            }

            string str = num.ToString();
            int flag = GetAchievementStatus(str);
            if (flag == 0)
            {
                OnHandleFinishOneAchievement(str);
            }
        }
        else
        {
            // Counter branch: each key in the range has its own threshold in effect, so one
            // counter can complete lower keys before higher ones.
            for (int i = min; i <= max; i++)
            {
                string k = i.ToString();
                int flag = GetAchievementStatus(k);
                if (flag != 0)
                {
                    continue;
                }

                AchievementStruct a = Parser.GetAchievement(k);
                AchievementInfo info = GameData.Instance().GetAchievementInfo(k);
                if (info == null)
                {
                    Debug.LogError("info is null,key:" + k);
                }
                if (info != null && info.count >= a.effect)
                {
                    OnHandleFinishOneAchievement(k);
                }
            }
        }
    }

    /// <summary>
    /// Updates the stored count of every key from min to max, whatever its flag, using one of three
    /// rules chosen by the range.
    /// </summary>
    void AddAchievementOne(int min, int max, int num = 0)
    {
        for (int i = min; i <= max; i++)
        {
            string k = i.ToString();
            AchievementInfo info = GameData.Instance().GetAchievementInfo(k);
            // Running maximum: power and equipment ranges keep the largest num seen; with counts
            // at 800, num 1200 raises all five to 1200 and a later 900 leaves them at 1200.
            if ((min == 64 && max == 68)
                || (min == 54 && max == 58)
                || (min == 59 && max == 63)
                || (min == 49 && max == 53))
            {
                info.count = (info.count < num ? num : info.count);
            }
            else if (min == 9 && max == 13)
            {
                // Gold range: the count becomes GameData's current Gold whenever that is higher,
                // so it tracks the peak balance.
                info.count = (GameData.Instance().Gold > info.count ? GameData.Instance().Gold : info.count);
            }
            else
            {
                // Every other range counts occurrences, one per call.
                info.count += 1;
            }
        }
    }
    #endregion
}
