/*
 * Drives the in-battle HUD: it mirrors hero life, mana, experience, gold, gems, floor and task
 * progress from GameData, runs the direction pad, the consumable bar, the skill buttons and the
 * enemy panels, and rolls and awards loot when a fight is won. OnAwake caches child transforms and
 * wires click and pointer handlers once; OnEnable refreshes every display and subscribes to the
 * EventKit events, and OnDisable unsubscribes the same set and resets drag, task and bar state.
 * Nearly all updates arrive as EventKit broadcasts, and the panel in turn broadcasts movement,
 * skill, item-use, minimap and navigation events. Floating numbers and tips are spawned from
 * ObjectPool, animated with DOTween or DropTween and returned to the pool when the animation ends.
 * StoreItemTypes ties each filled consumable slot to an item id and is shared by the rebuild, drag
 * and swap code.
 */
using DG.Tweening;
using torveNia;
using System.Collections;
using System.Collections.Generic;
using Sydavo.Game;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// The panel's fields are filled in OnAwake by path lookups under this transform, so renaming or
/// moving a child in the prefab breaks the matching Find call with a null reference when the panel
/// wakes.
/// </summary>
public class BattlePanel : UIBehaviour
{
    Image expProgress;
    Text expLevel;
    Text expNum;
    Text goldNum;
    Image lifeProgress;
    Text lifeNum;
    Text gemNum;
    Transform adsTr;
    Image magicProgress;
    Text magicNum;
    Text sceneNum;
    Transform task_02;
    /// <summary>
    /// Decides which way the next task-button click goes: true expands the task list, false
    /// collapses it. OnToggleTaskBtn flips it after each click and OnDisable forces it to false.
    /// </summary>
    bool taskStatus = true;

    Transform enemyInfo;

    Transform escape;
    Transform props_bottom;
    Transform lifeNumTr;

    Camera guiCamera;
    Camera battleCamera;

    /// <summary>
    /// 0 hides and 1 shows the minimap background; OnViewMap flips it with (flag + 1) % 2 and
    /// broadcasts the new value.
    /// </summary>
    int minmapFlag;
    Transform nextleveltipTr;
    Transform herodieTr;
    Transform bagfull;
    Transform goldexpTr;
    Transform minmapbgTr;
    Transform transfereffectTr;
    int tipNum;

    Sprite gold_sprite;
    Sprite exp_sprite;
    /// <summary>
    /// True while transfer markers from OnHandleFixedTransfer are on screen; it blocks a second
    /// marker set and tells the direction pad and exit handlers that markers need clearing.
    /// </summary>
    bool is_transfer = false;

    public override void OnAwake()
    {
        // Each lookup below expects its child path under this transform; if a path does not exist,
        // Find returns null and the following GetComponent or AddClick throws.
        expProgress = transform.Find("expbg/tiao").GetComponent<Image>();
        expLevel = transform.Find("expbg/explevel").GetComponent<Text>();
        expNum = transform.Find("expbg/expnum").GetComponent<Text>();
        goldNum = transform.Find("goldbg/goldnum").GetComponent<Text>();
        lifeProgress = transform.Find("lifebg/tiao").GetComponent<Image>();
        lifeNum = transform.Find("lifebg/lifenum").GetComponent<Text>();
        Transform gembg = transform.Find("gembg");
        gemNum = gembg.Find("num").GetComponent<Text>();
        AddClick(gembg.gameObject, OnAddGemBtn);
        adsTr = transform.Find("adsbtn");
        AddClick(adsTr.gameObject, OnPlayAds);
        magicProgress = transform.Find("magicbg/tiao").GetComponent<Image>();
        magicNum = transform.Find("magicbg/magicnum").GetComponent<Text>();
        enemyInfo = transform.Find("enemyinfo");
        escape = transform.Find("enemybg/escape");
        props_bottom = transform.Find("allprops/bottom_props");
        lifeNumTr = transform.Find("lifenum");
        goldexpTr = transform.Find("goldexp");
        minmapbgTr = transform.Find("minmapbg");

        sceneNum = transform.Find("task_01/bg/Text").GetComponent<Text>();
        task_02 = transform.Find("task_02");

        // The UI camera is found by tag and reused by GetTouchDirection, the drag code and
        // GetGUIPositonByBattlePosition to convert between screen and UI world space.
        guiCamera = GameObject.FindGameObjectWithTag("GuiCamera").GetComponent<Camera>();

        nextleveltipTr = transform.Find("nextleveltip");
        herodieTr = transform.Find("herodie");
        bagfull = transform.Find("bagfull");

        transfereffectTr = transform.Find("transfer_effects");

        gold_sprite = Resources.Load<Sprite>("Sprites/图标_金币");
        exp_sprite = Resources.Load<Sprite>("Sprites/图标_经验01");

        AddClick(nextleveltipTr.Find("dialog/exit").gameObject, OnNextLevelBtn);
        AddClick(nextleveltipTr.Find("dialog/next").gameObject, OnNextLevelBtn);

        dirBtnRect = (transform.Find("dirbtn/rect") as RectTransform);
        AddPointerDown(dirBtnRect.gameObject, OnHandleDirBtnDown);
        AddPointerMove(dirBtnRect.gameObject, OnHandleDirBtnMove);
        AddPointerUp(dirBtnRect.gameObject, OnHandleDirBtnUp);
        Transform tr = transform.Find("minmap");
        AddClick(tr.gameObject, OnViewMap);
        AddClick(enemyInfo.gameObject, OnCloseMonsterInfo);
        AddClick(props_bottom.parent.gameObject, OnCloseProps);
        // Every consumable slot's image gets the same click handler; OnClickBottomProps tells
        // slots apart by the slot object's name, which FlushProps sets to the item id.
        Transform grid_props_bottom = props_bottom.Find("props/content");
        foreach (Transform com_prop in grid_props_bottom)
        {
            Transform tu = com_prop.Find("tu");
            AddClick(tu.gameObject, OnClickBottomProps);
        }
        Transform head = props_bottom.Find("headbg");
        // The character panel opens from the head icon only while the enemy group is inactive, so
        // it cannot be opened during a fight.
        AddClick(head.gameObject, (go) =>
            {
                Transform enemybg = transform.Find("enemybg");
                if (enemybg.gameObject.activeSelf)
                {
                    return;
                }
                Panels.CreatePanel("Character");
            });

        Transform grid_skills = escape.Find("skills");

        // All skill slots share OnReleaseSkill; the slot's name, set to the skill key by
        // SetBattleSkill, identifies which skill was pressed.
        foreach (Transform com_skill in grid_skills)
        {
            Transform btn = com_skill.Find("skill");
            AddClick(btn.gameObject, OnReleaseSkill);
        }

        Transform btn_task = transform.Find("task_01/btn");
        AddClick(btn_task.gameObject, OnToggleTaskBtn);

        AddClick(bagfull.Find("dialog/cancel").gameObject, OnBagFullBtnClick);
        AddClick(bagfull.Find("dialog/ok").gameObject, OnBagFullBtnClick);
        AddClick(herodieTr.Find("dialog/revive").gameObject, OnHeroDieBtnClick);
        AddClick(herodieTr.Find("dialog/exit").gameObject, OnHeroDieBtnClick);

        AddClick(minmapbgTr.gameObject, OnViewMap);
        // If the stored life is zero or below when the panel wakes, the hero starts at full life.
        if(GameData.Instance().Data.CurLife <= 0)
        {
            GameData.Instance().Data.CurLife = GameData.Instance().Data.Life;
        }
    }

    /// <summary>
    /// Displays are refreshed before subscribing, so values that changed while the panel was
    /// disabled show up at once. The subscriptions here must match the Unsubscribe calls in
    /// OnDisable one for one, or handlers would stay attached to a disabled panel or be registered
    /// twice.
    /// </summary>
    void OnEnable()
    {
        FlushExpShow();
        FlushGoldShow();
        FlushLifeShow();
        FlushGemShow();
        FlushManaShow();
        FlushLevelShow();
        FlushSceneShow();
        SetMinMapBgShow();
        // On the first enable the ad button setup waits for OnStart, which runs InitAdsShow and
        // then clears isFirst; every later enable does it here.
        if (!isFirst)
        {
            InitAdsShow();
        }
        InitTaskDisplay();
        DisplayBagFull(false);
        DisplayHeroDieDialog(false);
        // An empty key with false only hides the enemy group; the key is parsed only when the flag
        // is true.
        DisplaySkillsAndEnemyInfo(string.Empty, false);
        OnCloseMonsterInfo();
        InitProps();
        DisplayNextLevelTip(false);
        EventKit.Subscribe<double>("Hero_Mana_Change", OnHandleManaChange);
        EventKit.Subscribe<double>("Hero_Life_Change", OnHandleLifeChange);
        EventKit.Subscribe<int, double>("Drop_Item_Pick", OnHandlePickUpDropItem);
        EventKit.Subscribe<int>("Gold_Add", OnHandleGoldChange);
        EventKit.Subscribe<int>("Gem_Add", OnHandleGemChange);
        EventKit.Subscribe<int>("Level_Up", OnHandleLevelUp);
        EventKit.Subscribe("Exp_Change", OnHandleExpChange);
        EventKit.Subscribe("Ads_Time_Finished", SetAdsTip);
        EventKit.Subscribe<double>("Ads_Time_Show", SetAdsTime);
        EventKit.Subscribe<int>("OnAdsComplete", OnAdsComplete);
        EventKit.Subscribe("Hero_Escape", OnHandleEscape);
        EventKit.Subscribe<string>("View_Monster_Info", OnViewMonsterInfo);
        EventKit.Subscribe<Sydavo.Role.RoleController>("Begin_Fighting", OnStartBattle);
        EventKit.Subscribe<string, double>("Monster_Hited", OnMonsterHited);
        EventKit.Subscribe<int, double>("Boss_Life_Change", OnHandleBossLifeChange);
        EventKit.Subscribe<Sydavo.Role.RoleBattle, int, int>("Battle_End", OnBattleEnd);
        EventKit.Subscribe<Sydavo.Role.HitInfo>("Hurt_Life_Num", DisplayHurtLifeNum);
        EventKit.Subscribe("ui next level", OnHandleNextLevelTip);
        EventKit.Subscribe<Vector3, int>("Open_Box_Equip", OnHandleOpenBox);
        EventKit.Subscribe<Vector3, int>("Open_Jar", OnHandleOpenJar);
        EventKit.Subscribe<Vector3, int>("Open_Statue", OnHandleOpenStatue);
        EventKit.Subscribe<bool>("Show_BagFull_Dialog", DisplayBagFull);
        EventKit.Subscribe<int>("Success_Kill_One_Monster", OnHandleKillOneMonster);
        EventKit.Subscribe("Success_Open_One_Box", OnHandleOpenOneBox);
        EventKit.Subscribe("Success_Open_One_Jar", OnHandleOpenOneJar);
        EventKit.Subscribe("Success_Open_One_Statue", OnHandleOpenOneStatue);
        EventKit.Subscribe<int, int>("Success_Strong_One_Equipment", OnHandleStrongOneEquipment);
        EventKit.Subscribe<int>("Success_Enchant_One", OnHandleEnchantOne);
        EventKit.Subscribe("Enter_New_Scene", OnHandleEnterNewScene);
        EventKit.Subscribe<int>("hero exit", OnHandleHeroBackCity);
        EventKit.Subscribe<Sydavo.Role.RoleBattle>("Fixed_Transfer", OnHandleFixedTransfer);
        EventKit.Subscribe("Fixed_Transfer_Close", OnHandleCloseTransfer);
        EventKit.Subscribe("Hero_Die", OnHandleHeroDie);
        EventKit.Subscribe<int, int>("Use_One_Life_Water", OnHandleUseLifeWater);
        EventKit.Subscribe<int, int>("Use_One_Mana_Water", OnHandleUseManaWater);
        EventKit.Subscribe<Transform, double>("Hero_Recovery_Life", OnHandleHeroRecoveryLife);
        EventKit.Subscribe<double>("Hero_Recovery_Mana", OnHandleHeroRecoveryMana);
        EventKit.Subscribe<Transform, Sydavo.Role.RoleType, int, double>("Monster_And_Boss_Hurt_Per_Second", OnHandleMonsterAndBossHurtPerSecond);
        EventKit.Subscribe<Transform, int>("Hero_Avoid_Hit", OnHandleHeroAvoidHit);
        EventKit.Subscribe<int>("Use_One_Props", OnListenerUsePropsById);
        EventKit.Subscribe<double, Vector3, int>("Hero_Hurt_Per_Second", DisplayHurtPerSecondOnHero);
    }

    /// <summary>
    /// True until OnStart has run once; it keeps OnEnable from setting up the ad button before
    /// OnStart does.
    /// </summary>
    bool isFirst = true;

    public override void OnStart()
    {
        InitAdsShow();
        isFirst = false;
    }

    /// <summary>
    /// A drag in progress is undone before the panel goes away. propsTargetScale returns to -1 so
    /// that InitProps on the next enable starts with the bar hidden instead of toggling it.
    /// </summary>
    void OnDisable()
    {
        RecoveryPropsDrag();
        taskStatus = false;
        propsTargetScale = -1f;
        tipNum = 0;
        EventKit.Unsubscribe<double>("Hero_Mana_Change", OnHandleManaChange);
        EventKit.Unsubscribe<double>("Hero_Life_Change", OnHandleLifeChange);
        EventKit.Unsubscribe<int, double>("Drop_Item_Pick", OnHandlePickUpDropItem);
        EventKit.Unsubscribe<int>("Gold_Add", OnHandleGoldChange);
        EventKit.Unsubscribe<int>("Gem_Add", OnHandleGemChange);
        EventKit.Unsubscribe<int>("OnAdsComplete", OnAdsComplete);
        EventKit.Unsubscribe<int>("Level_Up", OnHandleLevelUp);
        EventKit.Unsubscribe("Exp_Change", OnHandleExpChange);
        EventKit.Unsubscribe("Ads_Time_Finished", SetAdsTip);
        EventKit.Unsubscribe<double>("Ads_Time_Show", SetAdsTime);
        EventKit.Unsubscribe("Hero_Escape", OnHandleEscape);
        EventKit.Unsubscribe<string>("View_Monster_Info", OnViewMonsterInfo);
        EventKit.Unsubscribe<Sydavo.Role.RoleController>("Begin_Fighting", OnStartBattle);
        EventKit.Unsubscribe<string, double>("Monster_Hited", OnMonsterHited);
        EventKit.Unsubscribe<int, double>("Boss_Life_Change", OnHandleBossLifeChange);
        EventKit.Unsubscribe<Sydavo.Role.RoleBattle, int, int>("Battle_End", OnBattleEnd);
        EventKit.Unsubscribe<Sydavo.Role.HitInfo>("Hurt_Life_Num", DisplayHurtLifeNum);
        EventKit.Unsubscribe("ui next level", OnHandleNextLevelTip);
        EventKit.Unsubscribe<Vector3, int>("Open_Box_Equip", OnHandleOpenBox);
        EventKit.Unsubscribe<Vector3, int>("Open_Jar", OnHandleOpenJar);
        EventKit.Unsubscribe<Vector3, int>("Open_Statue", OnHandleOpenStatue);
        EventKit.Unsubscribe<bool>("Show_BagFull_Dialog", DisplayBagFull);
        EventKit.Unsubscribe<int>("Success_Kill_One_Monster", OnHandleKillOneMonster);
        EventKit.Unsubscribe("Success_Open_One_Box", OnHandleOpenOneBox);
        EventKit.Unsubscribe("Success_Open_One_Jar", OnHandleOpenOneJar);
        EventKit.Unsubscribe("Success_Open_One_Statue", OnHandleOpenOneStatue);
        EventKit.Unsubscribe<int, int>("Success_Strong_One_Equipment", OnHandleStrongOneEquipment);
        EventKit.Unsubscribe<int>("Success_Enchant_One", OnHandleEnchantOne);
        EventKit.Unsubscribe("Enter_New_Scene", OnHandleEnterNewScene);
        EventKit.Unsubscribe<int>("hero exit", OnHandleHeroBackCity);
        EventKit.Unsubscribe<Sydavo.Role.RoleBattle>("Fixed_Transfer", OnHandleFixedTransfer);
        EventKit.Unsubscribe("Fixed_Transfer_Close", OnHandleCloseTransfer);
        EventKit.Unsubscribe("Hero_Die", OnHandleHeroDie);
        EventKit.Unsubscribe<int, int>("Use_One_Life_Water", OnHandleUseLifeWater);
        EventKit.Unsubscribe<int, int>("Use_One_Mana_Water", OnHandleUseManaWater);
        EventKit.Unsubscribe<Transform, double>("Hero_Recovery_Life", OnHandleHeroRecoveryLife);
        EventKit.Unsubscribe<double>("Hero_Recovery_Mana", OnHandleHeroRecoveryMana);
        EventKit.Unsubscribe<Transform, Sydavo.Role.RoleType, int, double>("Monster_And_Boss_Hurt_Per_Second", OnHandleMonsterAndBossHurtPerSecond);
        EventKit.Unsubscribe<Transform, int>("Hero_Avoid_Hit", OnHandleHeroAvoidHit);
        EventKit.Unsubscribe<int>("Use_One_Props", OnListenerUsePropsById);
        EventKit.Unsubscribe<double, Vector3, int>("Hero_Hurt_Per_Second", DisplayHurtPerSecondOnHero);
    }

    /// <summary>
    /// Maps a screen point to a pad direction code: 0 none, 1 positive x, 2 negative x, 3 positive
    /// y, 4 negative y. The point goes to UI world space through guiCamera, then into the rect's
    /// local space; outside the rect gives 0. The larger axis wins, and only 30 to 130 units from
    /// the center count, so the middle is a dead zone. Example: local (80, 20) gives 1, (10, 5)
    /// gives 0, (-20, -90) gives 4.
    /// </summary>
    int GetTouchDirection(Vector2 pos)
    {
        Vector3 v3 = guiCamera.ScreenToWorldPoint(pos);
        Vector3 touchPos = dirBtnRect.InverseTransformPoint(v3);
        if (!dirBtnRect.rect.Contains(touchPos))
        {
            return 0;
        }
        if (Mathf.Abs(touchPos.x) >= Mathf.Abs(touchPos.y))
        {
            if (touchPos.x >= 0f)
            {
                if (touchPos.x >= 30 && touchPos.x <= 130)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (touchPos.x <= -30 && touchPos.x >= -130)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
        }
        else
        {
            if (touchPos.y >= 0f)
            {
                if (touchPos.y >= 30f && touchPos.y <= 130f)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (touchPos.y <= -30 && touchPos.y >= -130)
                {
                    return 4;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Reads the experience needed for the current level from Parser; a requirement of 0 becomes
    /// int.MaxValue so the division stays finite and the bar reads near empty. Example: 50 of 200
    /// shows 50/200 and fills 0.25.
    /// </summary>
    void FlushExpShow()
    {
        GameData gameData = GameData.Instance();
        int exp = Parser.GetHeroExp((gameData.Level).ToString()).exp;
        exp = exp == 0 ? int.MaxValue : exp;
        int curExp = gameData.Exp;
        expNum.text = string.Format("{0}/{1}", curExp, exp);
        float progress = (float)curExp / exp;
        expProgress.fillAmount = progress;
    }

    void FlushGoldShow()
    {
        goldNum.text = GameData.Instance().Gold.ToString();
    }

    /// <summary>
    /// The text truncates both doubles to whole numbers while the bar uses the exact ratio: 37.8 of
    /// 120 shows 37/120 and fills 0.315.
    /// </summary>
    void FlushLifeShow()
    {
        RoleData roleData = GameData.Instance().Data;

        lifeNum.text = string.Format("{0}/{1}", ((int)roleData.CurLife).ToString(), ((int)roleData.Life).ToString());
        float progress = (float)(roleData.CurLife / roleData.Life);
        lifeProgress.fillAmount = progress;
    }

    void FlushGemShow()
    {
        gemNum.text = GameData.Instance().Gem.ToString();
    }

    /// <summary>
    /// Same text and ratio rules as the life bar, applied to current and maximum mana.
    /// </summary>
    void FlushManaShow()
    {
        RoleData roleData = GameData.Instance().Data;
        magicNum.text = string.Format("{0}/{1}", ((int)roleData.CurMana).ToString(), ((int)roleData.Mana).ToString());
        float progress = (float)(roleData.CurMana / roleData.Mana);
        magicProgress.fillAmount = progress;
    }

    void FlushLevelShow()
    {
        expLevel.text = (GameData.Instance().Level).ToString();
    }

    /// <summary>
    /// The floor number is appended to a fixed prefix, for example floor 12 shows Level 12.
    /// </summary>
    void FlushSceneShow()
    {
        sceneNum.text = "Level " + GameData.Instance().Floor;
    }

    #region 广告
    /// <summary>
    /// Item id offered by the ad button, rolled with Rand.Range(31, 33) whenever the button returns
    /// to its ready state and after each completed ad; OnPlayAds passes it to the store SDK.
    /// </summary>
    int ads_reward;

    Text _adsText;
    /// <summary>
    /// The time text, the tween and the gem icon under the ad button are looked up on first use and
    /// cached in their backing fields.
    /// </summary>
    Text adsText
    {
        get
        {
            if (_adsText == null)
            {
                _adsText = adsTr.Find("time").GetComponent<Text>();
            }
            return _adsText;
        }
    }
    DOTweenAnimation _adsAnimation;
    DOTweenAnimation adsAnimation
    {
        get
        {
            if (_adsAnimation == null)
            {
                _adsAnimation = adsTr.GetComponent<DOTweenAnimation>();
            }
            return _adsAnimation;
        }
    }
    GameObject _adsGem;
    GameObject adsGem
    {
        get
        {
            if (_adsGem == null)
            {
                _adsGem = adsTr.Find("gem").gameObject;
            }
            return _adsGem;
        }
    }

    /// <summary>
    /// A countdown is shown only while the hour that began at lastPlayAdsTime is still running and
    /// the play count has reached 100; otherwise the button shows the reward icon. Example: a
    /// window started 1000 seconds ago with count 100 gives diff 2600 and a 43:20 countdown.
    /// </summary>
    void InitAdsShow()
    {
        GameData gameData = GameData.Instance();
        double diff = gameData.lastPlayAdsTime + 3600 - AppConst.GetNowTime();
        if (diff > 0 && gameData.playedCount >= 100)
        {
            SetAdsTime(diff);
        }
        else
        {
            SetAdsTip();
        }
    }

    /// <summary>
    /// An hour or more after lastPlayAdsTime a new window starts and the count goes back to 0; with
    /// 100 or more plays in the current window the click does nothing. Otherwise the ad plays with
    /// the current ads_reward, and the reward arrives later through the OnAdsComplete event.
    /// </summary>
    void OnPlayAds(GameObject go)
    {
        double now = AppConst.GetNowTime();
        GameData gameData = GameData.Instance();
        if (now - gameData.lastPlayAdsTime >= 3600)
        {
            gameData.lastPlayAdsTime = now;
            gameData.playedCount = 0;
        }
        if (gameData.playedCount >= 100)
        {
            return;
        }
        StoreSDK.Instance.PlayDefaultAds(ads_reward);
    }

    /// <summary>
    /// Pauses the button tween if it is running, shows the time text and hides the gem. The
    /// remaining time is truncated to whole seconds before splitting: 125.7 becomes 125, shown as
    /// 02:05.
    /// </summary>
    void SetAdsTime(double diff)
    {
        if (adsAnimation.tween.IsPlaying())
        {
            adsAnimation.tween.TogglePause();
        }
        if (!adsText.gameObject.activeSelf)
        {
            adsText.gameObject.SetActive(true);
        }
        if (adsGem.activeSelf)
        {
            adsGem.SetActive(false);
        }
        int minutes = (int)diff / 60;
        int seconds = (int)diff % 60;
        adsText.text = minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0');
    }

    /// <summary>
    /// Reverse of SetAdsTime: resumes the tween, hides the time, shows the gem and rolls a new
    /// reward whose icon comes from GameUtil.LoadSprite.
    /// </summary>
    void SetAdsTip()
    {
        if (!adsAnimation.tween.IsPlaying())
        {
            adsAnimation.tween.TogglePause();
        }
        if (adsText.gameObject.activeSelf)
        {
            adsText.gameObject.SetActive(false);
        }
        if (!adsGem.activeSelf)
        {
            adsGem.SetActive(true);
        }
        ads_reward = Matcha.Unity.Rand.Range(31, 33);
        adsGem.GetComponent<Image>().sprite = GameUtil.LoadSprite(ads_reward);
    }

    /// <summary>
    /// Shows the granted item, rebuilds the consumable bar in case the item is a consumable, and
    /// rolls the next reward.
    /// </summary>
    void OnAdsComplete(int item)
    {
        AuxExPanel.me.ShowAward(item, null, 1);
        FlushProps();
        ads_reward = Matcha.Unity.Rand.Range(31, 33);
        adsGem.GetComponent<Image>().sprite = GameUtil.LoadSprite(ads_reward);
    }
    #endregion

    /// <summary>
    /// Floors above 10000 hide both task panels and the minimap; lower floors show them and fill in
    /// the task rows.
    /// </summary>
    void InitTaskDisplay()
    {
        Transform task_01 = transform.Find("task_01");
        Transform minmap = transform.Find("minmap");
        if (GameData.Instance().Floor > 10000)
        {
            task_02.gameObject.SetActive(false);
            task_01.gameObject.SetActive(false);
            minmap.gameObject.SetActive(false);
        }
        else
        {
            task_02.gameObject.SetActive(true);
            task_01.gameObject.SetActive(true);
            minmap.gameObject.SetActive(true);
            SetTaskContent();
        }
    }

    /// <summary>
    /// Fills three task rows from the first three entries of GameData tasks, so the list needs at
    /// least three. Row i uses the children task0{i+1} and num0{i+1}.
    /// </summary>
    void SetTaskContent()
    {
        for (int i = 0; i < 3; i++)
        {
            TaskInfo task = GameData.Instance().tasks[i];
            TaskStruct task_temp = Parser.GetTask(task.key.ToString());
            Transform node_task = task_02.Find("task0" + (i + 1));
            Transform node_num = task_02.Find("num0" + (i + 1));

            string taskName = string.Empty;
            int taskTargetNum = 0;

            // The task type picks both the label and the list holding its targets, and the target
            // is that list's last element: a km list of [5, 10, 20] shows count/20. Types 1, 5 and
            // 6 name the monster or equipment given by task.random; an unknown type leaves an
            // empty name and a target of 0.
            switch (task.task)
            {
                case 1:
                    taskName = Parser.GetMonster((task.random).ToString()).name;
                    taskTargetNum = task_temp.km[task_temp.km.Count - 1];
                    break;
                case 2:
                    taskName = "宝箱";
                    taskTargetNum = task_temp.oc[task_temp.oc.Count - 1];
                    break;
                case 3:
                    taskName = "罐子";
                    taskTargetNum = task_temp.oj[task_temp.oj.Count - 1];
                    break;
                case 4:
                    taskName = "雕像";
                    taskTargetNum = task_temp.os[task_temp.os.Count - 1];
                    break;
                case 5:
                    taskName = Parser.GetEquipment((task.random).ToString()).name;
                    taskTargetNum = task_temp.enhance[task_temp.enhance.Count - 1];
                    break;
                case 6:
                    taskName = Parser.GetEquipment((task.random).ToString()).name;
                    taskTargetNum = task_temp.enchant[task_temp.enchant.Count - 1];
                    break;
            }
            node_task.GetComponent<Text>().SetTextContent(taskName);
            node_num.GetComponent<Text>().text = string.Format("{0}/{1}", (task.count).ToString(), taskTargetNum);
        }
    }

    /// <summary>
    /// Only plays the common UI sound.
    /// </summary>
    void OnAddGemBtn(GameObject go)
    {
        SoundManager.PlayCommonUI();
    }

    #region 方向运动控制按钮
    RectTransform dirBtnRect;

    /// <summary>
    /// Pressing a real direction while transfer markers are shown first broadcasts
    /// Fixed_Transfer_Close, which clears them through OnHandleCloseTransfer; a press in the dead
    /// zone leaves them.
    /// </summary>
    void OnHandleDirBtnDown(GameObject go)
    {
        int dir = GetTouchDirection(Input.mousePosition);
        if (dir != 0)
        {
            if (is_transfer)
            {
                EventKit.Broadcast("Fixed_Transfer_Close");
            }
        }
        ChangeMoveDirection(dir);
    }

    /// <summary>
    /// The direction is re-evaluated on every move, so sliding into the dead zone or out of the
    /// rect stops movement with code 0.
    /// </summary>
    void OnHandleDirBtnMove(GameObject go)
    {
        int dir = GetTouchDirection(Input.mousePosition);
        ChangeMoveDirection(dir);
    }

    void OnHandleDirBtnUp(GameObject go)
    {
        ChangeMoveDirection(0);
    }
    /// <summary>
    /// Last direction broadcast; starting at -1 makes the first call broadcast even when the
    /// direction is 0.
    /// </summary>
    int moving_dir = -1;
    /// <summary>
    /// Broadcasts move only when the direction changes, so repeated pointer-move events in the same
    /// direction send nothing.
    /// </summary>
    void ChangeMoveDirection(int dir)
    {
        if (dir != moving_dir)
        {
            moving_dir = dir;
            EventKit.Broadcast("move", dir);
        }
    }
    #endregion

    #region 小地图
    /// <summary>
    /// Bound to both the minimap and its enlarged background, so clicking either one toggles the
    /// flag.
    /// </summary>
    void OnViewMap(GameObject go)
    {
        minmapFlag = (minmapFlag + 1) % 2;
        SetMinMapBgShow();
        EventKit.Broadcast("minimap", minmapFlag);
    }
    #endregion 

    #region 怪物详情
    /// <summary>
    /// Hides the popup by scaling its background to zero instead of deactivating it, and turns off
    /// backdrop raycasts so clicks reach the UI beneath; OnViewMonsterInfo reverses both.
    /// </summary>
    void OnCloseMonsterInfo(GameObject go = null)
    {
        enemyInfo.GetComponent<Image>().raycastTarget = false;
        Transform bg = enemyInfo.Find("bg");
        bg.localScale = Vector3.zero;
    }
    #endregion

    #region 技能图标
    /// <summary>
    /// Shows or hides the battle group, which is the parent of escape. When shown, the key is
    /// parsed as an int and must be numeric; ids above 90000 are read with Parser.GetBoss and the
    /// rest with Parser.GetMonster, the enemy panel is filled, and the skill row is rebuilt.
    /// </summary>
    void DisplaySkillsAndEnemyInfo(string key, bool flag)
    {
        Transform battleGroup = escape.parent;
        if (!flag)
        {
            battleGroup.gameObject.SetActive(false);
            return;
        }
        else
        {
            battleGroup.gameObject.SetActive(true);
            Transform enemyRoot = battleGroup.Find("enemy");
            Transform elementsGrid = enemyRoot.Find("grid");
            int role_id = int.Parse(key);

            string name;
            string attack;
            string speed;
            string life;
            string armor;
            int fire;
            int fireres;
            int cold;
            int coldres;
            int lightning;
            int lightningres;
            int poison;
            int poisonres;
            Sprite weak_sprite = null;


            if (role_id > 90000)
            {
                // boss
                BossStruct boss = Parser.GetBoss(key);
                name = boss.name;
                attack = string.Format("{0}-{1}", boss.attack[0], boss.attack[1]);
                // Speed buckets: 1 or less takes the first label, above 1 up to 1.25 the second,
                // anything higher the third; 1.1 therefore takes the middle label.
                if (boss.speed <= 1)
                {
                    speed = "快速";
                }
                else if (boss.speed <= 1.25)
                {
                    speed = "中速";
                }
                else
                {
                    speed = "慢速";
                }
                life = boss.health.ToString();
                armor = boss.armor.ToString();
                fire = boss.fire;
                fireres = boss.fireres;
                cold = boss.cold;
                coldres = boss.coldres;
                lightning = boss.lightning;
                lightningres = boss.lightningres;
                poison = boss.poison;
                poisonres = boss.poisonres;

                // The weakness icon is taken from the element grid: weakness 1, 2, 3 and 4 use the
                // sprites of children 0, 2, 4 and 6; any other value leaves it null and the panel
                // shows a line instead.
                switch (boss.weakness)
                {
                    case 1:
                        weak_sprite = elementsGrid.GetChild(0).GetComponent<Image>().sprite;
                        break;
                    case 2:
                        weak_sprite = elementsGrid.GetChild(2).GetComponent<Image>().sprite;
                        break;
                    case 3:
                        weak_sprite = elementsGrid.GetChild(4).GetComponent<Image>().sprite;
                        break;
                    case 4:
                        weak_sprite = elementsGrid.GetChild(6).GetComponent<Image>().sprite;
                        break;
                }

            }
            else
            {
                // monster
                MonsterStruct monster = Parser.GetMonster(key);
                name = monster.name;
                attack = string.Format("{0}-{1}", monster.attack[0], monster.attack[1]);
                if (monster.speed <= 1)
                {
                    speed = "快速";
                }
                else if (monster.speed <= 1.25)
                {
                    speed = "中速";
                }
                else
                {
                    speed = "慢速";
                }
                life = monster.health.ToString();
                armor = monster.armor.ToString();
                fire = monster.fire;
                fireres = monster.fireres;
                cold = monster.cold;
                coldres = monster.coldres;
                lightning = monster.lightning;
                lightningres = monster.lightningres;
                poison = monster.poison;
                poisonres = monster.poisonres;
                switch (monster.weakness)
                {
                    case 1:
                        weak_sprite = elementsGrid.GetChild(0).GetComponent<Image>().sprite;
                        break;
                    case 2:
                        weak_sprite = elementsGrid.GetChild(2).GetComponent<Image>().sprite;
                        break;
                    case 3:
                        weak_sprite = elementsGrid.GetChild(4).GetComponent<Image>().sprite;
                        break;
                    case 4:
                        weak_sprite = elementsGrid.GetChild(6).GetComponent<Image>().sprite;
                        break;
                }
            }
            enemyRoot.Find("name/Text").GetComponent<Text>().SetTextContent(name);
            // The life bar starts full and both sides of the text show maximum health;
            // OnMonsterHited and OnHandleBossLifeChange update it during the fight.
            enemyRoot.Find("life/life/tiao").GetComponent<Image>().fillAmount = 1f;
            enemyRoot.Find("life/life/lifenum").GetComponent<Text>().text = string.Format("{0}/{1}", life, life);
            enemyRoot.Find("des/attack").GetComponent<Text>().SetTextContent("攻击");
            enemyRoot.Find("des/attack/num").GetComponent<Text>().text = attack;
            enemyRoot.Find("des/speed").GetComponent<Text>().SetTextContent(speed);
            enemyRoot.Find("des/armor").GetComponent<Text>().SetTextContent("护甲");
            enemyRoot.Find("des/armor/num").GetComponent<Text>().text = armor;

            // The element grid holds four pairs, children 0/1 fire, 2/3 cold, 4/5 lightning, 6/7
            // poison; a pair is shown only when its attack or its resistance is nonzero.
            if (fire != 0 || fireres != 0)
            {
                Transform fireTr, fireresTr;
                fireTr = elementsGrid.GetChild(0);
                fireresTr = elementsGrid.GetChild(1);
                fireTr.gameObject.SetActive(true);
                fireresTr.gameObject.SetActive(true);
                fireTr.Find("num").GetComponent<Text>().text = fire.ToString();
                fireresTr.Find("num").GetComponent<Text>().text = fireres.ToString();
            }
            else
            {
                elementsGrid.GetChild(0).gameObject.SetActive(false);
                elementsGrid.GetChild(1).gameObject.SetActive(false);
            }

            if (cold != 0 || coldres != 0)
            {
                Transform coldTr, coldresTr;
                coldTr = elementsGrid.GetChild(2);
                coldresTr = elementsGrid.GetChild(3);
                coldTr.gameObject.SetActive(true);
                coldresTr.gameObject.SetActive(true);
                coldTr.Find("num").GetComponent<Text>().text = cold.ToString();
                coldresTr.Find("num").GetComponent<Text>().text = coldres.ToString();
            }
            else
            {
                elementsGrid.GetChild(2).gameObject.SetActive(false);
                elementsGrid.GetChild(3).gameObject.SetActive(false);
            }

            if (lightning != 0 || lightningres != 0)
            {
                Transform lightningTr, lightningresTr;
                lightningTr = elementsGrid.GetChild(4);
                lightningresTr = elementsGrid.GetChild(5);
                lightningTr.gameObject.SetActive(true);
                lightningresTr.gameObject.SetActive(true);
                lightningTr.Find("num").GetComponent<Text>().text = lightning.ToString();
                lightningresTr.Find("num").GetComponent<Text>().text = lightningres.ToString();
            }
            else
            {
                elementsGrid.GetChild(4).gameObject.SetActive(false);
                elementsGrid.GetChild(5).gameObject.SetActive(false);
            }

            if (poison != 0 || poisonres != 0)
            {
                Transform poisonTr, poisonresTr;
                poisonTr = elementsGrid.GetChild(6);
                poisonresTr = elementsGrid.GetChild(7);
                poisonTr.gameObject.SetActive(true);
                poisonresTr.gameObject.SetActive(true);
                poisonTr.Find("num").GetComponent<Text>().text = poison.ToString();
                poisonresTr.Find("num").GetComponent<Text>().text = poisonres.ToString();
            }
            else
            {
                elementsGrid.GetChild(6).gameObject.SetActive(false);
                elementsGrid.GetChild(7).gameObject.SetActive(false);
            }

            if (weak_sprite == null)
            {
                enemyRoot.Find("weak/weak").GetComponent<Text>().SetTextContent("弱点");
                enemyRoot.Find("weak/weak/tu").gameObject.SetActive(false);
                enemyRoot.Find("weak/weak/line").gameObject.SetActive(true);
            }
            else
            {
                enemyRoot.Find("weak/weak").GetComponent<Text>().SetTextContent("弱点");
                enemyRoot.Find("weak/weak/line").gameObject.SetActive(false);
                enemyRoot.Find("weak/weak/tu").gameObject.SetActive(true);
                enemyRoot.Find("weak/weak/tu").GetComponent<Image>().sprite = weak_sprite;
            }
            SetBattleSkill();
        }
    }

    /// <summary>
    /// Hides every skill slot, then packs the unlocked mode-1 active skills into the first slots in
    /// list order, so a slot index counts only such skills. Keys of 0 and skills of other modes
    /// take no slot. The grid needs at least as many children as there are such skills.
    /// </summary>
    void SetBattleSkill()
    {
        escape.gameObject.SetActive(true);
        Transform grid_skills = escape.Find("skills");
        foreach (Transform com_skill in grid_skills)
        {
            com_skill.gameObject.SetActive(false);
        }

        int originCount = GameData.Instance().Data.Skills.ActiveSkills.Count;
        int targetIndex = 0;
        for (int i = 0; i < originCount; i++)
        {
            int skillKey = GameData.Instance().Data.Skills.ActiveSkills[i];
            if (skillKey != 0)
            {
                // 解锁了技能
                SkillStruct ss = Parser.GetSkill(skillKey.ToString());
                if (ss.mode == 1)
                {
                    Transform skillTr = grid_skills.GetChild(targetIndex);
                    skillTr.gameObject.SetActive(true);
                    Transform skillImg = skillTr.Find("skill");
                    bool enoughCost = true;
                    SkillStruct skill = Parser.GetSkill(skillKey.ToString());
                    // Only the first cost entry is compared with current mana; a skill with no
                    // cost entries is never grayed and shows 0.
                    if (skill.cost.Count > 0)
                    {
                        double cost = skill.cost[0];
                        if (GameData.Instance().Data.CurMana < cost)
                        {
                            enoughCost = false;
                        }
                    }
                    if (!enoughCost)
                    {
                        skillImg.gameObject.GrayUIImage(true, false);
                    }
                    else
                    {
                        skillImg.gameObject.GrayUIImage(false, true);
                    }
                    // The icon is loaded from Resources under Skill/ using the skill's pic field
                    // followed by _1.
                    string path = string.Format("Skill/{0}_1", skill.pic);
                    Sprite sprite = Resources.Load<Sprite>(path);
                    skillTr.Find("skill").GetComponent<Image>().sprite = sprite;
                    skillTr.name = skillKey.ToString();

                    int costMagic = 0;

                    if (skill.cost.Count > 0)
                    {
                        // The displayed cost adds half the hero level with integer division: cost
                        // 10 at level 7 shows 10 + 3 = 13.
                        costMagic = (int)(skill.cost[0] + GameData.Instance().Level / 2);
                    }
                    skillTr.Find("num").GetComponent<Text>().text = costMagic.ToString();
                    // Cooldown masks are reset to full and hidden, so a rebuild leaves no mask
                    // showing; HandleSkillCold calls this method after its wait.
                    skillTr.Find("meng").GetComponent<Image>().fillAmount = 1f;
                    skillTr.Find("meng").gameObject.SetActive(false);
                    targetIndex++;
                }
            }
        }
    }
    #endregion

    #region 背包满提示
    /// <summary>
    /// The item pictured is GameData tempId; the cancel button clears it and closes the dialog.
    /// </summary>
    void DisplayBagFull(bool flag)
    {
        bagfull.gameObject.SetActive(flag);

        if (flag)
        {
            Image image = bagfull.Find("dialog/tu").GetComponent<Image>();
            image.sprite = GameUtil.LoadSprite(GameData.Instance().tempId);
        }
    }
    #endregion

    #region 主角死亡
    void DisplayHeroDieDialog(bool flag)
    {
        herodieTr.gameObject.SetActive(flag);
    }
    #endregion

    #region 道具菜单
    /// <summary>
    /// The first run after a disable (-1) sets the state to 0, hidden; any other call toggles
    /// between 0 and 1. The backdrop takes raycasts only while the bar is shown, so OnCloseProps
    /// can only fire while it is open. All slots are cleared before FlushProps refills them.
    /// </summary>
    void InitProps()
    {
        if (propsTargetScale == -1)
        {
            propsTargetScale = 0;
        }
        else
        {
            propsTargetScale = (propsTargetScale + 1) % 2;
        }
        bool show = propsTargetScale == 1;
        props_bottom.parent.GetComponent<Image>().raycastTarget = show;
        Transform grid = props_bottom.Find("props/content");

        foreach (Transform com_prop in grid)
        {
            com_prop.Find("tu").gameObject.SetActive(false);
            Image meng = com_prop.Find("meng").GetComponent<Image>();
            meng.gameObject.SetActive(false);
            meng.fillAmount = 1f;
        }
        FlushProps();

        // The head icon shows the first equipped item whose part is 3, loaded by equipment name,
        // with a fixed helmet sprite when none is equipped.
        Sprite head_sprite = null;
        List<EquipItem> equips = GameData.Instance().Data.Equips;
        foreach (EquipItem item in equips)
        {
            EquipmentStruct equip = Parser.GetEquipment(item.ID.ToString());
            if (equip.part == 3)
            {
                head_sprite = Resources.Load<Sprite>("Equipment/" + equip.name);
                break;
            }
        }
        if (head_sprite == null)
        {
            head_sprite = Resources.Load<Sprite>("Equipment/头盔");
        }
        props_bottom.Find("head").GetComponent<Image>().sprite = head_sprite;
    }

    /// <summary>
    /// Rebuilds the consumable bar from GameData Items. Only ids 31 to 54 appear; the first stack
    /// of an id claims the next free slot, which is named after the id and recorded in
    /// StoreItemTypes, so StoreItemTypes[i] matches grid child i. Later stacks of the same id add
    /// to that slot's count.
    /// </summary>
    void FlushProps()
    {
        Transform grid = props_bottom.Find("props/content");
        // The local refers to the field, so Clear empties the shared list that the drag swaps also
        // read.
        List<int> StoreItemTypes = this.StoreItemTypes;
        StoreItemTypes.Clear();
        int iterIndex = 0;
        List<Item> its = GameData.Instance().Items;
        for (int i = 0; i < its.Count; ++i)
        {
            Item item = its[i];
            if (item.ID >= 31 && item.ID <= 54)
            {
                int storeIndex = StoreItemTypes.IndexOf(item.ID);
                if (storeIndex == -1)
                {
                    // alloc store
                    StoreItemTypes.Add(item.ID);
                    Transform store = grid.GetChild(iterIndex);
                    GameObject tu = store.Find("tu").gameObject;
                    tu.GetComponent<Image>().sprite = GameUtil.LoadSprite(item.ID);
                    tu.SetActive(true);
                    store.name = item.ID.ToString();
                    int count = item.StackSize;
                    string numStr = string.Empty;
                    // Counts above 99 display as 99+.
                    if (count > 99)
                    {
                        numStr = "99+";
                    }
                    else
                    {
                        numStr = count.ToString();
                    }
                    store.Find("tu/num").GetComponent<Text>().text = numStr;
                    iterIndex++;
                }
                else
                {
                    Transform store = grid.GetChild(storeIndex);
                    Text countTr = store.Find("tu/num").GetComponent<Text>();
                    // The running total is read back from the label, counting 99+ as 100. Example:
                    // stacks of 60 and 50 of one id show 60, then 50 + 60 = 110, shown as 99+.
                    int count = item.StackSize + (countTr.text == "99+" ? 100 : int.Parse(countTr.text));
                    string numStr = string.Empty;
                    if (count > 99)
                    {
                        numStr = "99+";
                    }
                    else
                    {
                        numStr = count.ToString();
                    }
                    countTr.text = numStr;
                }
            }
        }
        // Slots after the last filled one are hidden and their masks reset.
        for (; iterIndex < grid.childCount; iterIndex++)
        {
            Transform store = grid.GetChild(iterIndex);
            store.Find("tu").gameObject.SetActive(false);
            Image meng = store.Find("meng").GetComponent<Image>();
            meng.gameObject.SetActive(false);
            meng.fillAmount = 1f;
        }
    }

    /// <summary>
    /// The id is not used; the whole bar is rebuilt from GameData.
    /// </summary>
    void UpdatePropsByAddId(int id)
    {
        FlushProps();
    }

    // 储存了道具在background序列中的顺序,如果该序列值为0,则表示改位置未曾被使用
    public List<int> StoreItemTypes = new List<int>();

    /// <summary>
    /// Linear search through StoreItemTypes, true on the first entry equal to id.
    /// </summary>
    bool IsKeyExistProps(int id)
    {
        bool flag = false;
        foreach (int idx in StoreItemTypes)
        {
            if (idx == id)
            {
                flag = true;
                break;
            }
        }
        return flag;
    }

    /// <summary>
    /// Drag state shared by both drag paths and RecoveryPropsDrag: the dragged image, its original
    /// slot, sibling index and local position, all put back when the drag ends.
    /// </summary>
    bool isPropsStartDrag;
    Transform dragging_Props_Item;
    Transform dragging_Props_Parent;
    int dragging_index;
    Vector3 dragging_origin_localPosition = Vector3.zero;

    /// <summary>
    /// Dragging works only while the bar is shown. On the first move the image is detached:
    /// raycasts are turned off so the pointer-up lands on the slot underneath, it is reparented to
    /// the panel root so it draws above the grid, and its count is hidden. Each move then places it
    /// at the pointer through guiCamera.
    /// </summary>
    void OnPointerMoveBottomProps(GameObject go)
    {
        if (propsTargetScale != 1)
        {
            return;
        }

        if (!isPropsStartDrag)
        {
            isPropsStartDrag = true;

            Transform transform = go.transform;
            dragging_origin_localPosition = transform.localPosition;
            dragging_index = transform.GetSiblingIndex();
            dragging_Props_Item = transform;
            dragging_Props_Parent = transform.parent;
            dragging_Props_Item.GetComponent<Image>().raycastTarget = false;
            transform.SetParent(this.transform);
            transform.Find("num").gameObject.SetActive(false);
        }
        go.transform.position = guiCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    /// <summary>
    /// Ends a bottom-bar drag. Unless the release lands on a cooldown mask, go's parent is taken as
    /// the target slot: names, sprites and count texts are exchanged with the source slot, and the
    /// two ids in StoreItemTypes are swapped by sibling index. The dragged image is put back in
    /// every case.
    /// </summary>
    void OnPointerUpBottomProps(GameObject go)
    {
        if (!isPropsStartDrag)
        {
            return;
        }

        if (go != null)
        {
            bool flag = false;

            //this is item
            if (!flag)
            {
                flag = false;
                if (!go.name.Equals("meng"))
                {
                    GameObject temp = null;

                    temp = go.transform.parent.gameObject;

                    string tempName = temp.name;


                    Sprite tempSprite = temp.transform.Find("tu").GetComponent<Image>().sprite;

                    string tempNum = temp.transform.Find("tu/num").GetComponent<Text>().text;


                    temp.name = dragging_Props_Parent.name;

                    temp.transform.Find("tu").GetComponent<Image>().sprite = dragging_Props_Item.GetComponent<Image>().sprite;

                    temp.transform.Find("tu/num").GetComponent<Text>().text = dragging_Props_Item.Find("num").GetComponent<Text>().text;


                    dragging_Props_Parent.name = tempName;

                    dragging_Props_Item.GetComponent<Image>().sprite = tempSprite;

                    dragging_Props_Item.Find("num").GetComponent<Text>().text = tempNum;

                    SwapPropsBottomAndTop(dragging_Props_Parent.GetSiblingIndex(), temp.transform.GetSiblingIndex());
                }
            }

        }

        RecoveryPropsDrag();
    }

    /// <summary>
    /// Same detach-and-follow as the bottom bar, without the shown-bar check and without recording
    /// a sibling index.
    /// </summary>
    void OnPointerMoveUpProps(GameObject go)
    {
        if (!isPropsStartDrag)
        {
            isPropsStartDrag = true;

            Transform transform = go.transform;
            dragging_origin_localPosition = transform.localPosition;
            dragging_Props_Item = transform;
            dragging_Props_Parent = transform.parent;
            dragging_Props_Item.SetParent(this.transform);
            dragging_Props_Item.Find("num").gameObject.SetActive(false);
            dragging_Props_Item.GetComponent<Image>().raycastTarget = false;
        }
        dragging_Props_Item.position = guiCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    /// <summary>
    /// Ends a drag onto the upper grid. A release counts when go is the image inside a slot (props
    /// is its great-grandparent) or the slot itself (props is its grandparent); cooldown masks are
    /// rejected.
    /// </summary>
    void OnPointerUpUpProps(GameObject go)
    {
        if (!isPropsStartDrag)
        {
            return;
        }

        if (go != null)
        {
            bool flag = false;

            //this is item
            bool flag_0 = go.transform.parent.parent.parent.name.Equals("props") && !go.name.Equals("meng");
            // this is grid
            bool flag_1 = go.transform.parent.parent.name.Equals("props");

            if (flag_0 || flag_1)
            {
                flag = true;
            }

            if (flag)
            {
                Transform temp = null;

                if (flag_0)
                {
                    temp = go.transform.parent;
                }
                else if (flag_1)
                {
                    temp = go.transform;
                }

                //swap
                int siblingIndex = temp.GetSiblingIndex();
                // The exchange happens only when the target slot's StoreItemTypes entry is
                // nonzero; otherwise the image just returns to its slot.
                int id_temp = StoreItemTypes[siblingIndex];
                if (id_temp != 0)
                {
                    string tempName = dragging_Props_Parent.name;

                    Sprite tempSprite = dragging_Props_Item.GetComponent<Image>().sprite;

                    string tempNum = dragging_Props_Item.Find("num").GetComponent<Text>().text;


                    dragging_Props_Parent.name = temp.name;

                    dragging_Props_Item.GetComponent<Image>().sprite = temp.Find("tu").GetComponent<Image>().sprite;

                    dragging_Props_Item.Find("num").GetComponent<Text>().text = temp.Find("tu/num").GetComponent<Text>().text;



                    temp.name = tempName;

                    temp.Find("tu").GetComponent<Image>().sprite = tempSprite;

                    temp.Find("tu/num").GetComponent<Text>().text = tempNum;

                    int cur_siblingIndex = dragging_Props_Parent.GetSiblingIndex();
                    int next_siblingIndex = temp.GetSiblingIndex();
                    SwapPropsBottomAndTop(next_siblingIndex, cur_siblingIndex);
                }
            }
        }

        RecoveryPropsDrag();
    }

    /// <summary>
    /// Puts the dragged image back under its slot at the recorded index and position, restores
    /// raycasts and the count, and clears the drag state. Without an active drag it does nothing,
    /// which is why OnDisable can call it unconditionally.
    /// </summary>
    void RecoveryPropsDrag()
    {
        if (!isPropsStartDrag)
        {
            return;
        }

        dragging_Props_Item.SetParent(dragging_Props_Parent);
        dragging_Props_Item.SetSiblingIndex(dragging_index);
        dragging_Props_Item.localPosition = dragging_origin_localPosition;
        dragging_Props_Item.GetComponent<Image>().raycastTarget = true;
        dragging_Props_Item.Find("num").gameObject.SetActive(true);

        isPropsStartDrag = false;

        dragging_origin_localPosition = Vector3.zero;
        dragging_index = 0;
        dragging_Props_Item = null;
        dragging_Props_Parent = null;
    }

    // 交换底部和上部 道具的位置
    private void SwapPropsBottomAndTop(int bottomIndex, int topIndex)
    {
        // Refuses with a logged error when either slot holds id 0; otherwise exchanges the two
        // entries.
        int id_bottom = StoreItemTypes[bottomIndex];
        if (id_bottom == 0)
        {
            Debug.LogErrorFormat("id_bottom is zero,bottomIndex:{0},topIndex:{1}", bottomIndex, topIndex);
            return;
        }
        int id_top = StoreItemTypes[topIndex];
        if (id_top == 0)
        {
            Debug.LogErrorFormat("id_top is zero,bottomIndex:{0},topIndex:{1}", bottomIndex, topIndex);
            return;
        }
        StoreItemTypes[topIndex] = id_bottom;
        StoreItemTypes[bottomIndex] = id_top;
    }

    /// <summary>
    /// Bar state: -1 before the first InitProps after a disable, 0 hidden, 1 shown.
    /// </summary>
    float propsTargetScale = -1f;
    float propsColdTime = 2f;

    /// <summary>
    /// Flips between hidden and shown and swaps the arrow sprite; from -1 the formula gives 0.
    /// Backdrop raycasts follow the shown state as in InitProps.
    /// </summary>
    void OnToggleProps(GameObject go)
    {
        propsTargetScale = (propsTargetScale + 1) % 2;
        bool show = propsTargetScale == 1;
        props_bottom.parent.GetComponent<Image>().raycastTarget = show;
        Image img = props_bottom.Find("showbtn").GetComponent<Image>();
        if (show)
        {
            img.sprite = Resources.Load<Sprite>("Sprites/按钮_箭头_02");
        }
        else
        {
            img.sprite = Resources.Load<Sprite>("Sprites/按钮_箭头_01");
        }
    }

    void OnCloseProps(GameObject go)
    {
        OnToggleProps(null);
    }

    /// <summary>
    /// The slot's name is the item id string written by FlushProps; using the item is left to the
    /// Use_Click_Props listener, and the bar refreshes afterwards on Use_One_Props.
    /// </summary>
    void OnClickBottomProps(GameObject go)
    {
        string name = go.transform.parent.name;
        print("On Click:" + name);
        EventKit.Broadcast("Use_Click_Props", name);
    }

    void OnListenerUsePropsById(int id)
    {
        FlushProps();
    }
    #endregion

    #region 战斗
    /// <summary>
    /// The enemy's RoleID becomes the key, so the 90000 boss split in DisplaySkillsAndEnemyInfo
    /// applies.
    /// </summary>
    void OnStartBattle(Sydavo.Role.RoleController role)
    {
        int role_id = role.RoleID;
        DisplaySkillsAndEnemyInfo(role_id.ToString(), true);
    }

    /// <summary>
    /// Current life is truncated for the text and divided by the table maximum for the bar: 45.6 of
    /// 120 shows 45/120 and fills 0.38.
    /// </summary>
    void OnMonsterHited(string key, double curlife)
    {
        MonsterStruct mt = Parser.GetMonster(key);
        Transform node_life = escape.parent.Find("enemy/life/life");

        node_life.Find("lifenum").GetComponent<Text>().text = string.Format("{0}/{1}", (int)curlife, (mt.health).ToString());
        float progress = (float)(curlife / mt.health);

        node_life.Find("tiao").GetComponent<Image>().fillAmount = progress;
    }

    /// <summary>
    /// Opens the popup by enabling backdrop raycasts and scaling its background to one, then fills
    /// it from the boss or monster table with the same 90000 split as the battle panel. Unlike that
    /// panel it also shows gold and experience, lists all eight element values even when zero, and
    /// loads the weakness icon from Resources.
    /// </summary>
    void OnViewMonsterInfo(string key)
    {
        enemyInfo.GetComponent<Image>().raycastTarget = true;
        Transform bg = enemyInfo.Find("bg");
        Transform attr = bg.Find("shuxing");

        bg.localScale = Vector3.one;
        int mon_id = int.Parse(key);
        string name;
        string gold;
        string exp;
        string attack;
        string speed;
        string life;
        string armor;
        string fire;
        string fireres;
        string cold;
        string coldres;
        string lightning;
        string lightningres;
        string poison;
        string poisonres;
        Sprite weak_sprite = null;

        if (mon_id > 90000)
        {
            // boss
            BossStruct boss = Parser.GetBoss(key);
            name = boss.name;
            gold = boss.gold.ToString();
            exp = boss.exp.ToString();
            attack = string.Format("{0}-{1}", boss.attack[0], boss.attack[1]);
            // Tested in a different order from the monster branch, but the buckets are the same:
            // above 1.25, at most 1, and the range between.
            if (boss.speed > 1.25)
            {
                speed = "慢速";
            }
            else if (boss.speed <= 1)
            {
                speed = "快速";
            }
            else
            {
                speed = "中速";
            }
            life = boss.health.ToString();
            armor = boss.armor.ToString();
            fire = boss.fire.ToString();
            fireres = boss.fireres.ToString();
            cold = boss.cold.ToString();
            coldres = boss.coldres.ToString();
            lightning = boss.lightning.ToString();
            lightningres = boss.lightningres.ToString();
            poison = boss.poison.ToString();
            poisonres = boss.poisonres.ToString();
            switch (boss.weakness)
            {
                case 1:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_火_03");
                    break;
                case 2:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_冰_03");
                    break;
                case 3:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_电_03");
                    break;
                case 4:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_毒_03");
                    break;
            }

        }
        else
        {
            // monster
            MonsterStruct monster = Parser.GetMonster(key);
            name = monster.name;
            gold = monster.gold.ToString();
            exp = monster.exp.ToString();
            attack = string.Format("{0}-{1}", monster.attack[0], monster.attack[1]);
            if (monster.speed <= 1)
            {
                speed = "快速";
            }
            else if (monster.speed <= 1.25)
            {
                speed = "中速";
            }
            else
            {
                speed = "慢速";
            }
            life = monster.health.ToString();
            armor = monster.armor.ToString();
            fire = monster.fire.ToString();
            fireres = monster.fireres.ToString();
            cold = monster.cold.ToString();
            coldres = monster.coldres.ToString();
            lightning = monster.lightning.ToString();
            lightningres = monster.lightningres.ToString();
            poison = monster.poison.ToString();
            poisonres = monster.poisonres.ToString();
            switch (monster.weakness)
            {
                case 1:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_火_03");
                    break;
                case 2:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_冰_03");
                    break;
                case 3:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_电_03");
                    break;
                case 4:
                    weak_sprite = Resources.Load<Sprite>("Sprites/图标_毒_03");
                    break;
            }           
        }
        bg.Find("namebg/name").GetComponent<Text>().SetTextContent(name);
        bg.Find("gold/num").GetComponent<Text>().text = gold;
        bg.Find("exp/num").GetComponent<Text>().text = exp;
        bg.Find("attack").GetComponent<Text>().SetTextContent("攻击");
        bg.Find("attack/num").GetComponent<Text>().text = attack;
        bg.Find("speed").GetComponent<Text>().SetTextContent(speed);
        bg.Find("life").GetComponent<Text>().SetTextContent("生命");
        bg.Find("life/num").GetComponent<Text>().text = life;
        bg.Find("armor").GetComponent<Text>().SetTextContent("护甲");
        bg.Find("armor/num").GetComponent<Text>().text = armor;

        // Attribute rows 0 to 7 take fire, fire resistance, cold, cold resistance, lightning,
        // lightning resistance, poison and poison resistance in that order; any further rows are
        // left as they are.
        for (int i = 0; i < attr.childCount; i++)
        {
            Text num = attr.GetChild(i).Find("num").GetComponent<Text>();
            
            switch (i)
            {
                case 0:
                    num.text = fire.ToString();
                    break;
                case 1:
                    num.text = fireres.ToString();
                    break;
                case 2:
                    num.text = cold.ToString();
                    break;
                case 3:
                    num.text = coldres.ToString();
                    break;
                case 4:
                    num.text = lightning.ToString();
                    break;
                case 5:
                    num.text = lightningres.ToString();
                    break;
                case 6:
                    num.text = poison.ToString();
                    break;
                case 7:
                    num.text = poisonres.ToString();
                    break;
            }
        }

        if(weak_sprite == null)
        {
            bg.Find("weak/tu").gameObject.SetActive(false);
            bg.Find("weak/line").gameObject.SetActive(true);
        }
        else
        {
            bg.Find("weak/line").gameObject.SetActive(false);
            bg.Find("weak/tu").gameObject.SetActive(true);
            bg.Find("weak/tu").GetComponent<Image>().sprite = weak_sprite;
        }
    }

    /// <summary>
    /// Hides the battle group first in every case. Flag 1 restores the enemy's health to its table
    /// value; flag 0 is a win and grants regeneration, a drop, gold and experience; any other flag
    /// is logged and ignored.
    /// </summary>
    void OnBattleEnd(Sydavo.Role.RoleBattle rb, int flag, int dir)
    {
        DisplaySkillsAndEnemyInfo(string.Empty, false);
        if (flag == 1)
        {
            switch (rb.roleCtr.roleType)
            {
                case Sydavo.Role.RoleType.Monster:
                    rb.health = (rb.monster).health;
                    break;
                case Sydavo.Role.RoleType.Boss:
                    rb.health = (rb.boss).health;
                    break;
            }
        }
        else
        {
            if (flag != 0)
            {
                Debug.LogError("flag is error,flag:" + flag);
                return;
            }

            // success

            // 加血加蓝       
            OnHandleRecoveryLifeAndMana(rb.transform.position, dir);

            // Drop tables are keyed by the floor rounded up to groups of five: floor 12 gives
            // ceil(2.4) = 3. A missing monster or table logs and returns before any drop or
            // reward.
            GameData gameData = GameData.Instance();
            RoleData roleData = gameData.Data;
            string key = rb.roleCtr.RoleID.ToString();
            switch (rb.roleCtr.roleType)
            {
                case Sydavo.Role.RoleType.Monster:
                    MonsterStruct monster = Parser.GetMonster(key);
                    if (monster == null)
                    {
                        Debug.LogError("ms is null,key:" + key);
                        return;
                    }
                    int idx = Mathf.CeilToInt(gameData.Floor / 5f);
                    DropStruct ds = Parser.GetDrop(idx.ToString());
                    if (ds == null)
                    {
                        Debug.LogErrorFormat("ds is error,idx:{0},floor:{1}", idx, gameData.Floor);
                        return;
                    }

                    // 普通怪       
                    // monster drop          
                    if (monster.elite == 0)
                    {
                        // For monsters with elite 0, elitemon[0] is the equipment pool and
                        // elitemon[1] the quality weights, copied so the changes below leave the
                        // parsed table alone. Luck, the treasure potion (10) and the skill (15)
                        // are each subtracted from the weight at QUALITY.HIGH.
                        List<List<int>> elitemon = ds.elitemon;
                        // equipment              
                        List<int> num = new List<int>(elitemon[1]);
                        num[(int)QUALITY.HIGH] -= (int)roleData.Luck;
                        if (gameData.treasurePotion)
                        {
                            // 提升了10%的极品几率
                            num[(int)QUALITY.HIGH] -= 10;
                        }
                        if (roleData.IsSkillOnRole((int)SKILL_ID.BEST_QUALITY_UP))
                        {
                            // 天佑
                            num[(int)QUALITY.HIGH] -= 15;
                        }
                        if (num[(int)QUALITY.HIGH] < 0)
                        {
                            Debug.LogError("error,num:" + num[(int)QUALITY.HIGH]);
                        }
                        // Weighted pick: a point in [0, sum) is compared with running totals, and
                        // the first total above it selects index + 1. Weights [50, 30, 20] with
                        // point 65 pass 50, stop at 80 and give quality 2. If all weights are 0,
                        // nothing is picked and quality stays 0.
                        int quality = 0;
                        int sum = 0;
                        foreach (int i in num)
                        {
                            sum += i;
                        }
                        // 随机一个数[ 0, sum ) 积分
                        int point = UnityEngine.Random.Range(0, sum);
                        sum = 0;
                        for (int i = 0; i < num.Count; i++)
                        {
                            sum += num[i];
                            // 选中了该品级j
                            if (point < sum)
                            {
                                quality = i + 1;
                                break;
                            }
                        }
                        // Equipment of the chosen quality is drawn uniformly from the pool; no
                        // match logs and returns, which also skips the gold and experience award
                        // below.
                        EquipmentStructs ess = Parser.GetEquipments();
                        List<EquipmentStruct> es = ess.GetEquipsByVals(elitemon[0],
                            (ee) => { return ee.quality == quality; });
                        if (es.Count <= 0)
                        {
                            Debug.LogError("es is empty,quality:" + quality);
                            return;
                        }
                        // 选中了该物品
                        EquipmentStruct drop_equip = es[UnityEngine.Random.Range(0, es.Count)];

                        // When AddToBag fails, the bag-full dialog shows instead of the pickup
                        // tip.
                        bool flag1 = gameData.AddToBag(drop_equip.key);

                        if (!flag1)
                        {
                            DisplayBagFull(true);
                        }
                        else
                        {
                            Vector3 pos = rb.transform.position;
                            OnHandleKillMonster(pos, drop_equip.key);
                        }
                    }
                    else
                    {
                        // 精英怪或者英雄
                        List<int> mondrops = ds.mondrop[0];
                        // For other monsters, mondrop[0] weighs three outcomes with the same
                        // running-total pick: 1 equipment, 2 a consumable from mondrop[3], 3 the
                        // monster's material. If these weights sum to 0, no case matches and
                        // nothing drops, though gold and experience are still granted.
                        int sumup = 0;
                        foreach (var item in mondrops)
                        {
                            sumup += item;
                        }
                        int sumup_point = UnityEngine.Random.Range(0, sumup);
                        int sumup_target = 0;
                        sumup = 0;
                        for (int i = 0; i < mondrops.Count; i++)
                        {
                            sumup += mondrops[i];
                            if (sumup_point < sumup)
                            {
                                sumup_target = i + 1;
                                break;
                            }
                        }
                        switch (sumup_target)
                        {
                            // 掉落装备
                            case 1:
                                // Equipment on this path uses mondrop[2] as quality weights and
                                // mondrop[1] as the pool, with no luck, potion or skill
                                // adjustment.
                                int quality = 0;
                                List<int> num = ds.mondrop[2];
                                int sum = 0;
                                foreach (int i in num)
                                {
                                    sum += i;
                                }
                                // 随机一个数[ 0, sum ) 积分
                                int point = UnityEngine.Random.Range(0, sum);
                                sum = 0;
                                for (int i = 0; i < num.Count; i++)
                                {
                                    sum += num[i];
                                    // 选中了该品级j
                                    if (point < sum)
                                    {
                                        quality = i + 1;
                                        break;
                                    }
                                }
                                EquipmentStructs ess = Parser.GetEquipments();
                                List<EquipmentStruct> es = ess.GetEquipsByVals(ds.mondrop[1],
                                    (ee) => { return ee.quality == quality; });
                                if (es.Count <= 0)
                                {
                                    Debug.LogError("error,quality:" + quality);
                                    return;
                                }
                                // 选中了该物品
                                EquipmentStruct drop_equip = es[UnityEngine.Random.Range(0, es.Count)];

                                bool flag1 = gameData.AddToBag(drop_equip.key);

                                if (!flag1)
                                {
                                    DisplayBagFull(true);
                                }
                                else
                                {
                                    Vector3 pos = rb.transform.position;
                                    OnHandleKillMonster(pos, drop_equip.key);
                                }
                                break;
                            // 掉落道具
                            case 2:
                                List<int> props = ds.mondrop[3];
                                int key_pr = props[UnityEngine.Random.Range(0, props.Count)];

                                bool flag2 = gameData.AddToBag(key_pr);

                                if (!flag2)
                                {
                                    DisplayBagFull(true);
                                }
                                else
                                {
                                    Vector3 pos = rb.transform.position;
                                    OnHandleKillMonster(pos, key_pr);
                                }

                                break;
                            // 掉落材料
                            case 3:
                                int material = monster.material;

                                bool flag3 = gameData.AddToBag(material);

                                if (!flag3)
                                {
                                    DisplayBagFull(true);
                                }
                                else
                                {
                                    Vector3 pos = rb.transform.position;
                                    OnHandleKillMonster(pos, material);
                                }
                                break;
                        }
                    }
                    // Reached after every monster drop path that does not return early.
                    GetGoldAndExp(monster, rb.target.transform);
                    break;
                // boss
                case Sydavo.Role.RoleType.Boss:

                    BossStruct boss = Parser.GetBoss(key);
                    if (boss == null)
                    {
                        Debug.LogError("bs is null,key:" + key);
                        return;
                    }

                    // boss drop          
                    {
                        // Bosses use their own drop list: drop[0] is the equipment pool and
                        // drop[1] the quality weights, with the same copy, adjustments and
                        // weighted pick as the elite-0 monster path.
                        List<List<int>> drop = boss.drop;
                        List<int> num = new List<int>(drop[1]);
                        num[(int)QUALITY.HIGH] -= (int)roleData.Luck;
                        if (gameData.treasurePotion)
                        {
                            // 提升了10%的极品几率
                            num[(int)QUALITY.HIGH] -= 10;
                        }
                        if (roleData.IsSkillOnRole((int)SKILL_ID.BEST_QUALITY_UP))
                        {
                            // 天佑
                            num[(int)QUALITY.HIGH] -= 15;
                        }
                        if (num[(int)QUALITY.HIGH] < 0)
                        {
                            Debug.LogError("error,num:" + num[(int)QUALITY.HIGH]);
                        }
                        int quality = 0;
                        int sum = 0;
                        foreach (int i in num)
                        {
                            sum += i;
                        }
                        // 随机一个数[ 0, sum ) 积分
                        int point = UnityEngine.Random.Range(0, sum);
                        sum = 0;
                        for (int i = 0; i < num.Count; i++)
                        {
                            sum += num[i];
                            // 选中了该品级j
                            if (point < sum)
                            {
                                quality = i + 1;
                                break;
                            }
                        }
                        EquipmentStructs ess = Parser.GetEquipments();
                        List<EquipmentStruct> es = ess.GetEquipsByVals(drop[0],
                            (ee) => { return ee.quality == quality; });
                        if (es.Count <= 0)
                        {
                            Debug.LogError("es is empty,quality:" + quality);
                            return;
                        }
                        // 选中了该物品
                        EquipmentStruct drop_equip = es[UnityEngine.Random.Range(0, es.Count)];

                        bool flag1 = gameData.AddToBag(drop_equip.key);

                        if (!flag1)
                        {
                            DisplayBagFull(true);
                        }
                        else
                        {
                            Vector3 pos = rb.transform.position;
                            OnHandleKillBoss(pos, drop_equip.key);
                        }
                    }

                    // Bosses use the overload with the smaller per-point equipment bonus.
                    GetGoldAndExp(boss, rb.target.transform);
                    break;
            }
        }
    }

    /// <summary>
    /// Escaping hides the battle group the same way a finished battle does.
    /// </summary>
    void OnHandleEscape()
    {
        DisplaySkillsAndEnemyInfo(string.Empty, false);

    }

    /// <summary>
    /// The pressed slot's name is the skill key. With too little mana for cost[0] nothing happens;
    /// otherwise the skill is broadcast and every visible slot enters the two-second cooldown. Mana
    /// is not deducted here.
    /// </summary>
    void OnReleaseSkill(GameObject go)
    {
        string name = go.transform.parent.name;
        SkillStruct skill = Parser.GetSkill(name);
        bool enoughCost = true;
        if (skill.cost.Count > 0)
        {
            double cost = skill.cost[0];
            RoleData roleData = GameData.Instance().Data;
            if (cost > roleData.CurMana)
            {
                enoughCost = false;
            }
        }
        if (!enoughCost)
        {
            return;
        }
        EventKit.Broadcast("Battle_Skill_Trigger", name);
        StartCoroutine(HandleSkillCold());
    }

    /// <summary>
    /// Shows a mask on each visible slot and drains it from 1 to 0 over two seconds with DOTween;
    /// after the same wait it hides the masks and calls SetBattleSkill so graying reflects mana
    /// spent on the skill.
    /// </summary>
    IEnumerator HandleSkillCold()
    {
        Transform skills = escape.Find("skills");
        foreach (Transform item in skills)
        {
            if (item.gameObject.activeSelf)
            {
                Transform meng = item.Find("meng");
                meng.gameObject.SetActive(true);
                Image mengImage = meng.GetComponent<Image>();
                mengImage.fillAmount = 1f;
                mengImage.DOFillAmount(0f, 2f);
            }
        }

        yield return new WaitForSeconds(2f);

        foreach (Transform item in skills)
        {
            if (item.gameObject.activeSelf)
            {
                Transform meng = item.Find("meng");
                meng.gameObject.SetActive(false);
                Image mengImage = meng.GetComponent<Image>();
                mengImage.fillAmount = 1f;
            }
        }

        SetBattleSkill();
    }

    /// <summary>
    /// flag 1:金币
    /// </summary>
    void OnHandlePickUpDropItem(int flag, double v)
    {
        // Only flag 1 is handled. Floors above 10000 log and return without gold. The amount is
        // doubled when equipment 1831 is on the role, multiplied by 1.3 with the gold potion, then
        // truncated: 7 becomes 14, then 18.2, then 18.
        if (flag == 1)
        {
            GameData gameData = GameData.Instance();
            RoleData roleData = gameData.Data;
            if (gameData.Floor > 10000)
            {
                Debug.LogError("boss关卡");
                return;
            }

            int equipSkillId = 1831;
            if (roleData.IsEquipOnRole(equipSkillId))
            {
                v *= 2;
            }
            if (gameData.goldPotion)
            {
                // 30%
                v = v * 1.3;
            }
            int addMoney = (int)v;
            gameData.AddGold(addMoney);

            // The tip starts 40 units above goldexpTr, rises 25 more over half a second and goes
            // back to the pool.
            GameObject dropGo = ObjectPool.Instance.Spawn("goldexp");
            Transform dropTr = dropGo.transform;
            dropTr.SetParent(goldexpTr);
            dropTr.localScale = Vector3.one;
            dropTr.localPosition = new Vector3(0, 40, 0);
            dropTr.GetComponent<Image>().sprite = gold_sprite;
            dropTr.Find("num").GetComponent<Text>().text = string.Format("+{0}", addMoney);
            dropTr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
            {
                ObjectPool.Instance.Recovery("goldexp", dropGo);
            });
        }
    }

    /// <summary>
    /// Numbers appear over the attacker's target, converted to UI space. Magic damage takes
    /// precedence over plain harm, so at most one of the two shows; element damage is shown in
    /// addition after 0.2 seconds. Values round up: 12.1 shows 13.
    /// </summary>
    void DisplayHurtLifeNum(Sydavo.Role.HitInfo info)
    {
        Vector3 pos = info.attacker.target.transform.position;
        pos = GetGUIPositonByBattlePosition(pos);
        if (info.magic > 0)
        {
            // 发生元素伤害
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.position = pos;
            string num = Mathf.CeilToInt((float)info.magic).ToString();
            tr.GetComponent<Text>().text = string.Format("<color=#FF6E00FF>-{0}</color>", num);
            tr.GetComponent<DropTween>().Drop(info.dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
        else if (info.harm > 0)
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.position = pos;
            string num = Mathf.CeilToInt((float)info.harm).ToString();
            Text numText = tr.GetComponent<Text>();
            // Hero hits are colored by whether they were critical; monster and boss hits share one
            // color.
            switch (info.attacker.roleCtr.roleType)
            {
                case Sydavo.Role.RoleType.Hero:
                    if (info.isCritical)
                    {
                        numText.text = string.Format("<color=#FFF600FF>-{0}</color>", num);
                    }
                    else
                    {
                        numText.text = string.Format("<color=white>-{0}</color>", num);
                    }
                    break;
                case Sydavo.Role.RoleType.Monster:
                case Sydavo.Role.RoleType.Boss:
                    numText.text = string.Format("<color=#FF4345FF>-{0}</color>", num);
                    break;
            }
            tr.GetComponent<DropTween>().Drop(info.dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
        if (info.elements > 0)
        {
            DOVirtual.DelayedCall(0.2f, () =>
            {
                GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
                Transform tr = go.transform;
                tr.SetParent(lifeNumTr);
                tr.localScale = Vector3.one;
                tr.position = pos;
                string num = Mathf.CeilToInt((float)info.elements).ToString();
                Text numText = tr.GetComponent<Text>();
                numText.text = string.Format("<color=#DC7DFFFF>-{0}</color>", num);
                tr.GetComponent<DropTween>().Drop(info.dir, (g) =>
                {
                    ObjectPool.Instance.Recovery("roleHitNum", go);
                });
            });
        }
    }

    /// <summary>
    /// Damage over time on the hero rounds to the nearest integer instead of up.
    /// </summary>
    void DisplayHurtPerSecondOnHero(double hurt, Vector3 pos, int dir)
    {
        pos = GetGUIPositonByBattlePosition(pos);
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.position = pos;
            string num = Mathf.RoundToInt((float)hurt).ToString();
            Text numText = tr.GetComponent<Text>();
            numText.text = string.Format("<color=#DC7DFFFF>-{0}</color>", num);
            tr.GetComponent<DropTween>().Drop(dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
    }

    /// <summary>
    /// Projects a battle-world point to the screen with the battle camera, taken from Camera.main
    /// on first use, then back out through the GUI camera, giving the UI-space point over the
    /// object.
    /// </summary>
    Vector3 GetGUIPositonByBattlePosition(Vector3 pos)
    {
        if (battleCamera == null)
        {
            battleCamera = Camera.main;
        }
        Vector3 v3 = battleCamera.WorldToScreenPoint(pos);
        Vector3 guiPos = guiCamera.ScreenToWorldPoint(v3);
        return guiPos;
    }

    /// <summary>
    /// Applies one regeneration tick after a win; equipment 2629 doubles life regeneration. A popup
    /// appears only for amounts of at least 1, truncated, offset (-15, 30) for dir 0, (20, 30) for
    /// dir 1, the origin otherwise; the mana popup follows 0.2 seconds later so the two do not
    /// overlap.
    /// </summary>
    void OnHandleRecoveryLifeAndMana(Vector3 pos, int dir)
    {
        pos = GetGUIPositonByBattlePosition(pos);
        Vector3 add = Vector3.zero;
        if (dir == 0)
        {
            add = new Vector3(-15f, 30f, 0);
        }
        else if (dir == 1)
        {
            add = new Vector3(20f, 30f, 0);
        }

        RoleData roleData = GameData.Instance().Data;
        double lifeRegen = roleData.LifeRegen;
        double manaRegen = roleData.ManaRegen;

        // 装备加成 生命回复加成
        int equipSkillId = 2629;
        if (roleData.IsEquipOnRole(equipSkillId))
        {
            // 装备提供了100%的额外加成
            lifeRegen *= 2;
        }

        roleData.ChangeLife(lifeRegen);
        roleData.ChangeMana(manaRegen);
        if (lifeRegen >= 1)
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.localPosition = add;
            string num = ((int)lifeRegen).ToString();
            tr.GetComponent<Text>().text = string.Format("<color=#33FF41FF>+{0}</color>", num);
            tr.GetComponent<DropTween>().Drop(dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }

        if (manaRegen >= 1)
        {
            DOVirtual.DelayedCall(0.2f, () =>
            {
                GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
                Transform tr = go.transform;
                tr.SetParent(lifeNumTr);
                tr.localScale = Vector3.one;
                tr.localPosition = add;
                string num = ((int)manaRegen).ToString();
                tr.GetComponent<Text>().text = string.Format("<color=#56D9FFFF>+{0}</color>", num);
                tr.GetComponent<DropTween>().Drop(dir, (g) =>
                {
                    ObjectPool.Instance.Recovery("roleHitNum", go);
                });
            });
        }
    }
    void GetGoldAndExp(MonsterStruct ms, Transform role)
    {
        GameData gameData = GameData.Instance();
        int addGold = ms.gold + (int)gameData.Data.ExtraGold;
        int addExp = ms.exp + (int)gameData.Data.ExtraExp;
        // 装备金币加成
        double sumGoldP = 0;
        // 装备经验加成
        double sumExpP = 0;
        // Gold and experience are the table value plus the role's flat extras, scaled by 1 plus
        // summed percentages: 1% per point of AttrDir key 14 for gold and key 15 for experience,
        // plus 30% for each active potion. Example: 20 gold, no extra, key 14 at 10 and the gold
        // potion give 20 × 1.4 = 28. Results are truncated.
        foreach (KeyValuePair<int, int> kvp in gameData.Data.AttrDir)
        {
            if (kvp.Key == 14)
            {
                // 装备金币的额外加成
                sumGoldP += 0.01 * kvp.Value;
            }
            else if (kvp.Key == 15)
            {
                // 装备经验的额外加成
                sumExpP += 0.01 * kvp.Value;
            }
        }

        if (gameData.goldPotion)
        {
            sumGoldP += 0.30;
        }
        if (gameData.expPotion)
        {
            sumExpP += 0.30;
        }

        addGold = (int)(addGold * (1 + sumGoldP));
        addExp = (int)(addExp * (1 + sumExpP));
        GameData.Instance().AddGold(addGold);
        GameData.Instance().AddExp(addExp);

        GoldAndExpTip(addGold, addExp);
    }

    void GetGoldAndExp(BossStruct bs, Transform role)
    {
        GameData gameData = GameData.Instance();
        int addGold = bs.gold + (int)gameData.Data.ExtraGold;
        int addExp = bs.exp + (int)gameData.Data.ExtraExp;

        double sumGoldP = 0;
        // 装备经验加成
        double sumExpP = 0;
        // Same formula as for monsters, but each AttrDir point counts 0.3%: 100 gold with key 14
        // at 10 gives 100 × 1.03 = 103.
        foreach (KeyValuePair<int, int> kvp in gameData.Data.AttrDir)
        {
            if (kvp.Key == 14)
            {
                // 装备金币的额外加成
                sumGoldP += 0.003 * kvp.Value;
            }
            else if (kvp.Key == 15)
            {
                // 装备经验的额外加成
                sumExpP += 0.003 * kvp.Value;
            }
        }
        if (gameData.goldPotion)
        {
            sumGoldP += 0.30;
        }
        if (gameData.expPotion)
        {
            sumExpP += 0.30;
        }

        addGold = (int)(addGold * (1 + sumGoldP));
        addExp = (int)(addExp * (1 + sumExpP));
        GameData.Instance().AddGold(addGold);
        GameData.Instance().AddExp(addExp);

        GoldAndExpTip(addGold, addExp);
    }

    /// <summary>
    /// Zero or negative amounts show no tip; the experience tip starts 0.3 seconds after the gold
    /// tip so they read in turn.
    /// </summary>
    void GoldAndExpTip(int gold, int exp)
    {
        if (gold > 0)
        {
            GameObject goldTipGo = ObjectPool.Instance.Spawn("goldexp");
            Transform goldTipTr = goldTipGo.transform;
            goldTipTr.SetParent(goldexpTr);
            goldTipTr.localScale = Vector3.one;
            goldTipTr.localPosition = new Vector3(0, 40, 0);
            goldTipTr.GetComponent<Image>().sprite = gold_sprite;
            goldTipTr.Find("num").GetComponent<Text>().text = string.Format("+{0}", gold);
            goldTipTr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
            {
                ObjectPool.Instance.Recovery("goldexp", goldTipGo);
            });
        }
        if (exp > 0)
        {
            GameObject expTipGo = ObjectPool.Instance.Spawn("goldexp");
            Transform expTipTr = expTipGo.transform;
            expTipTr.SetParent(goldexpTr);
            expTipTr.localScale = Vector3.one;
            expTipTr.localPosition = new Vector3(0, 40, 0);
            expTipTr.GetComponent<Image>().sprite = exp_sprite;
            expTipTr.Find("num").GetComponent<Text>().text = string.Format("+{0}", exp);
            expTipTr.DOLocalMoveY(25, 0.5f).SetRelative().SetDelay(0.3f).OnComplete(() =>
            {
                ObjectPool.Instance.Recovery("goldexp", expTipGo);
            });
        }
    }

    /// <summary>
    /// Refreshes the mana bar, and in battle when mana rose, restores color to skills whose first
    /// cost was just reached; mana before the change is CurMana minus add. Cost 20 with mana now 25
    /// after +10 means 15 before, so the skill is ungrayed. Slot indices follow SetBattleSkill's
    /// mode-1 packing; graying after spending waits for SetBattleSkill.
    /// </summary>
    void OnHandleManaChange(double add)
    {
        FlushManaShow();

        bool inBattle = escape.parent.gameObject.activeSelf;
        if (inBattle && add > 0)
        {
            RoleData rd = GameData.Instance().Data;
            List<int> skills = rd.Skills.ActiveSkills;
            Transform grid_skills = escape.Find("skills");
            int targetIndex = 0;
            for (int i = 0; i < skills.Count; i++)
            {
                int skillKey = skills[i];
                if (skillKey != 0)
                {
                    // 解锁了技能
                    SkillStruct ss = Parser.GetSkill(skillKey.ToString());
                    if (ss.mode == 1)
                    {
                        if (ss.cost.Count > 0)
                        {
                            double skillCost = ss.cost[0];
                            double curMana = rd.CurMana - add;
                            if (curMana < skillCost && rd.CurMana >= skillCost)
                            {
                                // 可以释放技能
                                Transform skillTr = grid_skills.GetChild(targetIndex);
                                Transform btn = skillTr.Find("skill");
                                btn.gameObject.GrayUIImage(false, true);
                            }
                        }
                        targetIndex++;
                    }
                }
            }
        }
    }

    void OnHandleLifeChange(double add)
    {
        FlushLifeShow();
    }

    /// <summary>
    /// Floor 10005 sends the hero back with exit code 1 instead of offering the next-level dialog.
    /// </summary>
    void OnHandleNextLevelTip()
    {
        GameData gameData = GameData.Instance();
        if (gameData.Floor == 10005)
        {
            EventKit.Broadcast("hero exit", 1);
        }
        else
        {
            DisplayNextLevelTip(true);
        }
    }

    void DisplayNextLevelTip(bool flag)
    {
        nextleveltipTr.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Buttons are told apart by object name: next broadcasts next level and closes the dialog,
    /// exit only closes it.
    /// </summary>
    void OnNextLevelBtn(GameObject go)
    {
        SoundManager.PlayCommonUI();
        if (go.name.Equals("next"))
        {
            EventKit.Broadcast("next level");
            DisplayNextLevelTip(false);
        }
        else if (go.name.Equals("exit"))
        {
            DisplayNextLevelTip(false);
        }
    }

    /// <summary>
    /// Ids 31 to 99 rebuild the consumable bar before the tip shows; the jar and statue handlers
    /// work the same way.
    /// </summary>
    void OnHandleOpenBox(Vector3 pos, int id)
    {
        // 道具
        if (id >= 31 && id < 100)
        {
            UpdatePropsByAddId(id);
        }
        ShowItemTip(pos, id);
    }

    void OnHandleOpenJar(Vector3 pos, int id)
    {
        // 道具
        if (id >= 31 && id < 100)
        {
            UpdatePropsByAddId(id);
        }
        ShowItemTip(pos, id);
    }

    void OnHandleOpenStatue(Vector3 pos, int id)
    {
        // 道具
        if (id >= 31 && id < 100)
        {
            UpdatePropsByAddId(id);
        }
        ShowItemTip(pos, id);
    }

    /// <summary>
    /// Kill drops lift the tip half a world unit above the enemy before conversion to UI space.
    /// </summary>
    void OnHandleKillMonster(Vector3 pos, int id)
    {
        // 道具
        if (id >= 31 && id < 100)
        {
            UpdatePropsByAddId(id);
        }

        pos += new Vector3(0, 0.5f, 0);
        ShowItemTip(pos, id);
    }

    void OnHandleKillBoss(Vector3 pos, int id)
    {
        // 道具
        if (id >= 31 && id < 100)
        {
            UpdatePropsByAddId(id);
        }

        pos += new Vector3(0, 0.5f, 0);
        ShowItemTip(pos, id);
    }

    /// <summary>
    /// Nothing is shown for an id with no sprite. Otherwise a pooled tip appears half a unit above
    /// the converted point, scales 1 to 0.8 to 1.2 to 1 in three 0.2-second steps and returns to
    /// the pool after the last; the award is also passed to AuxExPanel.
    /// </summary>
    void ShowItemTip(Vector3 pos, int id)
    {
        Sprite sprite = GameUtil.LoadSprite(id); 
        if (sprite != null)
        {
            Vector3 guiPos = GetGUIPositonByBattlePosition(pos) + new Vector3(0f, 0.5f, 0f);
            GameObject go = ObjectPool.Instance.Spawn("picktip");
            var tr = go.transform;
            tr.SetParent(this.transform);
            tr.GetComponent<Image>().sprite = sprite;
            tr.localScale = Vector3.one;
            tr.position = guiPos;
            tr.DOScale(0.8f, 0.2f).OnComplete(() =>
            {
                tr.DOScale(1.2f, 0.2f).OnComplete(() =>
                {
                    tr.DOScale(1f, 0.2f).OnComplete(() =>
                    {
                        ObjectPool.Instance.Recovery("picktip", go);
                    });
                });
            });

            AuxExPanel.me.ShowAward(id, sprite, 1);
        }
    }

    /// <summary>
    /// Cancel clears tempId and closes the dialog; ok opens the character panel and leaves the
    /// dialog up.
    /// </summary>
    void OnBagFullBtnClick(GameObject go)
    {
        if (go.name.Equals("cancel"))
        {
            GameData.Instance().tempId = 0;
            DisplayBagFull(false);
        }
        else if (go.name.Equals("ok"))
        {
            Panels.CreatePanel("Character");
        }
    }

    /// <summary>
    /// Exit broadcasts hero exit with 0 and opens the main panel. Revive needs 150 gems: with
    /// enough it spends them, closes the dialog and broadcasts Hero_Revive; otherwise it broadcasts
    /// Open_Charge and the dialog stays open.
    /// </summary>
    void OnHeroDieBtnClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        switch (go.name)
        {
            case "exit":
                EventKit.Broadcast("hero exit", 0);
                Panels.CreatePanel("Main");
                break;
            case "revive":
                {
                    int costGem = 150;
                    int curGem = GameData.Instance().Gem;
                    if (curGem >= costGem)
                    {
                        GameData.Instance().AddGem(-150);
                        DisplayHeroDieDialog(false);
                        EventKit.Broadcast("Hero_Revive");
                    }
                    else
                    {
                        EventKit.Broadcast("Open_Charge");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Each task-progress event redraws all three task rows from GameData.
    /// </summary>
    void OnHandleKillOneMonster(int id)
    {
        SetTaskContent();
    }

    void OnHandleOpenOneBox()
    {
        SetTaskContent();
    }

    void OnHandleOpenOneJar()
    {
        SetTaskContent();
    }

    void OnHandleOpenOneStatue()
    {
        SetTaskContent();
    }

    void OnHandleStrongOneEquipment(int id, int num)
    {
        SetTaskContent();
    }

    void OnHandleEnchantOne(int id)
    {
        SetTaskContent();
    }

    void OnHandleGoldChange(int add)
    {
        FlushGoldShow();
    }

    void OnHandleGemChange(int add)
    {
        FlushGemShow();
    }

    /// <summary>
    /// Boss health arrives with the boss id; the bar divides by the boss table's maximum, as
    /// OnMonsterHited does for monsters.
    /// </summary>
    void OnHandleBossLifeChange(int id, double health)
    {
        BossStruct bs = Parser.GetBoss(id.ToString());
        Transform node_life = escape.parent.Find("enemy/life/life");
        node_life.Find("lifenum").GetComponent<Text>().text = string.Format("{0}/{1}", (int)health, bs.health);
        float progress = (float)(health / bs.health);
        node_life.Find("tiao").GetComponent<Image>().fillAmount = progress;
    }

    void OnHandleLevelUp(int add)
    {
        FlushLevelShow();
    }

    void OnHandleExpChange()
    {
        FlushExpShow();
    }

    /// <summary>
    /// A new scene may cross the 10000 floor line, so the task panels are re-evaluated along with
    /// the floor text.
    /// </summary>
    void OnHandleEnterNewScene()
    {
        FlushSceneShow();
        InitTaskDisplay();
    }

    /// <summary>
    /// When shown on a floor up to 10000, the floor label is set through SetTextContent with a
    /// template whose [] placeholder is replaced by the floor number.
    /// </summary>
    void SetMinMapBgShow()
    {
        if (minmapFlag == 0)
        {
            minmapbgTr.gameObject.SetActive(false);
        }
        else
        {
            minmapbgTr.gameObject.SetActive(true);
            Transform sceneNode = minmapbgTr.Find("Image/scene");
            if (GameData.Instance().Floor > 10000)
            {
                sceneNode.gameObject.SetActive(false);
            }
            else
            {
                sceneNode.gameObject.SetActive(true);
                sceneNode.GetComponent<Text>()
                    .SetTextContent("关卡 []",
                    (ss) =>
                    {
                        ss = ss.Replace("[]", GameData.Instance().Floor.ToString());
                        return ss;
                    });
            }
        }
    }

    /// <summary>
    /// Markers are recovered before is_transfer is cleared, since CancelTransferEffect does nothing
    /// once the flag is false; then the panel stack goes back.
    /// </summary>
    void OnHandleHeroBackCity(int flag)
    {
        CancelTransferEffect();
        is_transfer = false;
        Panels.Back();
    }

    /// <summary>
    /// Marks transfer targets in a diamond of radius 4 around the hero's tile. Row i of 9 has 9 -
    /// 2·|5 - i| tiles: 1, 3, 5, 7, 9, 7, 5, 3, 1, 41 in all, less the hero's own. Rows span
    /// pos.row - 4 to pos.row + 4, each centered on pos.column.
    /// </summary>
    void OnHandleFixedTransfer(Sydavo.Role.RoleBattle rb)
    {
        if (is_transfer)
        {
            return;
        }
        is_transfer = true;
        Sydavo.Game.LevelGenerator level = rb.roleCtr.Level;
        Rotorz.Tile.TileIndex pos = rb.roleCtr.Level.Pos;
        Transform containTr = rb.transform.parent;
        for (int initV = 4, i = 1; i <= 2 * initV + 1; i++)
        {
            // 每排的长度
            int lenPer = initV * 2 + 1 - Mathf.Abs(initV + 1 - i) * 2;
            for (int j = 1; j <= lenPer; j++)
            {
                int column = pos.column - (lenPer - 1) / 2 + j - 1;
                int row = pos.row - (initV + 1 - i);
                // Tile centers in the container's local space have y = -row - 0.5 because rows
                // grow downward; the hero's own tile is skipped.
                Vector3 localP = new Vector3(column + 0.5f, -row - 0.5f, 0);
                if (localP.x == pos.column + 0.5f && localP.y == -(pos.row + 0.5f))
                {
                    continue;
                }
                Karcero.Engine.Models.Cell cell = level.Map.GetCell(row, column);
                // A marker goes only on a tile that passes CheckTile and has no monster under the
                // key row × 10000 + column; the tile center is taken to world space by the
                // container and then to UI space.
                if (level.CheckTile(cell))
                {
                    int mkey = row * 10000 + column;
                    if (level.FindMonster(mkey) == null)
                    {
                        // 有效点
                        Vector3 worldP = containTr.TransformPoint(localP);
                        Vector3 pp = GetGUIPositonByBattlePosition(worldP); ;
                        GameObject go = ObjectPool.Instance.Spawn("transfereffect");
                        Transform tr = go.transform;
                        tr.SetParent(transfereffectTr);
                        tr.localScale = Vector3.one;
                        tr.position = pp;
                    }
                }
            }
        }
    }

    void OnHandleCloseTransfer()
    {
        if (is_transfer)
        {
            CancelTransferEffect();
            is_transfer = false;
        }
    }

    /// <summary>
    /// Walks the children from last to first so indices stay valid if recovering one moves it out,
    /// and recovers only the active ones.
    /// </summary>
    void CancelTransferEffect()
    {
        if (is_transfer)
        {
            int len = transfereffectTr.childCount;
            // 遍历回收
            for (int i = len - 1; i >= 0; i--)
            {
                Transform tr = transfereffectTr.GetChild(i);
                if (tr.gameObject.activeSelf)
                {
                    ObjectPool.Instance.Recovery("transfereffect", tr.gameObject);
                }
            }
        }
    }

    void OnHandleHeroDie()
    {
        DisplayHeroDieDialog(true);
    }

    /// <summary>
    /// Potion popups use a fixed spot above lifeNumTr and rise with a plain tween instead of
    /// DropTween.
    /// </summary>
    void OnHandleUseLifeWater(int id, int value)
    {
        GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
        Transform tr = go.transform;
        tr.GetComponent<Text>().text = string.Format("<color=#33FF41FF>+{0}</color>", value);
        tr.SetParent(lifeNumTr);
        tr.localScale = Vector3.one;
        tr.localPosition = new Vector3(0, 40, 0);
        tr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
        {
            ObjectPool.Instance.Recovery("roleHitNum", go);
        });
    }

    void OnHandleUseManaWater(int id, int value)
    {
        GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
        Transform tr = go.transform;
        tr.GetComponent<Text>().text = string.Format("<color=#56D9FFFF>+{0}</color>", value);
        tr.SetParent(lifeNumTr);
        tr.localScale = Vector3.one;
        tr.localPosition = new Vector3(0, 40, 0);
        tr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
        {
            ObjectPool.Instance.Recovery("roleHitNum", go);
        });
    }

    /// <summary>
    /// With taskStatus true the list expands: the background widens after 0.2 seconds and the rows
    /// appear at 0.5 seconds, ignoring time scale; with false the rows hide at once and the
    /// background shrinks. Because OnDisable sets taskStatus false, the first click after
    /// re-enabling collapses.
    /// </summary>
    void OnToggleTaskBtn(GameObject go)
    {
        Animator animator = task_02.GetComponent<Animator>();
        Transform bg = go.transform.parent.Find("bg");
        if (taskStatus)
        {
            // 向左伸展
            go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/按钮_箭头_01");
            bg.DOScaleX(1, 0.2f).SetDelay(0.2f);
            DOVirtual.DelayedCall(0.5f, () =>
            {
                foreach (Transform tr in task_02)
                {
                    tr.gameObject.SetActive(true);
                }
            }, true);
            animator.SetBool("p1", false);
        }
        else
        {
            foreach (Transform tr in task_02)
            {
                tr.gameObject.SetActive(false);
            }
            go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/按钮_箭头_02");
            bg.DOScaleX(0, 0.2f);
            animator.SetBool("p1", true);
        }
        taskStatus = !taskStatus;
    }

    /// <summary>
    /// Life changes here, and the popup shows only for gains above 1, truncated.
    /// </summary>
    void OnHandleHeroRecoveryLife(Transform hero, double add)
    {
        GameData.Instance().Data.ChangeLife(add);
        if (add > 1)
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.GetComponent<Text>().text = string.Format("<color=#33FF41FF>+{0}</color>", (int)add);
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.localPosition = new Vector3(0, 40, 0);
            tr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
    }
    /// <summary>
    /// Only the popup is shown; mana itself is not changed in this handler.
    /// </summary>
    void OnHandleHeroRecoveryMana(double add)
    {
        if (add > 1)
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform tr = go.transform;
            tr.GetComponent<Text>().text = string.Format("<color=#56D9FFFF>+{0}</color>", (int)add);
            tr.SetParent(lifeNumTr);
            tr.localScale = Vector3.one;
            tr.localPosition = new Vector3(0, 40, 0);
            tr.DOLocalMoveY(25, 0.5f).SetRelative().OnComplete(() =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
    }

    /// <summary>
    /// 怪物或者Boss在持续地受到着伤害
    /// 打印一个数字
    /// </summary>
    void OnHandleMonsterAndBossHurtPerSecond(Transform tr, Sydavo.Role.RoleType roleType, int dir, double value)
    {
        if (value < 0.5)
        {
            // 小于0.5并打印0 毫无意义
            return;
        }
        // The value is rounded to the nearest integer for display.
        Vector3 pos = GetGUIPositonByBattlePosition(tr.position);
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform numTr = go.transform;
            numTr.SetParent(lifeNumTr);
            numTr.localScale = Vector3.one;
            numTr.position = pos;
            string num = Mathf.RoundToInt((float)value).ToString();
            Text numText = numTr.GetComponent<Text>();
            numText.text = string.Format("<color=white>-{0}</color>", num);
            numTr.GetComponent<DropTween>().Drop(dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
    }

    /// <summary>
    /// The dodge label is set to white and written through SetTextContent instead of a color tag.
    /// </summary>
    void OnHandleHeroAvoidHit(Transform tr, int dir)
    {
        Vector3 pos = GetGUIPositonByBattlePosition(tr.position);
        {
            GameObject go = ObjectPool.Instance.Spawn("roleHitNum");
            Transform numTr = go.transform;
            numTr.SetParent(lifeNumTr);
            numTr.localScale = Vector3.one;
            numTr.position = pos;
            Text numText = numTr.GetComponent<Text>();
            numText.color = Color.white;
            numText.SetTextContent("闪避");
            numTr.GetComponent<DropTween>().Drop(dir, (g) =>
            {
                ObjectPool.Instance.Recovery("roleHitNum", go);
            });
        }
    }
    #endregion
}
