/*
 * Runs one panel that holds a shop, a warehouse and a smithy with three tabs ("强化", "洗练", "附魔"),
 * with the bag grid beside them. OnEnable reads the static FrameType (1 shop, 2 smithy, 3
 * warehouse) to pick which section is shown. Items move by drag: pointer-down lifts a bag or
 * warehouse cell into "层级" and records dragItem and dragItemParent, pointer-move makes it follow
 * the mouse, and pointer-up (BagItemRelease or WareItemRelease) acts on the object released over,
 * chosen by its name prefix. All inventory lives in GameData.Instance() (Items, WareHouse,
 * Data.Equips, Shop, Gold, Gem, PackCount, WareCount). The panel keeps only list indices
 * (strongIndex, FumoIndex, XilianIndex, sellEquipList), so any removal from those lists shifts
 * what later indices point to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using torveNia;

public class ShopPanel : UIBehaviour
{
    /// <summary>
    /// Gem price of unlocking the next page, picked by the current page count: count 1 uses *2,
    /// count 2 uses *3, count 3 uses *4. For example, PackCount 2 costs bag3 = 300 gems.
    /// MentionUnlockBag shows this price and EnlargeStore charges it, so both switches must use the
    /// same entries.
    /// </summary>
    enum ElargeCost
    {
        ware2 = 200,
        ware3=500,
		ware4=1000,
        bag2=50,
        bag3=300,
        bag4=1000,
    }
    /// <summary>
    /// Compared with GameData.OnlineTime in seconds. Once OnlineTime reaches this value, a shop
    /// refresh is free and ShopRefreshClick sets OnlineTime back to 0. Until then the countdown
    /// shows ShopFreshTime - OnlineTime.
    /// </summary>
    public static int ShopFreshTime = 3600;  //刷新时间为3600s
    /// <summary>
    /// Set by the caller before the panel is enabled. OnEnable reads it to choose the section.
    /// BagOperator reads it too: any value other than 2 hides the equipped-gear toggle.
    /// </summary>
    public static int FrameType;
    //商会,仓库，背包,铁匠铺
    private Transform shopTr, warehouseTr, bagTr, ironTr,detailTr,okTr;

    private Text goldText, gemText;

    /// <summary>
    /// 单个物品 transform
    /// </summary>
    private Transform dragItem;

    /// <summary>
    /// 单个物品 父类的transform
    /// </summary>
    private Transform dragItemParent;

    /// <summary>
    /// Decides which list a bag cell's index points into. True means data.Data.Equips (drawn by
    /// ViewEquipOnCharacter). False means data.Items (drawn by FlushBagInfo). Every handler that
    /// parses a cell index branches on this flag, so it must match what the grid currently shows.
    /// </summary>
    private bool ViewCharacterEquip;

    //背包的页码
    private int pageIndex;
    /// <summary>
    /// 1-based warehouse page. WareHouseShow maps it to list offsets of 24 per page.
    /// </summary>
    private int wareIndex;
    /// <summary>
    /// Sell mode, switched on by the "删除" button. While it is true, ShopItemMove refuses to drag,
    /// and ItemDetailInfo toggles a "叹号" mark and updates sellEquipList instead of selecting the
    /// cell.
    /// </summary>
    private bool shaked;
    /// <summary>
    /// Indices into data.Items marked for sale. The confirm branch of BagOperator sorts them
    /// ascending so it can remove them with a running offset.
    /// </summary>
    private List<int> sellEquipList;
    /// <summary>
    /// Filled in by BagItemRelease from the strengthening cost table: strPriceType is the currency
    /// (10 gold, 11 gems, as StrongResult checks) and strPrice the amount. StrongResult charges
    /// these values.
    /// </summary>
    private int strPriceType, strPrice;
    /// <summary>
    /// strongIndex points into Data.Equips (the equipment slot) and strongMatIndex into Items (the
    /// material slot). -1 marks an empty slot, and the strengthen button is enabled only when both
    /// are set.
    /// </summary>
    private int strongIndex = -1, strongMatIndex = -1;

    /// <summary>
    /// Records whether FumoIndex points into Data.Equips (true) or Items (false), as captured when
    /// the item was dropped.
    /// </summary>
    private bool FumoCharacter;
    /// <summary>
    /// FumoIndex is the list index of the item in the enchant slot. FumoMatIndex holds the
    /// enchanting key parsed from the clicked recipe row's name, not a row position. -1 means
    /// nothing chosen.
    /// </summary>
    private int FumoIndex = -1, FumoMatIndex = -1;
    /// <summary>
    /// Keys of the "Enchanting" table. The recipe scroll view has one row per key, and row position
    /// n uses enchantingKeys[n].
    /// </summary>
    private List<string> enchantingKeys = new List<string>();

    /// <summary>
    /// XilianIndex is the list index of the item in the reroll slot. XilianAttrIndex is a position
    /// in that item's Effects list. XilianCount is how many rerolls the item has had. Each reroll
    /// costs (XilianCount + 1) * XilianGem gems, e.g. after 2 rerolls the next costs 3 * 20 = 60.
    /// </summary>
    private int XilianIndex = -1, XilianAttrIndex = -1, XilianCount, XilianGem = 20;
    private bool XilianCharacter;
    /// <summary>
    /// 1 for bag, 2 for warehouse. MentionUnlockBag sets it and EnlargeStore reads it when the
    /// confirm button is pressed.
    /// </summary>
    private int EnlargeType;
    /// <summary>
    /// Whole-second timestamp of the last countdown update. Update uses it to redraw the countdown
    /// at most once per second.
    /// </summary>
    private int ShopRTime;
    /// <summary>
    /// Smithy tab in use: 0 none, 1 strengthen, 2 reroll, 3 enchant. ShopItemMove uses it to choose
    /// which arrow hint to show, and EnterSmithy skips the tab sound while it is 0. OnDisable
    /// resets it.
    /// </summary>
    private int curSelectedTab;

    /// <summary>
    /// Arrow and zone hints for the three smithy tabs. ShopItemMove shows them during a drag and
    /// BagItemRelease hides them on drop.
    /// </summary>
    private Transform strongArrowTip;
    private Transform xilianArrowTip;
    private Transform fumoArrowTip;
    private Transform strongZoneTip;
    private Transform xilianZoneTip;
    private Transform fumoZoneTip;

    /// <summary>
    /// Caches the section roots and wires every button once. Each Find path must exist in the
    /// prefab, because the result is used without a null check.
    /// </summary>
    public override void OnAwake()
    {
        shopTr = transform.Find("商店");
        warehouseTr = transform.Find("仓库");
        bagTr = transform.Find("背包");
        ironTr = transform.Find("铁匠铺");
        detailTr = transform.Find("详情");
        okTr = transform.Find("确认");

        goldText = transform.Find("金币/num").GetComponent<Text>();
        gemText = transform.Find("钻石/num").GetComponent<Text>();
        
        strongArrowTip = ironTr.Find("强化/arrowtip");
        strongArrowTip.gameObject.SetActive(false);

        xilianArrowTip = ironTr.Find("洗练/arrowtip");
        xilianArrowTip.gameObject.SetActive(false);

        fumoArrowTip = ironTr.Find("附魔/arrowtip");
        fumoArrowTip.gameObject.SetActive(false);

        strongZoneTip = ironTr.Find("强化/zonetip");
        strongZoneTip.gameObject.SetActive(false);

        xilianZoneTip = ironTr.Find("洗练/zonetip");
        xilianZoneTip.gameObject.SetActive(false);

        fumoZoneTip = ironTr.Find("附魔/zonetip");
        fumoZoneTip.gameObject.SetActive(false);

        // Each shop row gets two handlers. A click on the row only shows details. A click on its
        // "商店底" icon shows details, then asks for confirmation and buys. `index` is a fresh copy
        // per iteration, so each closure keeps its own row number instead of the loop's final
        // value.
        Transform tr = transform.Find("商店/商店/Viewport/Content");
        for (int i = 0; i < tr.childCount; i++)
        {
            Transform tmpTr = tr.GetChild(i);
            Transform spTr = tmpTr.Find("商店底");
            AddClick(tmpTr.gameObject, ItemDetailInfo);
            int index = i;
            //显示 物品信息  立即购买
            AddClick(spTr.gameObject, (go)=> {
                //先显示 单个物品的详细信息
                ItemDetailInfo(tmpTr.gameObject);
                //然后的物品是否购买的提示窗口
                AuxExPanel.me.Msgbox("是否确定购买该物品?", "购买", "取消", new Action(() => 
                {
                    ShopItemRelease(index);

                }), new Action(() =>
                {

                }));
            });            
        }

        // In the "确认" dialog, the single OK button and grid/取消 both just close it. grid/确认 runs
        // EnlargeStore, the only dialog action that spends gems.
        tr = transform.Find("确认");
        AddClick(tr.Find("确认").gameObject, go => {
            transform.Find("确认").gameObject.SetActive(false);
        });
        AddClick(tr.Find("grid/取消").gameObject, go => {
            transform.Find("确认").gameObject.SetActive(false);
        });
        AddClick(tr.Find("grid/确认").gameObject, EnlargeStore);

        // Pads the bag grid to 24 cells (4 * 6) by cloning the first cell. Drag handlers go on
        // each cell's first child, which carries the item image. Its own first child's name is set
        // to the list index by the redraw code.
        tr = transform.Find("背包/grid");
        Transform tmp = tr.GetChild(0);
        for (int i = 0; i < 4 * 6; i++)
        {
            Transform tmp1;
            if (i >= tr.childCount)
            {
                Transform t = GameObject.Instantiate<Transform>(tmp);
                t.SetParent(tr);
                t.localScale = Vector3.one;
                tmp1 = t.GetChild(0);
            }
            else
            {
                tmp1 = tr.GetChild(i).GetChild(0);
            }
            AddPointerDown(tmp1.gameObject, ShopItemCanvasSet);
            AddPointerMove(tmp1.gameObject, ShopItemMove);
            AddPointerUp(tmp1.gameObject, BagItemRelease);
        }

        // Same 24-cell setup for the warehouse. Here pointer-up goes to WareItemRelease, which
        // only acts on drops over the bag.
        tr = transform.Find("仓库/grid");
        tmp = tr.GetChild(0);
        for (int i = 0; i < 4 * 6; i++)
        {
            Transform tmp1;
            if (i >= tr.childCount)
            {
                Transform t = GameObject.Instantiate<Transform>(tmp);
                t.SetParent(tr);
                t.localScale = Vector3.one;
                tmp1 = t.GetChild(0);
            }
            else
            {
                tmp1 = tr.GetChild(i).GetChild(0);
            }
            AddPointerDown(tmp1.gameObject, ShopItemCanvasSet);
            AddPointerMove(tmp1.gameObject, ShopItemMove);
            AddPointerUp(tmp1.gameObject, WareItemRelease);
        }

        // Bag bottom-bar buttons from child 1 on all go to BagOperator, which dispatches by the
        // button's name. Child 0 gets no handler.
        tr = transform.Find("背包/底");
        for (int i = 1; i < tr.childCount; i++)
        {
            AddClick(tr.GetChild(i).gameObject, BagOperator);
        }

        tr = transform.Find("仓库/底");
        for (int i = 0; i < tr.childCount; i++)
        {
            AddClick(tr.GetChild(i).gameObject, WareOprater);
        }

        tr = transform.Find("铁匠铺");        
        // The tabs are named "标签_N_1" with N from 1 to 3. SwitchSmithyLabel reads N back from the
        // text between the underscores.
        for (int i = 1; i <= 3; i++)
        {
            AddClick(tr.Find("标签_" + i.ToString() + "_1").gameObject, SwitchSmithyLabel);
        }

        tr = transform.Find("铁匠铺/强化");
        AddClick(tr.Find("按钮").gameObject, StrongEquip);
        AddClick(tr.Find("装备/强化底").gameObject, StrongItemView);
        AddClick(tr.Find("材料/强化底").gameObject, StrongItemView);

        tr = transform.Find("铁匠铺/附魔");
        AddClick(tr.GetChild(0).gameObject, FumoEquip);
        AddClick(tr.Find("装备/附魔底").gameObject, FumoItemView);

        tr = transform.Find("铁匠铺/洗练");
        AddClick(tr.Find("按钮").gameObject, XilianEquip);        
        for (int i = 1; i <= 3; i++)
        {
            //属性洗练点击事件
            AddClick(tr.Find("洗练属性_" + i.ToString()).gameObject, XilianAttrChoise);
        }
        // Closing goes through Panels.Back, which disables this panel and so runs OnDisable.
        AddClick(transform.Find("关闭").gameObject, ClosedFrame);

        AddClick(shopTr.Find("商店刷新/刷新").gameObject, ShopRefreshClick);
        // The gem purchase button only broadcasts "Open_Charge". New gem totals reach this panel
        // through the "Gem_Add" subscription made in OnEnable.
        AddClick(transform.Find("钻石/购买").gameObject, (go) => {
            SoundManager.PlayCommonUI();
            EventKit.Broadcast("Open_Charge");
        });

        // Loaded once. EnterSmithy uses the count to size the recipe list, and SetFumoItem uses
        // row position to pick a key.
        enchantingKeys = Parser.GetFileAllKeys("Enchanting");

        // Cached row backgrounds for the recipe list: s_01 and s_02 alternate and s_03 marks the
        // selected row. SetFumoItem and FumoMatClick must apply the same alternation.
        s_01 = Resources.Load<Sprite>("Sprites/技能_属性_背景_02");
        s_02 = Resources.Load<Sprite>("Sprites/底背景_16");
        s_03 = Resources.Load<Sprite>("Sprites/选中黄条");
    }

    /// <summary>
    /// Hides the shop, warehouse and smithy roots, then shows the one FrameType selects. The bag
    /// grid is redrawn in every case. The event subscriptions here are paired with the
    /// unsubscriptions in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        //更新金币和钻石 显示
        InitGoldAndGem();
        shopTr.gameObject.SetActive(false);
        warehouseTr.gameObject.SetActive(false);
        ironTr.gameObject.SetActive(false);
        GameData data = GameData.Instance();
        switch (FrameType)
        {
            case 1:
                // The stock is generated only when none exists, so the same offers remain across
                // openings until the player refreshes them.
                if (data.Shop == null || data.Shop.Count == 0)
                {
                    RefreshShop();
                }
                shaked = false;
                BagTexiao(false);
                ShopItemsRefresh(2);
                shopTr.gameObject.SetActive(true);
                // Forces ViewCharacterEquip to false, so the bag grid shows Items in shop mode.
                LetEquipShow(false,false);
                LetNoEquipShow(true, 1);
                data.FlushBagInfo(transform.Find("背包"), pageIndex);
                break;
            case 2:
                // EnterSmithy(1) draws equipped gear, then FlushBagInfo draws Items over the same
                // grid, and LetEquipShow(true, true) redraws equipped gear last. The grid ends up
                // matching ViewCharacterEquip = true.
                EnterSmithy(1);                
                ironTr.gameObject.SetActive(true);
                LetNoEquipShow(true, 1);
                data.FlushBagInfo(transform.Find("背包"), pageIndex);
                LetEquipShow(true,true);
                break;
            case 3:
                shaked = false;
                BagTexiao(false);
                warehouseTr.gameObject.SetActive(true);
                wareIndex = 1;
                detailTr.gameObject.SetActive(false);
                WareHouseShow(wareIndex);
                LetEquipShow(false, false);
                LetNoEquipShow(true, 1);
                data.FlushBagInfo(transform.Find("背包"), pageIndex);
                break;
        }
        EventKit.Subscribe<int>("Gold_Add", UpdateGold);
        EventKit.Subscribe<int>("Gem_Add", UpdateGem);
    }

    /// <summary>
    /// Drops the drag references so a drag that was in progress cannot act when the panel opens
    /// again. Resetting curSelectedTab keeps the first EnterSmithy of the next opening silent.
    /// </summary>
    private void OnDisable()
    {
        EventKit.Unsubscribe<int>("Gold_Add", UpdateGold);
        EventKit.Unsubscribe<int>("Gem_Add", UpdateGem);
        dragItem = null;
        dragItemParent = null;
        strongArrowTip.gameObject.SetActive(false);
        xilianArrowTip.gameObject.SetActive(false);
        fumoArrowTip.gameObject.SetActive(false);

        strongZoneTip.gameObject.SetActive(false);
        xilianZoneTip.gameObject.SetActive(false);
        fumoZoneTip.gameObject.SetActive(false);
        curSelectedTab = 0;
    }

    /// <summary>
    /// Runs only while the shop section is visible. t is positive once a new whole second has
    /// begun: ShopRTime 100 and real time 101.4 give t = 1, so the countdown redraws and ShopRTime
    /// becomes 101.
    /// </summary>
    private void Update()
    {
        if (shopTr.gameObject.activeSelf)
        {
            int t = (int)Time.realtimeSinceStartup - ShopRTime;
            if (t > 0)
            {
                ShopRTime = (int)Time.realtimeSinceStartup;
                ShopRTimeRefresh();
            }
        }
    }

    private void InitGoldAndGem()
    {
        GameData data = GameData.Instance();
        goldText.text = data.Gold.ToString();
        gemText.text = data.Gem.ToString();
    }

    /// <summary>
    /// The argument is ignored. The label always shows the current total from GameData.
    /// </summary>
    void UpdateGold(int add)
    {
        GameData data = GameData.Instance();
        goldText.text = data.Gold.ToString();
    }

    void UpdateGem(int add)
    {
        GameData data = GameData.Instance();
        gemText.text = data.Gem.ToString();
    }

    //商店 倒计时
    private void ShopRTimeRefresh()
    {
        GameData data = GameData.Instance();
        if (data.OnlineTime >= ShopFreshTime)
        {
            shopTr.Find("商店刷新/Image/num").GetComponent<Text>().text = "0";
            shopTr.Find("时间/time").GetComponent<Text>().text = "免费";
        }
        else
        {
            shopTr.Find("商店刷新/Image/num").GetComponent<Text>().text = "50";
            int time = ShopFreshTime - data.OnlineTime;
            int minute = time / 60;
            int second = time - 60 * minute;
            shopTr.Find("时间/time").GetComponent<Text>().text = (minute >= 10 ? minute.ToString() : "0" + minute.ToString()) + ":"
                + (second >= 10 ? second.ToString() : "0" + second.ToString());
        }
    }

    //单个商品被选中后
    private void ShopItemCanvasSet(GameObject go)
    {
        SoundManager.PlayCommonUI();
        //选中后 首先 先取消其他的 选中
        CancelChoise();       

        //显示信息
        if (go.name.StartsWith("背包") || go.name.StartsWith("仓库"))
        {
            ItemDetailInfo(go);
        }
        dragItem = go.transform;
        dragItemParent = go.transform.parent;
        dragItem.SetParent(transform.Find("层级"));
    }


    //取消其他 物品的 选中状态标记
    private void CancelChoise()
    {
        if (dragItem != null)
        {
            if (dragItem.Find("choise") != null)
            {
                dragItem.Find("choise").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 单个物品的可拖动函数 
    /// </summary>
    /// <param name="go">单个物品的父类 transform</param>
    private void ShopItemMove(GameObject go)
    {
        //没有激活的情况下
        if(!go.activeSelf || shaked)
        {
            return;
        }
        //取消激活图片组件 射线
        Transform tr = go.transform;
        tr.GetComponent<Image>().raycastTarget = false;
        //获取 世界坐标
        Camera cam = transform.parent.parent.Find("GuiCamera").GetComponent<Camera>();
        tr.position = cam.ScreenToWorldPoint(Input.mousePosition);

        // For equipment from the bag (ID above 1000), shows the hint for the current smithy tab
        // once per drag. Strengthening hints appear only for quality 3 or higher, the same rule
        // BagItemRelease enforces. The arrow points at the "装备" slot when viewing equipped gear
        // and at "材料" otherwise.
        if (go.name.StartsWith("背包"))
        {
            int  index = int.Parse(tr.GetChild(0).name);
            int itemId = -1;
            GameData data = GameData.Instance();
            itemId = ViewCharacterEquip ? data.Data.Equips[index].ID : data.Items[index].ID;
            if (itemId > 1000)
            {
                switch (curSelectedTab)
                {
                    case 1:
                        if (!isStrongArrowTipShowing())
                        {
                            EquipmentStruct equip = Parser.GetEquipment(itemId.ToString());
                            if (equip.quality < 3)
                            {
                                return;
                            }
                            Transform temp = null;
                            if (ViewCharacterEquip)
                            {
                                temp = strongArrowTip.parent.Find("装备");
                            }
                            else
                            {
                                temp = strongArrowTip.parent.Find("材料");
                            }
                            ShowStrongArrowTipShow(temp);
                            ShowStrongZoneTip();
                        }
                        break;

                    case 2:
                        if (!isXiLianArrowTipShow())
                        {
                            Transform temp = xilianArrowTip.parent.Find("装备");
                            ShowXiLianArrowTipShow(temp);
                            ShowXiLianZoneTip();
                        }
                        break;

                    case 3:
                        if (!isFuMoArrowTipShowing())
                        {
                            Transform temp = fumoArrowTip.parent.Find("装备");
                            ShowFuMoArrowTip(temp);
                            ShowFuMoZoneTip();
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// A gray control gets the "Shader/Gray" material; passing false restores the default material.
    /// `click` sets raycastTarget, so a control with click false ignores presses whatever its
    /// color.
    /// </summary>
    public void GrayAndClick(Transform tr, bool gray, bool click)
    {
        if (gray)
        {
            tr.GetComponent<Image>().material = Resources.Load("Shader/Gray") as Material;
        }
        else
        {
            tr.GetComponent<Image>().material = null;
        }
        tr.GetComponent<Image>().raycastTarget = click;
    }
    //商店 单个物品 被释放
    private void ShopItemRelease(int index)
    {
        GameData data = GameData.Instance();
        ShopItemReturn();

        ShopItem si = data.Shop[index];
        Transform tr = transform.Find("确认");
        Transform tr1 = transform.Find("商店");
        if (data.Items.Count >= 24 * data.PackCount)
        {
            GoldGemLackMention(0);
            return;
        }

        //如果当前选择的 物品价格类型 是钻石
        if (si.PriceType == 11)
        {
            if (data.Gem < si.Price)
            {//如果此时 的payType是钻石的
                GoldGemLackMention(11);
                ShopItemReturn();
                return;
            }
            data.AddGem(-si.Price);

        }
        else
        {
            if (data.Gold < si.Price)
            {
                GoldGemLackMention(10);
                ShopItemReturn();
                return;
            }
            data.AddGold(-si.Price);
        }

        // Items with an ID below 1000 join the first existing stack holding fewer than 10 by
        // adding 1. If no such stack exists, or the item is equipment, the shop's item object
        // itself is appended to the bag.
        bool merge = false;
        if (si.ItemInfo.ID < 1000)
        {
            for (int i = 0; i < data.Items.Count; i++)
            {
                if (data.Items[i].ID == si.ItemInfo.ID)
                {
                    if (data.Items[i].StackSize < 10)
                    {
                        data.Items[i].StackSize++;
                        merge = true;
                        break;
                    }
                }
            }
        }
        if (!merge)
        {
            data.Items.Add(si.ItemInfo);
        }
        // Skipped while the grid shows equipped gear, which a purchase does not change. The redraw
        // uses page 1, while pageIndex is left as it was.
        if (!ViewCharacterEquip)
            data.FlushBagInfo(transform.Find("背包"), 1);
        // Removing the entry shifts later entries down. ShopItemsRefresh renames each row "商店_i"
        // so the row names keep matching data.Shop positions.
        data.Shop.RemoveAt(index);
        ShopItemsRefresh(2);
    }
    /// <summary>
    /// Restores the dragged cell like BagItemReturn, but to a fixed offset of (-124.4, 1.3) instead
    /// of the parent's origin.
    /// </summary>
    private void ShopItemReturn()
    {
        if (dragItem != null)
        {
            dragItem.GetComponent<Image>().raycastTarget = true;
            dragItem.SetParent(dragItemParent);
            dragItem.localPosition = new Vector3(-124.4f, 1.3f, 0f);
        }
        
    }
    /// <summary>
    /// Undoes ShopItemCanvasSet: turns raycasting back on and puts the cell back at its parent's
    /// origin. dragItem stays set, so later code can still read its index.
    /// </summary>
    private void BagItemReturn()
    {
        if (dragItem != null) { 
            dragItem.GetComponent<Image>().raycastTarget = true;
            dragItem.SetParent(dragItemParent);
            dragItem.localPosition = Vector3.zero;
        }
        
    }

    /// <summary>
    /// Before the timer runs out a refresh costs 50 gems, the price ShopRTimeRefresh displays.
    /// After it runs out the refresh is free and OnlineTime returns to 0, restarting the countdown.
    /// Both paths redraw with type 1, which plays the refresh particles.
    /// </summary>
    private void ShopRefreshClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        GameData data = GameData.Instance();
        if (data.OnlineTime < ShopFreshTime)
        {
            if (data.Gem < 50)
            {
                GoldGemLackMention(11);
                return;
            }
            data.AddGem(-50);
            RefreshShop();
            ShopItemsRefresh(1);
        }
        else
        {
            data.OnlineTime = 0;
            ShopRTimeRefresh();
            RefreshShop();
            ShopItemsRefresh(1);
        }
    }

    //刷新商店
    private void RefreshShop()
    {
        transform.Find("详情").gameObject.SetActive(false);
        GameData data = GameData.Instance();
        if (data.Shop == null)
        {
            data.Shop = new List<ShopItem>();
        }
            data.Shop.Clear();
        for (int i = 39; i < 42; i++)
        {
            Item item = new Item();
            item.ID = i;
            item.StackSize = 1;
            item.Stackable = true;
            ShopItem si = new ShopItem()
            {
                PriceType = 11,
                Price = 300,
                ItemInfo = item
            };
            data.Shop.Add(si);
        }
        // The offer group depends on the highest floor in blocks of five: floors 1–5 give group 1
        // and 6–10 give group 2, so MaxFloor 12 gives (11 / 5) + 1 = 3.
        int group = (data.MaxFloor - 1) / 5 + 1;
        ShopStruct gs = Parser.GetShopItem(group.ToString());
        if (gs.e1.Count > 0)
        {
            // In each p* array, [0] is the price type and [1]..[2] bound the random price. The
            // equipment is drawn from the list by index between 0 and Count - 1.
            int equipId = gs.e1[GameUtil.Random(0, gs.e1.Count - 1)];
            EquipItem ei = EquipItem.CreateEquip(equipId);
            int price = GameUtil.Random(gs.p1[1], gs.p1[2]);
            ShopItem si = new ShopItem()
            {
                ItemInfo = ei,
                Price = price,
                PriceType = gs.p1[0]
            };
            data.Shop.Add(si);
        }
        // e2 and e3 are indexed without the emptiness check used for e1, so the table must supply
        // entries for every reachable group.
        for (int i = 1; i <= 2; i++)
        {
            int equipId = gs.e2[GameUtil.Random(0, gs.e2.Count - 1)];
            EquipItem ei = EquipItem.CreateEquip(equipId);
            int price = GameUtil.Random(gs.p2[1], gs.p2[2]);
            ShopItem si = new ShopItem()
            {
                ItemInfo = ei,
                Price = price,
                PriceType = gs.p2[0]
            };
            data.Shop.Add(si);
        }
        for (int i = 1; i <= 6; i++)
        {
            int equipId = gs.e3[GameUtil.Random(0, gs.e3.Count - 1)];
            EquipItem ei = EquipItem.CreateEquip(equipId);
            int price = GameUtil.Random(gs.p3[1], gs.p3[2]);
            ShopItem si = new ShopItem()
            {
                ItemInfo = ei,
                Price = price,
                PriceType = gs.p3[0]
            };
            data.Shop.Add(si);
        }
    }

    //刷新商品，type=1:表示不需要时间的刷新，初始默认得是1
    private void ShopItemsRefresh(int type = 1)
    {
        GameData data = GameData.Instance();
        //初始化s默认位置
        transform.Find("商店/商店").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        Transform tr = transform.Find("商店/商店/Viewport/Content");
        for (int i = 0; i < tr.childCount; i++)
        {
            tr.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < data.Shop.Count; i++)
        {
            ShopItem si = data.Shop[i];
            Transform tmpTr = tr.GetChild(i);
            tmpTr.name = "商店_" + i.ToString();
            if (si.ItemInfo.ID > 1000)
            {
                EquipmentStruct ep = Parser.GetEquipment(si.ItemInfo.ID.ToString());
                tmpTr.Find("商店底").GetComponent<Image>().sprite = GetEquipBottom(ep);
                tmpTr.Find("商店底/pic").GetComponent<Image>().sprite = GetEquipPic(ep);
                tmpTr.Find("name").GetComponent<Text>().SetTextContent(ep.name);
            }
            else
            {
                ItemStruct Is = Parser.GetItem(si.ItemInfo.ID.ToString());
                tmpTr.Find("商店底").GetComponent<Image>().sprite = GetItemBottom();
                tmpTr.Find("商店底/pic").GetComponent<Image>().sprite = GetItemPic(Is);
                tmpTr.Find("name").GetComponent<Text>().SetTextContent(Is.name);
            }

            tmpTr.Find("price/num").GetComponent<Text>().text = si.Price.ToString();
            if (si.PriceType == 11)
            {
                tmpTr.Find("price").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_钻石");
            }
            else
            {
                tmpTr.Find("price").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_金币");
            }
            // Even rows get one background and odd rows another. ItemDetailInfo repeats this
            // pattern when it clears the highlight, so both places must use the same two sprites.
            if (i % 2 == 0)
            {
                tmpTr.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_13");
            }
            else
            {
                tmpTr.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/技能_属性_背景_02");
            }
            tmpTr.gameObject.SetActive(true);
            // Only type 1 (shop generated or refreshed) plays the particle effect, and only on
            // rows 0–5. A purchase redraws with type 2 and plays none.
            if (i <= 5 && type == 1)
            {//只有前六个才会有刷新效果...
                tmpTr.Find("商店底/刷新").GetComponent<ParticleSystem>().Play();
            }
        }
        ShopRTimeRefresh();
        transform.Find("商店/售价").gameObject.SetActive(false);
        transform.Find("详情").gameObject.SetActive(false); 
    }

    //单个物品详情
    private void ItemDetailInfo(GameObject go)
    {
        Transform tr = go.transform;
        Transform rtTr = transform.Find("详情");
        GameData data = GameData.Instance();
        int itemId = 0;
        EquipItem itemInfo = null;

        if (tr.name.StartsWith("背包"))
        {
            int index = int.Parse(tr.GetChild(0).name);
            //单个物品信息
            if (ViewCharacterEquip)
            {
                itemInfo = data.Data.Equips[index];
                itemId = itemInfo.ID;
            }
            else
            {
                itemId = data.Items[index].ID;
                itemInfo = data.Items[index] as EquipItem;
            }
            // Sale value: equipment uses its table price. Stackable items use unit price times
            // stack size, e.g. a stack of 4 at 25 each shows 100. The stack size is read from
            // data.Items in both views.
            int price = 0;
            if (itemId > 1000)
            {
                price = (int)Parser.GetEquipment(itemId.ToString()).price;
            }
            else
            {
                int count = data.Items[index].StackSize;
                int oneP = (int)Parser.GetItem(itemId.ToString()).price;
                price = count * oneP;
            }

            Transform tr1 = shopTr.Find("售价");
            Text tr2 = shopTr.Find("售价/num").GetComponent<Text>();
            tr1.gameObject.SetActive(true);
            // In sell mode, each tap toggles the cell's "叹号" mark and adjusts the running total
            // kept in the price label. With a total of 300, marking a 100-gold item makes 400, and
            // tapping it again removes its index and returns to 300. The confirm branch of
            // BagOperator pays out this label's number, so the label is the only place the sum is
            // kept.
            if (shaked)
            {
                int changePrice = int.Parse(tr2.text);
                GameObject cg = tr.Find("叹号").gameObject;
                bool ac = cg.activeSelf;
                cg.SetActive(!ac);
                if (ac)
                {
                    for (int i = 0; i < sellEquipList.Count; i++)
                    {
                        if (sellEquipList[i] == index)
                        {
                            sellEquipList.RemoveAt(i);
                            break;
                        }
                    }
                    changePrice -= price;
                }
                else
                {
                    sellEquipList.Add(index);
                    changePrice += price;
                }
                tr2.text = changePrice.ToString();
            }
            else
            {
                tr.Find("choise").gameObject.SetActive(true);
                tr2.text = price.ToString();
            }
            // Clears the new-item badge on first view. In the equipped-gear view
            // ViewEquipOnCharacter hides that badge, so this Items write happens only for bag
            // items.
            if (tr.Find("new").gameObject.activeSelf)
            {
                tr.Find("new").gameObject.SetActive(false);
                data.Items[index].NewGet = false;
            }
        }
        else if (tr.name.StartsWith("仓库"))
        {
            int index = int.Parse(tr.GetChild(0).name);
            itemId = data.WareHouse[index].ID;
            itemInfo = data.WareHouse[index] as EquipItem;
            tr.Find("choise").gameObject.SetActive(true);
        }
        else if (tr.GetChild(2).name.StartsWith("商店底"))
        {
            if (dragItem != null && dragItem.Find("choise") != null)
            {
                dragItem.Find("choise").gameObject.SetActive(false);
                dragItem = null;
            }

            int index = int.Parse(tr.name.Split('_')[1]);
            itemId = data.Shop[index].ItemInfo.ID;
            itemInfo = data.Shop[index].ItemInfo as EquipItem;

            //首先重置背景
            Transform tr1 = transform.Find("商店/商店/Viewport/Content");
            for (int i = 0; i < tr1.childCount; i++)
            {
                if (i % 2 == 0)
                {
                    tr1.GetChild(i).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_13");
                }
                else
                {
                    tr1.GetChild(i).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/技能_属性_背景_02");
                }
            }
            tr.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/选中黄条");

            //隐藏 售价 文字和图片
            shopTr.Find("售价").gameObject.SetActive(false);
        }
        // Every branch ends here. The `as EquipItem` cast yields null for non-equipment, so the
        // detail view receives null item info for stackable items.
        data.ShowEquipDetailInfo(rtTr, itemId, itemInfo);
    }

    //强化材料展示
    private void StrongItemView(GameObject go)
    {
        Transform tr = go.transform;
        Transform rtTr = transform.Find("详情");
        GameData data = GameData.Instance();
        int itemId = 0;
        EquipItem itemInfo = null;

        if (tr.parent.name == "装备")
        {
            itemInfo = data.Data.Equips[strongIndex];
            itemId = itemInfo.ID;
        }
        else
        {
            itemInfo = data.Items[strongMatIndex] as EquipItem;
            itemId = itemInfo.ID;
        }
        data.ShowEquipDetailInfo(rtTr, itemId, itemInfo);
    }

    //附魔 材料展示
    private void FumoItemView(GameObject go)
    {
        Transform tr = go.transform;
        Transform rtTr = transform.Find("详情");
        GameData data = GameData.Instance();
        int itemId = 0;
        EquipItem itemInfo = null;

        if (FumoCharacter)
        {
            itemInfo = data.Data.Equips[FumoIndex];
            itemId = itemInfo.ID;
        }
        else
        {
            itemInfo = data.Items[FumoIndex] as EquipItem;
            itemId = itemInfo.ID;
        }
        data.ShowEquipDetailInfo(rtTr, itemId, itemInfo);
    }


    //背包中的物品的单个 释放窗口
    private void BagItemRelease(GameObject go)
    {
        GameData data = GameData.Instance();
        int index = int.Parse(dragItem.GetChild(0).name);
        EquipItem itemInfo = null;
        int itemId = 0;
        BagItemReturn();
        HideStrongArrowTipShow();
        HideStrongZoneTip();
        HideXiLianArrowTipShow();
        HideXiLianZoneTip();
        HideFuMoArrowTip();
        HideFuMoZoneTip();
        if (ViewCharacterEquip)
        {
            itemId = data.Data.Equips[index].ID;
            itemInfo = data.Data.Equips[index];
        }
        else
        {
            itemId = data.Items[index].ID;
            itemInfo = data.Items[index] as EquipItem;
        }
        //首先判断是否在 出售处窗口
        if (go.name.StartsWith("商店"))
        {
            int price = 0;
            if (ViewCharacterEquip)
            {
                price = (int)(Parser.GetEquipment(itemId.ToString()).price);
                data.Data.Equips.RemoveAt(index);
                ViewEquipOnCharacter();
            }
            else
            {
                if (itemId < 1000)
                {
                    price = (int)Parser.GetItem(itemId.ToString()).price * data.Items[index].StackSize;
                }
                else
                {
                    price = (int)Parser.GetEquipment(itemId.ToString()).price;
                }
                data.Items.RemoveAt(index);
                data.FlushBagInfo(transform.Find("背包"), pageIndex);
            }
            data.AddGold(price);
            //刷新面板信息
            transform.Find("金币/num").GetComponent<Text>().text = data.Gold.ToString();
        }
        else if (go.name.StartsWith("强化"))
        {
            Transform bg = transform.Find("铁匠铺/强化");
            if (AppConst.IsEquip(itemId))
            {
                EquipmentStruct ep = Parser.GetEquipment(itemId.ToString());
                if (ep.quality < 3)
                {
                    AuxExPanel.me.Toast("金色及以上品质装备");
                    return;
                }
                Transform tr = null;
                if (ViewCharacterEquip)
                {
                    strongIndex = index;
                    tr = bg.Find("装备/强化底");
                }
                else
                {
                    strongMatIndex = index;
                    tr = bg.Find("材料/强化底");
                }

                if (itemInfo.Level > 0)
                {
                    tr.Find("lv").gameObject.SetActive(true);
                    tr.Find("lv").GetComponent<Text>().text = (itemInfo.Level == 10 ? "max" : "+" + itemInfo.Level.ToString());
                }
                else
                {
                    tr.Find("lv").gameObject.SetActive(false);
                }

                tr.GetComponent<Image>().sprite = GetEquipBottom(ep);
                tr.GetChild(0).GetComponent<Image>().sprite = GetEquipPic(ep);
                tr.gameObject.SetActive(true);
                // The button is live only when both slots are filled and the equipment is below
                // level 10. The text under it asks for whichever slot is still empty.
                if (strongIndex >= 0 && data.Data.Equips[strongIndex].Level < 10 && strongMatIndex >= 0)
                {
                    GrayAndClick(bg.Find("按钮"), false, true);
                }
                else
                {
                    GrayAndClick(bg.Find("按钮"), true, false);
                }
                if (strongIndex >= 0 && strongMatIndex < 0)
                {
                    if (data.Data.Equips[strongIndex].Level == 10)
                    {
                        bg.Find("说明").GetComponent<Text>().SetTextContent("该装备强化等级已满");
                    }
                    else
                    {
                        bg.Find("说明").GetComponent<Text>().SetTextContent("请放入强化材料");
                    }
                }
                else if (strongIndex < 0 && strongMatIndex >= 0)
                {
                    bg.Find("说明").GetComponent<Text>().SetTextContent("请放入强化装备");
                }
                else if (strongMatIndex >= 0 && strongIndex >= 0)
                {
                    // With both slots filled, StrongRisk returns a fraction that is shown as a
                    // percentage (0.35 becomes "35%"). The cost row comes from the StrCost table
                    // keyed by the equipment's value: level 0 reads s1 and level 9 reads s10, each
                    // as [type, amount]. A +3 item therefore reads s4.
                    if (data.Data.Equips[strongIndex].Level < 10)
                    {
                        bg.Find("说明").GetComponent<Text>().text = string.Empty;
                        float v = data.Data.Equips[strongIndex].StrongRisk(data.Items[strongMatIndex].ID) * 100;
                        bg.Find("成功率/num").GetComponent<Text>().text = v.ToString() + "%";
                        bg.Find("成功率").gameObject.SetActive(true);
                        int  equipValue= Parser.GetEquipment(data.Data.Equips[strongIndex].ID.ToString()).value;
                        StrCostStruct s = Parser.GetStrCost(equipValue.ToString());

                        int type = 0;
                        int cost = 0;
                        switch (data.Data.Equips[strongIndex].Level)
                        {
                            case 0:
                                type = s.s1[0];
                                cost = s.s1[1];
                                break;
                            case 1:
                                type = s.s2[0];
                                cost = s.s2[1];
                                break;
                            case 2:
                                type = s.s3[0];
                                cost = s.s3[1];
                                break;
                            case 3:
                                type = s.s4[0];
                                cost = s.s4[1];
                                break;
                            case 4:
                                type = s.s5[0];
                                cost = s.s5[1];
                                break;
                            case 5:
                                type = s.s6[0];
                                cost = s.s6[1];
                                break;
                            case 6:
                                type = s.s7[0];
                                cost = s.s7[1];
                                break;
                            case 7:
                                type = s.s8[0];
                                cost = s.s8[1];
                                break;
                            case 8:
                                type = s.s9[0];
                                cost = s.s9[1];
                                break;
                            case 9:
                                type = s.s10[0];
                                cost = s.s10[1];
                                break;
                            default:
                                break;
                        }
                        strPriceType = type;
                        strPrice = cost;
                        if (type == 10)
                        {
                            bg.Find("cost").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_金币");
                        }
                        else
                        {
                            bg.Find("cost").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_钻石");
                        }
                        bg.Find("cost/num").GetComponent<Text>().text = cost.ToString();
                        bg.Find("cost").gameObject.SetActive(true);
                    }
                    else
                    {
                        bg.Find("说明").GetComponent<Text>().SetTextContent("该装备强化等级已满");
                    }
                }
            }
            else
            {
                AuxExPanel.me.Toast("强化材料必须是背包中的金色及以上品质的装备");
            }
        }
        else if (go.name.StartsWith("洗练"))
        {
            if (itemId > 1000)
            {
                XilianIndex = index;
                XilianCharacter = ViewCharacterEquip;
                Transform bg = transform.Find("铁匠铺/洗练");
                Transform bs = bg.Find("装备/底");
                EquipmentStruct ep = Parser.GetEquipment(itemId.ToString());
                bs.GetComponent<Image>().sprite = GetEquipBottom(ep);
                bs.Find("Image").GetComponent<Image>().sprite = GetEquipPic(ep);
                bs.gameObject.SetActive(true);

                XilianAttrIndex = itemInfo.XilianIndex;
                XilianCount = itemInfo.XilianCount;

                bg.Find("desc1").gameObject.SetActive(true);
                bg.Find("cost").gameObject.SetActive(false);

                int equipEffectCount = 0;
                for (int i = 0; i < itemInfo.Effects.Count; i++)
                {
                    if (itemInfo.Effects[i].Imbued)
                    {
                        continue;
                    }
                    equipEffectCount++;
                    Transform ft = bg.Find("洗练属性_" + equipEffectCount.ToString());
                    ft.GetChild(0).GetComponent<Text>().SetTextContent(data.GetAttrName(itemInfo.Effects[i].ID));
                    ft.GetChild(0).Find("num").GetComponent<Text>().text = "+" + Math.Round(itemInfo.Effects[i].Value);
                    ft.GetChild(0).name = i.ToString();

                    ft.GetChild(1).GetComponent<Text>().SetTextContent(data.GetAttrName(itemInfo.Effects[i].ID));
                    ft.GetChild(1).Find("num").GetComponent<Text>().text = "+" + Math.Round(itemInfo.Effects[i].Value);
                    ft.GetChild(1).name = i.ToString();

                    ft.GetChild(0).gameObject.SetActive(true);
                    ft.GetChild(1).gameObject.SetActive(false);
                    ft.Find("洗练").gameObject.SetActive(false);
                    ft.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_01");
                    // An item that has already been rerolled keeps its chosen effect
                    // (XilianAttrIndex from the item). Only that slot shows the rerolled look and
                    // cost, and none of the slots can be clicked. An item never rerolled leaves
                    // every slot clickable for the first choice.
                    if (XilianAttrIndex >= 0)
                    {
                        if (XilianAttrIndex == i)
                        {
                            GrayAndClick(ft, false, false);
                            ft.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_13");
                            ft.GetChild(1).gameObject.SetActive(true);
                            ft.GetChild(0).gameObject.SetActive(false);
                            GrayAndClick(bg.Find("按钮"), false, true);

                            bg.Find("desc1").gameObject.SetActive(false);
                            bg.Find("cost").gameObject.SetActive(true);
                            bg.Find("cost/num").GetComponent<Text>().text = ((XilianCount + 1) * XilianGem).ToString();
                            ft.Find("洗练").gameObject.SetActive(true);
                        }
                        else
                        {
                            //三个洗练属性 都 不能是灰色的
                            GrayAndClick(ft, false, false);
                        }
                    }
                    else
                    {
                        GrayAndClick(ft, false, true);
                    }
                }

                // Slots beyond the count of non-imbued effects are blanked and made unclickable.
                for (int i = equipEffectCount + 1; i <= 3; i++)
                {
                    Transform ft = bg.Find("洗练属性_" + i.ToString());
                    ft.GetChild(0).gameObject.SetActive(false);
                    ft.GetChild(1).gameObject.SetActive(false);
                    ft.Find("洗练").gameObject.SetActive(false);
                    ft.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_01");
                    GrayAndClick(ft, false, false);
                }

                if (XilianAttrIndex >= 0)
                {
                    GrayAndClick(bg.Find("按钮"), false, true);
                }
                else
                {
                    GrayAndClick(bg.Find("按钮"), true, false);
                }
            }
        }
        else if (go.name.StartsWith("附魔"))
        {
            if (AppConst.IsEquip(itemId))
            {
                FumoIndex = index;
                FumoCharacter = ViewCharacterEquip;
                Transform bg = ironTr.Find("附魔");
                Transform bs = bg.Find("装备/附魔底");
                bs.gameObject.SetActive(true);
                EquipmentStruct ep = Parser.GetEquipment(itemId.ToString());
                bs.GetComponent<Image>().sprite = GetEquipBottom(ep);
                bs.Find("Image").GetComponent<Image>().sprite = GetEquipPic(ep);
            }
        }
        else if (go.name.StartsWith("仓库"))
        {
            if (data.WareHouse.Count == data.WareCount * 24)
            {
                MentionUnlockBag(2);
                return;
            }
            Item ip = null;
            if (ViewCharacterEquip)
            {
                ip = data.Data.Equips[index];
                data.Data.Equips.RemoveAt(index);

                ViewEquipOnCharacter();
            }
            else
            {
                ip = data.Items[index];
                data.Items.RemoveAt(index);
                data.FlushBagInfo(transform.Find("背包"), pageIndex, shaked);
            }
            if (itemId > 1000)
            {
                data.WareHouse.Add(ip);
            }
            else
            {
                // Stackable items top up existing warehouse stacks to 10 before any remainder is
                // appended. Moving 7 onto a stack of 6 does not fit, so 10 - 6 = 4 move over, that
                // stack becomes 10, and the remaining 3 go on to the next matching stack or become
                // a new entry.
                for (int i = 0; i < data.WareHouse.Count; i++)
                {
                    if (data.WareHouse[i].ID == itemId)
                    {
                        if (data.WareHouse[i].StackSize + ip.StackSize <= 10)
                        {
                            data.WareHouse[i].StackSize += ip.StackSize;
                            ip.StackSize = 0;
                            break;
                        }
                        ip.StackSize -= 10 - data.WareHouse[i].StackSize;
                        data.WareHouse[i].StackSize = 10;
                    }
                }
                if (ip.StackSize > 0)
                {
                    data.WareHouse.Add(ip);
                }
            }
            WareHouseShow(wareIndex);
        }
    }

    //点选洗练属性效果     
    private void XilianAttrChoise(GameObject go)
    {
        SoundManager.PlayCommonUI();
        int index = int.Parse(go.transform.GetChild(0).name);
        Transform bg = transform.Find("铁匠铺/洗练");
        if (XilianAttrIndex >= 0)
        {
            Transform ft1 = bg.Find("洗练属性_" + (XilianAttrIndex + 1).ToString());
            ft1.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_01");
            ft1.GetChild(0).gameObject.SetActive(true);
            ft1.GetChild(1).gameObject.SetActive(false);
        }
        go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_13");
        Transform tr = go.transform;
        tr.GetChild(0).gameObject.SetActive(false);
        tr.GetChild(1).gameObject.SetActive(true);
        XilianAttrIndex = index;
        GrayAndClick(bg.Find("按钮"), false, true);
        bg.Find("desc1").gameObject.SetActive(false);
        bg.Find("cost/num").GetComponent<Text>().text = "20";
        bg.Find("cost").gameObject.SetActive(true);
    }

    //洗练属性
    private void XilianEquip(GameObject go)
    {
        SoundManager.Play("Sfx/UI/洗炼");
        GameData data = GameData.Instance();
        if (data.Gem < XilianGem * (XilianCount + 1))
        {
            GoldGemLackMention(11);
            return;
        }
        EquipItem ei = null;
        if (XilianCharacter)
        {
            ei = data.Data.Equips[XilianIndex]; ;
        }
        else
        {
            ei = data.Items[XilianIndex] as EquipItem;
        }

        data.AddGem(-XilianGem * (XilianCount + 1));
        transform.Find("钻石/num").GetComponent<Text>().text = data.Gem.ToString();
        ei.Deft(XilianAttrIndex);
        ei.XilianCount++;
        ei.XilianIndex = XilianAttrIndex;
        XilianCount = ei.XilianCount;
        //重置cost 和 desc 位置，然后修改成 选择装备的说明
        Transform tr = transform.Find("铁匠铺/洗练");
        GrayAndClick(tr.Find("按钮"), true, false);
        // Only the slot currently showing its second child, the chosen one, is updated with the
        // new value and plays the reroll particles. Every slot is made unclickable.
        for (int i = 1; i <= 3; i++)
        {
            Transform tr1 = tr.Find("洗练属性_" + i.ToString());
            if (tr1.GetChild(1).gameObject.activeSelf)
            {
                GrayAndClick(tr1, false, false);
                tr1.GetChild(1).GetComponent<Text>().SetTextContent(data.GetAttrName(ei.Effects[XilianAttrIndex].ID));
                tr1.GetChild(1).Find("num").GetComponent<Text>().text = "+" + Math.Round(ei.Effects[XilianAttrIndex].Value);
                data.ShowEquipDetailInfo(transform.Find("详情"), ei.ID,ei);
                tr1.Find("洗练").gameObject.SetActive(true);
                tr1.Find("xilian").GetComponent<ParticleSystem>().Play();
            }
            else
            {
                GrayAndClick(tr1, false, false);
            }
        }
        // The button stays gray and unclickable for one second through DOVirtual.DelayedCall, so
        // presses during that time are not received.
        DOVirtual.DelayedCall(1f,()=> {
            GrayAndClick(tr.Find("按钮"), false, true);
        });
        tr.Find("cost/num").GetComponent<Text>().text = (XilianGem * (XilianCount + 1)).ToString();
    }


    Sprite s_01, s_02, s_03;
    /// <summary>
    /// Fill callback for ScrCtrl, run per row with its position. The row is renamed to its
    /// enchanting key, so FumoMatClick can parse the key back from the name.
    /// </summary>
    private void SetFumoItem(GameObject go,int index)
    {
        string key = enchantingKeys[index];
        EnchantingStruct es = Parser.GetEnchanting(key);
        Transform tmpTr = go.transform;
        tmpTr.localScale = Vector3.one;
        tmpTr.name = key;
        AddClick(go, FumoMatClick);
        GameData data = GameData.Instance();
        if (index % 2 != 0)
        {
            tmpTr.GetComponent<Image>().sprite = s_01;
        }
        else
        {
            tmpTr.GetComponent<Image>().sprite = s_02;
        }
        bool allMatsOwned = true;
        // The highlight test takes the key at row position n to be n + 1: FumoMatIndex 3
        // highlights the row at position 2.
        if (index == FumoMatIndex - 1)
        {
            tmpTr.GetComponent<Image>().sprite = s_03;
        }

        // Each recipe has three cost items whose icons fill the row's first three children. The
        // "finish" mark is shown only when all three are in the inventory.
        for (int j = 0; j < 3; j++)
        {
            Transform tmpIcon = tmpTr.GetChild(j);
            int itemId = es.cost[j];
            ItemStruct IS = Parser.GetItem(itemId.ToString());
            Sprite sp = Resources.Load<Sprite>("Icon/" + IS.pic);
            if (sp == null)
            {
                Debug.LogError("s is null,pic:" + IS.pic);
            }
            tmpIcon.GetComponent<Image>().sprite = sp;                        

            if (!data.IsItemExist(itemId))
            {
                if (allMatsOwned)
                {
                    allMatsOwned = false;
                }
            }
        }
        
        Transform finishTr = tmpTr.Find("finish");
        finishTr.gameObject.SetActive(allMatsOwned);

        Transform effecttr = tmpTr.Find("属性1");
        effecttr.GetComponent<Text>().SetTextContent(data.GetAttrName((int)es.atttribute1));
        effecttr.Find("num").GetComponent<Text>().text = string.Format("{0}-{1}", es.effect1[0], es.effect1[1]);



        effecttr = tmpTr.Find("属性2");
        effecttr.GetComponent<Text>().SetTextContent(data.GetAttrName((int)es.atttribute2));
        effecttr.Find("num").GetComponent<Text>().text = string.Format("{0}-{1}", es.effect2[0], es.effect2[1]);
    }

    //金币钻石不足弹窗提示，0表示背包已满
    private void GoldGemLackMention(int type)
    {
        Transform tr = transform.Find("确认");
        tr.Find("确认").gameObject.SetActive(true);
        tr.Find("grid").gameObject.SetActive(false);
        if (type == 10)
        {
            tr.Find("desc").GetComponent<Text>().SetTextContent("金币不足");
        }
        else if (type == 11)
        {
            tr.Find("desc").GetComponent<Text>().SetTextContent("钻石不足");
        }
        else
        {
            tr.Find("desc").GetComponent<Text>().SetTextContent("背包已满");
        }

        tr.gameObject.SetActive(true);
    }

    //强化结果 分析
    private void StrongResult()
    {
        GameData data = GameData.Instance();
        if (strPriceType == 10)
        {
            if (strPrice > data.Gold)
            {
                GoldGemLackMention(10);
                return;
            }
            data.AddGold(-strPrice);
            transform.Find("金币/num").GetComponent<Text>().text = data.Gold.ToString();
        }
        if (strPriceType == 11)
        {
            if (strPrice > data.Gem)
            {
                GoldGemLackMention(11);
                return;
            }
            data.AddGem(-strPrice);
            transform.Find("钻石/num").GetComponent<Text>().text = data.Gem.ToString();
        }
        bool flag = data.Data.Equips[strongIndex].Strong(data.Items[strongMatIndex] as EquipItem);

        Transform tr = transform.Find("铁匠铺/强化/材料");
        Transform tr1 = transform.Find("铁匠铺/强化/装备");
        if (flag)
        {
            tr1.Find("成功").GetComponent<ParticleSystem>().Play();
            tr1.Find("强化底/lv").gameObject.SetActive(true);            
            int level = data.Data.Equips[strongIndex].Level;
            tr1.Find("强化底/lv").GetComponent<Text>().text = level >= 10 ? "max" : "+" + level.ToString();
        }
        else
        {
            tr.Find("失败").GetComponent<ParticleSystem>().Play();
        }

        // Removing the material shifts later Items entries down, which is why strongMatIndex goes
        // back to -1 instead of being reused.
        data.Items.RemoveAt(strongMatIndex);
        strongMatIndex = -1;

        transform.Find("铁匠铺/强化/材料/强化底").gameObject.SetActive(false);
        //刷新装备详情
        data.ShowEquipDetailInfo(transform.Find("详情"), data.Data.Equips[strongIndex].ID, data.Data.Equips[strongIndex]);
        //刷新装备背包和 材料背包
        if (ViewCharacterEquip) { ViewEquipOnCharacter(); }
        else { data.FlushBagInfo(transform.Find("背包"), pageIndex); }
        //刷新按钮
        Transform btn = transform.Find("铁匠铺/强化");
        GrayAndClick(btn.Find("按钮"), true, false);
        if (data.Data.Equips[strongIndex].Level < 10)
        {
            btn.Find("说明").GetComponent<Text>().SetTextContent("请放入强化材料");
        }
        else
        {
            btn.Find("说明").GetComponent<Text>().SetTextContent("该装备强化等级已满");
        }
        //刷新 强化成功率 和 头部语句
        btn.Find("成功率").gameObject.SetActive(false);
        btn.Find("cost").gameObject.SetActive(false);
    }

    //强化某个装备
    private void StrongEquip(GameObject go)
    {
        SoundManager.Play("Sfx/UI/强化");
        Transform tr = transform.Find("铁匠铺/强化/材料");
        Transform tr1 = transform.Find("铁匠铺/强化/装备");
        tr.Find("开始").GetComponent<ParticleSystem>().Play();
        Transform btn = transform.Find("铁匠铺/强化/按钮");
        GrayAndClick(btn, true, false);
        DOVirtual.DelayedCall(1f, () =>
        {
            StrongResult();
        });
    }

    //附魔
    private void FumoEquip(GameObject go)
    {
        SoundManager.Play("Sfx/UI/附魔");
        Transform tr = ironTr.Find("附魔/装备/附魔底");
        if (!tr.gameObject.activeSelf)
        {
            AuxExPanel.me.Toast("请选择一个装备到附魔栏位");
            return;
        }
        GameData data = GameData.Instance();

        string key = FumoMatIndex.ToString();
        //判断是否符合附魔条件
        EnchantingStruct es = Parser.GetEnchanting(key);
        if (data.Gold < es.cost2[1])
        {
            GoldGemLackMention(10);
            return;
        }
        data.AddGold(-es.cost2[1]);
        for (int i = 0; i < es.cost.Count; i++)
        {
            data.FumoMatCost(es.cost[i]);
        }
        if (!ViewCharacterEquip) data.FlushBagInfo(bagTr, pageIndex, shaked);
        EquipItem ei = null;
        if (FumoCharacter)
        {
            ei = data.Data.Equips[FumoIndex];
        }
        else
        {
            ei = data.Items[FumoIndex] as EquipItem;
        }
        if (ei == null) { Debug.LogError("ei is null,fumoindex:" + FumoIndex); }
        else
        {
            bool result = ei.Imbue(FumoMatIndex);
            Transform tr1 = ironTr.Find("附魔/装备");
            ParticleSystem suc = tr1.Find("附魔成功").GetComponent<ParticleSystem>();
            ParticleSystem f = tr1.Find("附魔失败").GetComponent<ParticleSystem>();
            // Both particle systems are stopped before one is played, so a quick repeat restarts
            // the effect instead of overlapping it.
            if (result)
            {
                if (suc.isPlaying) { suc.Stop(); }
                if (f.isPlaying) { f.Stop(); }
                suc.Play();
                data.ShowEquipDetailInfo(detailTr, ei.ID,ei);
            }
            else
            {
                if (suc.isPlaying) { suc.Stop(); }
                if (f.isPlaying) { f.Stop(); }
                f.Play();
            }
        }


        // Rechecks each recipe row's "finish" mark against the inventory after consumption,
        // skipping the two padder rows and rows already unmarked. The row just used loses its
        // mark, and grays the enchant button, only when its materials are now missing.
        tr = ironTr.Find("附魔/Scroller/Container");

        string firstPadder = "First Padder";
        string lastPadder = "Last Padder";
        foreach (Transform ft in tr)
        {
            if (ft.name.Equals(firstPadder)) continue;
            if (ft.name.Equals(lastPadder)) continue;
            Transform finishTr = ft.Find("finish");
            if (!finishTr.gameObject.activeSelf) { continue; }
            if (ft.name == es.key.ToString())
            {
                bool flag = true;
                for (int k = 0; k < es.cost.Count; k++)
                {
                    if (!data.IsItemExist(es.cost[k]))
                    {
                        flag = false;
                        break;
                    }
                }
                if (!flag)
                {
                    finishTr.gameObject.SetActive(flag);
                    Transform go1 = ironTr.Find("附魔").GetChild(0);
                    GrayAndClick(go1, true, false);
                }
            }
            else
            {
                EnchantingStruct es2 = Parser.GetEnchanting(ft.name);
                bool flag = true;
                for (int k = 0; k < es2.cost.Count; k++)
                {
                    if (!data.IsItemExist(es2.cost[k]))
                    {
                        flag = false;
                        break;
                    }
                }
                finishTr.gameObject.SetActive(flag);
            }


        }
    }

    //返回单个装备底的图标
    private Sprite GetEquipBottom(EquipmentStruct ep)
    {
        return Resources.Load<Sprite>("UI/物品框_" + ep.quality);
    }

    //返回材料装备底的图标
    private Sprite GetItemBottom()
    {
        return Resources.Load<Sprite>("UI/物品框_物品");
    }

    //返回单个普通材料的图标
    private Sprite GetItemPic(ItemStruct Is)
    {
        Sprite sprite = Resources.Load<Sprite>("Icon/" + Is.pic);
        if (sprite == null)
        {
            sprite = Resources.Load<Sprite>("Icon/盾牌");
        }
        return sprite;
    }

    //返回单个装备的图标
    private Sprite GetEquipPic(EquipmentStruct ep)
    {
        Sprite sprite = Resources.Load<Sprite>("Icon/" + ep.pic);
        if (sprite == null)
        {
            sprite = Resources.Load<Sprite>("Icon/dun01");
        }
        return sprite;
    }

    //删除  排序
    private int SellEquipCompare(int e1, int e2)
    {
        return e1.CompareTo(e2);
    }

    //穿戴身上 的 装备到 页面上
    private void ViewEquipOnCharacter()
    {
        GameData data = GameData.Instance();
        Transform tr = transform.Find("背包");
        ViewCharacterEquip = true;
        transform.Find("背包/底/衣服未选中").gameObject.SetActive(false);
        for (int i = 1; i <= 4; i++)
        {
            tr.Find("底/" + i.ToString() + "/选中").gameObject.SetActive(false);
            tr.Find("底/" + i.ToString() + "/未选中").gameObject.SetActive(true);
        }
        tr = tr.Find("grid");
        for (int i = 0; i < tr.childCount; i++)
        {
            tr.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        for (int i = 0; i < data.Data.Equips.Count; i++)
        {
            Transform t = tr.GetChild(i).GetChild(0);
            EquipItem ei = data.Data.Equips[i];
            EquipmentStruct es = Parser.GetEquipment(ei.ID.ToString());

            t.GetComponent<Image>().sprite = GetEquipBottom(es);
            t.GetChild(0).name = i.ToString();
            t.GetChild(0).GetComponent<Image>().sprite = GetEquipPic(es);

            t.Find("叹号").gameObject.SetActive(false);
            t.Find("new").gameObject.SetActive(false);
            t.Find("choise").gameObject.SetActive(false);
            t.Find("num").gameObject.SetActive(false);

            if (ei.Level > 0)
            {
                t.Find("lv").gameObject.SetActive(true);
                t.Find("lv").GetComponent<Text>().text = (ei.Level == 10) ? "max" : "+" + ei.Level.ToString();
            }
            else
            {
                t.Find("lv").gameObject.SetActive(false);
            }
            t.gameObject.SetActive(true);
        }
    }

    //背包界面中的 装备／其他界面 页签
    private void BagOperator(GameObject go)
    {
        SoundManager.PlayCommonUI();
        GameData data = GameData.Instance();
        Transform tr = transform.Find("背包");
        if (go.name == "删除")
        {
            if (ViewCharacterEquip) { return; }
            shaked = true;
            BagTexiao(true);
            if (sellEquipList == null)
            {
                sellEquipList = new List<int>();
            }
            else
            {
                sellEquipList.Clear();
            }
            transform.Find("商店/售价/num").GetComponent<Text>().text = "0";
            tr.Find("底/删除").gameObject.SetActive(false);
            tr.Find("底/删除中").gameObject.SetActive(true);
        }
        else if (go.name == "删除中")
        {
            // Pays the total shown in the price label, then removes the sorted indices with an
            // offset. Marks [2, 5, 7] become RemoveAt(2), RemoveAt(4), RemoveAt(5), because each
            // removal moves later items down by one.
            if (sellEquipList != null && sellEquipList.Count > 1)
            {
                sellEquipList.Sort(SellEquipCompare);
            }

            int move = 0;
            if (sellEquipList.Count > 0)
            {
                //出售装备 添加金币
                data.AddGold(int.Parse(shopTr.Find("售价/num").GetComponent<Text>().text));
            }

            for (int i = 0; i < sellEquipList.Count; i++)
            {
                data.Items.RemoveAt(sellEquipList[i] - move);
                move++;
            }
            shaked = false;
            BagTexiao(false);
            tr.Find("底/删除").gameObject.SetActive(true);
            tr.Find("底/删除中").gameObject.SetActive(false);
            // A pending item ID in data.tempId is added once the sold items are gone, then zeroed.
            // The grid then goes back to page 1.
            if (data.tempId > 0)
            {
                data.AddToBag(data.tempId);
                data.tempId = 0;
            }

            pageIndex = 1;
            transform.Find("商店/售价").gameObject.SetActive(false);
            data.FlushBagInfo(transform.Find("背包"), 1);
            transform.Find("金币/num").GetComponent<Text>().text = data.Gold.ToString();
        }
        else if (go.name.StartsWith("衣服"))
        {
            if (shaked)
            {
                return;
            }
            if (sellEquipList == null)
            {
                sellEquipList = new List<int>();
            }
            else
            {
                sellEquipList.Clear();
            }
            transform.Find("商店/售价/num").GetComponent<Text>().text = "0";
            go.gameObject.SetActive(false);
            ViewCharacterEquip = true;
            //穿戴和仓库身上的装备
            ViewEquipOnCharacter();
        }
        else  //包裹或者仓库中的装备
        {
            if (ViewCharacterEquip)
            {
                if (sellEquipList == null)
                {
                    sellEquipList = new List<int>();
                }
                else
                {
                    sellEquipList.Clear();
                }
                transform.Find("商店/售价/num").GetComponent<Text>().text = "0";
            }
            Transform tr1 = go.transform;
            // A locked tab opens the bag unlock prompt. The tab already selected does nothing. Any
            // other tab shows that page of Items.
            if (tr1.Find("lock").gameObject.activeSelf)
            {
                MentionUnlockBag(1);
            }
            else
            {
                if (tr1.Find("选中").gameObject.activeSelf)
                {
                    return;
                }
                ViewCharacterEquip = false;
                transform.Find("背包/底/衣服未选中").gameObject.SetActive(true);
                pageIndex = int.Parse(tr1.name);
                data.FlushBagInfo(transform.Find("背包"), pageIndex, shaked);
            }
            // Outside the smithy the equipped-gear toggle is hidden and the view is forced to
            // Items, so only FrameType 2 lets equipped gear be viewed.
            if (FrameType != 2)
            {
                ViewCharacterEquip = false;
                transform.Find("背包/底/衣服选中").gameObject.SetActive(false);
                transform.Find("背包/底/衣服未选中").gameObject.SetActive(false);
            }
        }
    }

    //关闭本界面
    private void ClosedFrame(GameObject go)
    {
        SoundManager.Play("Sfx/UI/返回按键音");
        Panels.Back();
    }
    
    //标签1,2,3 点击 事件
    private void SwitchSmithyLabel(GameObject go)
    {
        int index = int.Parse(go.name.Split('_')[1]);

        EnterSmithy(index);
    }

    //进入铁匠铺 type:1表示强化，2表示洗练，3表示附魔
    private void EnterSmithy(int type)
    {
        if (curSelectedTab != 0)
        {
            SoundManager.Play("Sfx/UI/标签页按键音");
        }
        curSelectedTab = type;
        shaked = false;
        BagTexiao(false);
        Transform tr = transform.Find("铁匠铺");

        for (int k = 1; k <= 3; k++)
        {
            if (k == type)
            {
                tr.Find("标签_" + k.ToString()+"_1").gameObject.SetActive(false);
                tr.Find("标签_" + k.ToString()+"_2").gameObject.SetActive(true);
            }
            else
            {
                tr.Find("标签_" + k.ToString() + "_1").gameObject.SetActive(true);
                tr.Find("标签_" + k.ToString() + "_2").gameObject.SetActive(false);
            }
        }

        tr.Find("强化").gameObject.SetActive(false);
        tr.Find("洗练").gameObject.SetActive(false);
        tr.Find("附魔").gameObject.SetActive(false);

        CancelChoise();
        dragItem = null;
        dragItemParent = null;
        if (type == 1)
        {
            tr = tr.Find("强化");
            tr.Find("成功率").gameObject.SetActive(false);
            tr.Find("cost").gameObject.SetActive(false);
            tr.Find("装备/强化底").gameObject.SetActive(false);
            tr.Find("材料/强化底").gameObject.SetActive(false);
            tr.Find("说明").GetComponent<Text>().SetTextContent("请放入强化装备");
            GrayAndClick(tr.Find("按钮"), true, false);
            strongIndex = -1;
            strongMatIndex = -1;
            //刷新装备界面
            ViewEquipOnCharacter();
            tr.gameObject.SetActive(true);
        }
        else if (type == 2)
        {
            tr = tr.Find("洗练");
            tr.Find("desc1").gameObject.SetActive(true);
            tr.Find("cost").gameObject.SetActive(false);
            tr.Find("装备/底").gameObject.SetActive(false);
            for (int i = 1; i <= 3; i++)
            {
                Transform tr1 = tr.Find("洗练属性_" + i.ToString());
                tr1.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_01");
                tr1.GetChild(0).gameObject.SetActive(false);
                tr1.GetChild(1).gameObject.SetActive(false);
                tr1.gameObject.GrayUIImage(false, false);
                tr1.Find("洗练").gameObject.SetActive(false);
            }
            tr.Find("按钮").gameObject.GrayUIImage(true, false);
            tr.gameObject.SetActive(true);
        }
        else if (type == 3)
        {
            tr = tr.Find("附魔");
            tr.Find("desc1").gameObject.SetActive(false);
            tr.Find("desc2").gameObject.SetActive(false);
            tr.Find("cost").gameObject.SetActive(false);
            tr.Find("成功率").gameObject.SetActive(false);
            tr.Find("说明").gameObject.SetActive(true);
            tr.Find("装备/附魔底").gameObject.SetActive(false);
            
            tr.gameObject.SetActive(true);
            FumoIndex = -1;
            FumoMatIndex = -1;
            //材料滑动
            Transform sv = tr.Find("Scroller/ScrCtrl");

            GameObject go1 = Resources.Load<GameObject>("Shop/附魔");
            sv.GetComponent<ScrCtrl>().StartScrollView(go1, enchantingKeys.Count, SetFumoItem);
            GrayAndClick(tr.GetChild(0), true, false);
        }
        transform.Find("详情").gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the recipe key from the row name, then shows both attribute ranges, the success rate
    /// (pro) and the gold cost. The enchant button is enabled only when all three cost items are
    /// owned.
    /// </summary>
    private void FumoMatClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        //这样每次点击都会查询表格，有损性能
        Transform tr = ironTr.Find("附魔");
        EnchantingStruct es = Parser.GetEnchanting(go.name);
        tr.Find("说明").gameObject.SetActive(false);
        GameData data = GameData.Instance();
        Transform ft = tr.Find("desc1");
        ft.gameObject.SetActive(true);
        ft.GetComponent<Text>().SetTextContent(data.GetAttrName((int)es.atttribute1));
        ft.Find("num").GetComponent<Text>().text = string.Format("{0}-{1}", es.effect1[0], es.effect1[1]);

        ft = tr.Find("desc2");
        ft.gameObject.SetActive(true);
        ft.GetComponent<Text>().SetTextContent(data.GetAttrName((int)es.atttribute2));
        ft.Find("num").GetComponent<Text>().text = string.Format("{0}-{1}", es.effect2[0], es.effect2[1]);

        ft = tr.Find("成功率");
        ft.gameObject.SetActive(true);
        ft.Find("num").GetComponent<Text>().text = es.pro + "%";

        ft = tr.Find("cost");
        ft.gameObject.SetActive(true);
        ft.Find("num").GetComponent<Text>().text = es.cost2[1].ToString();

        //ft 附魔按钮，
        bool flag = true;
        ft = tr.GetChild(0);
        for (int i = 0; i < 3; i++)
        {
            if (!data.IsItemExist(es.cost[i]))
            {
                flag = false;
                break;
            }
        }
        if (flag)
        {
            GrayAndClick(ft, false, true);
        }
        else
        {
            GrayAndClick(ft, true, false);
        }

        // Restores the row backgrounds. Padder names fail int.TryParse, which leaves 0, so they
        // are skipped. An even key gets s_01, which matches SetFumoItem giving odd positions s_01,
        // since key n sits at position n - 1.
        Transform tr2 = tr.Find("Scroller/Container");
        for (int i = 0; i < tr2.childCount; i++)
        {
            Transform tmpTr = tr2.GetChild(i);
            int tempIndex = 0;
            int.TryParse(tmpTr.name, out tempIndex);//判断是否是属性item，不是就是padder
            if (tempIndex != 0)
            {
                if ((tempIndex % 2) == 0)
                {
                    tmpTr.GetComponent<Image>().sprite = s_01;
                }
                else
                {
                    tmpTr.GetComponent<Image>().sprite = s_02;
                }
            }
        }
        go.GetComponent<Image>().sprite = s_03;
        FumoMatIndex = int.Parse(go.name);
    }

    //仓库显示
    private void WareHouseShow(int index)
    {
        GameData data = GameData.Instance();
        Transform tr = transform.Find("仓库");
        Transform tr1 = tr.Find("底");
        for (int i = 1; i <= data.WareCount; i++)
        {
            Transform tmp = tr1.Find(i.ToString());
            tmp.Find("lock").gameObject.SetActive(false);
            if (i == index)
            {
                tmp.Find("选中").gameObject.SetActive(true);
                tmp.Find("未选中").gameObject.SetActive(false);
            }
            else
            {
                tmp.Find("选中").gameObject.SetActive(false);
                tmp.Find("未选中").gameObject.SetActive(true);
            }
        }

        for (int i = data.WareCount+1; i <= 4; i++)
        {
            tr1.Find(i.ToString() + "/lock").gameObject.SetActive(true);
        }

        Transform hua = tr.Find("滑轮");
        for (int i = 1; i <= 4; i++)
        {
            Transform tmp = hua.Find(i.ToString());
            if (i == index)
            {
                tmp.gameObject.SetActive(true);
            }
            else
            {
                tmp.gameObject.SetActive(false);
            }
        }

        Transform grid = tr.Find("grid");
        for (int i = 1; i <= 24; i++)
        {
            int rIndex = (index - 1) * 24 + i;
            Transform tmp = grid.GetChild(i - 1).Find("仓库物品");
            if (rIndex <= data.WareHouse.Count)
            {
                Item item = data.WareHouse[rIndex - 1];
                EquipmentStruct ep = Parser.GetEquipment(item.ID.ToString());

                if (item.ID > 1000)
                {//是装备
                    EquipItem ei = data.WareHouse[rIndex - 1] as EquipItem;
                    tmp.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_" + ep.quality);
                    tmp.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + ep.pic);
                    tmp.Find("num").gameObject.SetActive(false);
                    if (ei.Level > 0)
                    {
                        tmp.Find("lv").GetComponent<Text>().text = ei.Level == 10 ? "max" : "+" + ei.Level.ToString();
                        tmp.Find("lv").gameObject.SetActive(true);
                    }
                    else
                    {
                        tmp.Find("lv").gameObject.SetActive(false);
                    }
                }
                else
                {//材料
                    tmp.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/物品框_物品");
                    tmp.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon/" + Parser.GetItem(item.ID.ToString()).pic);
                    tmp.Find("lv").gameObject.SetActive(false);
                    tmp.Find("num").gameObject.SetActive(true);
                    tmp.Find("num").GetComponent<Text>().text = item.StackSize.ToString();
                }
                tmp.GetChild(0).name = (rIndex - 1).ToString();
                tmp.gameObject.SetActive(true);
            }
            else
            {
                tmp.gameObject.SetActive(false);
            }
            tmp.Find("choise").gameObject.SetActive(false);
        }
    }

    //仓库界面中 物品释放效果
    private void WareItemRelease(GameObject go)
    {
        GameData data = GameData.Instance();
        BagItemReturn();
        if (go.name.StartsWith("背包"))
        {
            if (data.Items.Count == 24 * data.PackCount)
            {
                MentionUnlockBag(1);
                return;
            }
            int index = int.Parse(dragItem.GetChild(0).name);
            Item it = data.WareHouse[index];
            if (it.ID > 1000)
            {
                data.Items.Add(it);
            }
            else
            {
                for (int i = 0; i < data.Items.Count; i++)
                {
                    if (data.Items[i].ID == it.ID)
                    {
                        if (data.Items[i].StackSize + it.StackSize <= 10)
                        {
                            data.Items[i].StackSize += it.StackSize;
                            it.StackSize = 0;
                            break;
                        }
                        it.StackSize -= 10 - data.Items[i].StackSize;
                        data.Items[i].StackSize = 10;

                    }
                }
                if (it.StackSize > 0)
                {
                    data.Items.Add(it);
                }
            }

            // Removed from the warehouse by the index parsed before any change. The bag is redrawn
            // only when it is showing Items.
            data.WareHouse.RemoveAt(index);
            WareHouseShow(wareIndex);
            if (!ViewCharacterEquip) data.FlushBagInfo(transform.Find("背包"), pageIndex, shaked);
        }
    }

    //弹窗提示仓库容量不足 或者背包容量不足
    private void MentionUnlockBag(int type)
    {
        Transform tr = transform.Find("确认");
        tr.Find("确认").gameObject.SetActive(false);
        tr.Find("grid").gameObject.SetActive(false);

        GameData data = GameData.Instance();
        if (type == 2 && data.WareCount == 4)
        {
            tr.Find("desc").GetComponent<Text>().SetTextContent("仓库已满");
            tr.Find("确认").gameObject.SetActive(true);
            return;
        }

        if (type == 1 && data.PackCount == 4)
        {
            tr.Find("desc").GetComponent<Text>().SetTextContent("背包已满");
            tr.Find("确认").gameObject.SetActive(true);
            return;
        }
        if (type == 1)
        {
            switch (data.PackCount)
            {
                case 1:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充背包",(int)ElargeCost.bag2);
                    break;
                case 2:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充背包", (int)ElargeCost.bag3);
                    break;
                case 3:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充背包", (int)ElargeCost.bag4);                    
                    break;
                default:
                    break;
            }
        }
        if (type == 2)
        {
            switch (data.WareCount)
            {
                case 1:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充仓库", (int)ElargeCost.ware2);
                    break;
                case 2:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充仓库", (int)ElargeCost.ware3);
                    break;
                case 3:
                    tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费{0}钻扩充仓库", (int)ElargeCost.ware4);                    
                    break;
                default:
                    break;
            }
        }
        EnlargeType = type;
        tr.Find("grid").gameObject.SetActive(true);

        tr.gameObject.SetActive(true);
    }
    //扩充仓库
    private void EnlargeStore(GameObject go)
    {
        int cost = 0;
        GameData data = GameData.Instance();
        if (EnlargeType == 1)
        {
            //扩包
            switch (data.PackCount)
            {
                case 1:
                    cost = (int)ElargeCost.bag2;
                    break;
                case 2:
                    cost = (int)ElargeCost.bag3;
                    break;
                case 3:
                    cost = (int)ElargeCost.bag4;
                    break;
            }
        }
        else
        {
            //扩仓
            switch (data.WareCount)
            {
                case 1:
                    cost = (int)ElargeCost.ware2;
                    break;
                case 2:
                    cost = (int)ElargeCost.ware3;
                    break;
                case 3:
                    cost = (int)ElargeCost.ware4;
                    break;
            }
        }
        if (data.Gem < cost)
        {
            Transform tr = transform.Find("确认");
            GoldGemLackMention(11);
            return;
        }
        data.AddGem(-cost);
        transform.Find("钻石/num").GetComponent<Text>().text = data.Gem.ToString();
        if (EnlargeType == 1)
        {
            data.PackCount++;
            pageIndex = data.PackCount;
            data.FlushBagInfo(transform.Find("背包"), pageIndex, shaked);
            transform.Find("背包/底/衣服未选中").gameObject.SetActive(true);
        }
        else
        {
            data.WareCount++;
            wareIndex = data.WareCount;
            WareHouseShow(wareIndex);
        }
        transform.Find("确认").gameObject.SetActive(false);
    }

    //仓库界面 仓库 按钮点下后的 处理
    private void WareOprater(GameObject go)
    {
        Transform tr = go.transform;
        if (tr.Find("lock").gameObject.activeSelf)
        {
            MentionUnlockBag(2);
        }
        else
        {
            if (tr.Find("选中").gameObject.activeSelf)
            {
                return;
            }
            wareIndex = int.Parse(tr.name);
            WareHouseShow(wareIndex);
        }
    }

    /// <summary>
    /// 背包装备删除闪烁标记
    /// </summary>
    private void BagTexiao(bool flag)
    {
        Transform tmpTr = transform.Find("背包/biankuang");
        Transform tmpTr1 = transform.Find("背包/guangdian");
        if (flag)
        {
            tmpTr.gameObject.SetActive(true);
            tmpTr1.gameObject.SetActive(true);
        }
        else
        {
            tmpTr.gameObject.SetActive(false);
            tmpTr1.gameObject.SetActive(false);
        }
    }

    private bool isStrongArrowTipShowing()
    {
        return strongArrowTip.gameObject.activeSelf;
    }

    /// <summary>
    /// Places the arrow 70 units above the target slot's local position. The arrow and slot share a
    /// parent, so this places it in the same space. The two other Show*ArrowTip methods use the
    /// same offset.
    /// </summary>
    private void ShowStrongArrowTipShow(Transform tr)
    {
        strongArrowTip.localPosition = tr.localPosition + new Vector3(0f, 70f, 0f);
        strongArrowTip.gameObject.SetActive(true);
    }

    private void HideStrongArrowTipShow()
    {
        strongArrowTip.gameObject.SetActive(false);
    }

    private bool isXiLianArrowTipShow()
    {
        return xilianArrowTip.gameObject.activeSelf;
    }

    private void ShowXiLianArrowTipShow(Transform tr)
    {
        xilianArrowTip.localPosition = tr.localPosition + new Vector3(0f, 70f, 0f);
        xilianArrowTip.gameObject.SetActive(true);
    }

    private void HideXiLianArrowTipShow()
    {
        xilianArrowTip.gameObject.SetActive(false);
    }


    private bool isFuMoArrowTipShowing()
    {
        return fumoArrowTip.gameObject.activeSelf;
    }

    private void ShowFuMoArrowTip(Transform tr)
    {
        fumoArrowTip.localPosition = tr.localPosition + new Vector3(0f, 70f, 0f);
        fumoArrowTip.gameObject.SetActive(true);
    }

    private void HideFuMoArrowTip()
    {
        fumoArrowTip.gameObject.SetActive(false);
    }

    private void ShowStrongZoneTip()
    {
        strongZoneTip.gameObject.SetActive(true);
    }

    private void HideStrongZoneTip()
    {
        strongZoneTip.gameObject.SetActive(false);
    }

    private void ShowXiLianZoneTip()
    {
        xilianZoneTip.gameObject.SetActive(true);
    }

    private void HideXiLianZoneTip()
    {
        xilianZoneTip.gameObject.SetActive(false);
    }

    private void ShowFuMoZoneTip()
    {
        fumoZoneTip.gameObject.SetActive(true);
    }

    private void HideFuMoZoneTip()
    {
        fumoZoneTip.gameObject.SetActive(false);
    }

    //是否显示 装备不装备  
    private void LetEquipShow(bool flag,bool viewEquip)
    {
        Transform tmp = bagTr.Find("底");
        ViewCharacterEquip = viewEquip;
        if (flag)
        {
            tmp.Find("衣服选中").gameObject.SetActive(true);
            tmp.Find("衣服未选中").gameObject.SetActive(true);
            ViewEquipOnCharacter();
        }
        else
        {
            tmp.Find("衣服选中").gameObject.SetActive(false);
            tmp.Find("衣服未选中").gameObject.SetActive(false);
        }        
    }

    //是否显示 普通装备 和 消耗品
    private void LetNoEquipShow(bool flag,int page)
    {
        Transform tmp = bagTr.Find("底");
        if (flag)
        {
            for (int i = 1; i <= 4; i++)
            {
                tmp.Find(i.ToString()).gameObject.SetActive(true);
            }
            pageIndex = page;
        }
        else
        {
            for (int i = 1; i <= 4; i++)
            {
                tmp.Find(i.ToString()).gameObject.SetActive(false);
            }
        }
    }

    //是否显示删除
    private void LetFunctionShow(bool flag)
    {
        Transform tmp = bagTr.Find("底");
        if (flag)
        {
            tmp.Find("删除").gameObject.SetActive(true);
            tmp.Find("删除中").gameObject.SetActive(true);
        }
        else
        {
            tmp.Find("删除").gameObject.SetActive(false);
            tmp.Find("删除中").gameObject.SetActive(false);
        }
    }
}
