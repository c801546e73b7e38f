/*
 * Drives a three-tab character screen: an equipment tab where items are dragged between a 24-cell
 * bag grid and eight worn slots, a skill tab with an 18-node skill tree, six skill slots and
 * attribute-point spending, and a settings tab with sound, language, a monster catalogue and a
 * return-to-town prompt. OnAwake binds pointer and click handlers once, and SwtichLabel then
 * rebuilds whichever tab is shown from GameData. A drag starts in ItemCanvasSet or SkillCanvasSet,
 * which store the dragged transform and its parent in shared fields and lift it onto "层级". The
 * matching Move handler follows the cursor, and the Release handler puts the item back through
 * DragItemReturn before it changes GameData lists. Cells carry their list index in a child's name,
 * so each change to Items or Data.Equips is followed by FlushBagInfo and CharacterEquipSet to
 * renumber them, while shaked switches the bag into a multi-select delete mode and bagOpen tells
 * ConfirmOper which request its shared dialog answers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using torveNia;
using Spine.Unity;
using Sydavo.Game;
using Sydavo.Role;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : UIBehaviour
{
	/// <summary>
	/// Transform being dragged or last pressed. It is null until the first press and is cleared on
	/// a tab switch and when delete mode starts; the release handlers dereference it, so they rely
	/// on a press having set it.
	/// </summary>
	private Transform dragItem;

	/// <summary>
	/// Original parent of dragItem, used by DragItemReturn to put it back after it was lifted onto
	/// "层级". Skill handlers also read its name to tell tree nodes (numeric names) from slots
	/// ("技能装备_n").
	/// </summary>
	private Transform dragItemParent;

	/// <summary>
	/// Bag page passed to FlushBagInfo. It is reset to 1 on entering the equipment tab and after a
	/// delete, and set to the newly bought page after a purchase.
	/// </summary>
	private int pageIndex;

	/// <summary>
	/// True while the bag is in delete mode: drags are ignored, bag clicks toggle the "叹号" mark,
	/// and the flag is passed on to every FlushBagInfo call.
	/// </summary>
	private bool shaked;

	/// <summary>
	/// Bag indices marked for deletion in delete mode; sorted ascending before removal.
	/// </summary>
	private List<int> deleteEquipList;

	private bool draging;

	/// <summary>
	/// Selects what the confirm button of the shared "确认" dialog does in ConfirmOper: 2 to 4 buy
	/// that bag page, 0 resets attribute points, and -1 (set after a gem shortage) closes the
	/// dialog and broadcasts "Open_Charge".
	/// </summary>
	private int bagOpen = 0;

	/// <summary>
	/// Monster id shown in the "图鉴" detail view; set by MasterDetailInfo and stepped by
	/// MasterSwitch.
	/// </summary>
	private int viewMasterId;

	/// <summary>
	/// Equipment part numbers as compared with EquipmentStruct.part; the same number is the child
	/// name of the matching slot under "装备/人物" (1 to 8).
	/// </summary>
	private enum WeaponType
	{
		weapon = 1,
		cloth,
		helmet,
		shoes,
		glove,
		shield,
		ring,
		necklace
	}

	/// <summary>
	/// Active tab (1 to 3), or 0 after OnDisable; while it is 0 the next SwtichLabel call skips the
	/// tab sound.
	/// </summary>
	private int curSelectedTab;

	private Transform bagZoneTip;

	private Transform roleZoneTip;

	private Transform arrowTip;

	private Camera guiCamera;

	/// <summary>
	/// True until the first OnEnable finishes; only during that first tab build is
	/// CharacterEquipSet delayed.
	/// </summary>
	private bool firstIn = true;

	/// <summary>
	/// Finds fixed child paths once and binds handlers; a renamed path in the prefab makes Find
	/// return null and this method throw.
	/// </summary>
	public override void OnAwake()
	{
		Transform roleTr = transform.Find("装备/人物");	

		// Character slots 1 to 8 start a drag with ItemCanvasSet and end it in EquipRealseDown,
		// which unequips when released over the bag.
		for (int i = 1; i <= 8; i++)
		{
			Transform tr2 = roleTr.Find(i + "/人物装备底");

			AddPointerDown(tr2.gameObject, ItemCanvasSet);	

			AddPointerMove(tr2.gameObject, ItemMove);

			AddPointerUp(tr2.gameObject, EquipRealseDown);
		}

		Transform bagGridTr = transform.Find("装备/背包/grid");

		Transform tr = bagGridTr.GetChild(0);
 
		// Ensures 24 bag cells exist by cloning the grid's first cell as needed; a grid built with
		// 6 cells gets 18 clones. Each cell's first child is the draggable item and is released
		// through EquipOnCharacter.
		for (int i = 0; i < 24; i++)
		{
			Transform itemTr;

			if (i >= bagGridTr.childCount)
			{
				GameObject item = Instantiate(tr.gameObject);

				Transform trs = item.transform;

				trs.SetParent(bagGridTr);

				// SetParent keeps the world transform by default, so the local scale is reset to
				// one afterwards.
				trs.localScale = Vector3.one;

				itemTr = trs.GetChild(0);
			}
			else
			{
				itemTr = bagGridTr.GetChild(i).GetChild(0);
			}

			AddPointerDown(itemTr.gameObject, ItemCanvasSet);	

			AddPointerMove(itemTr.gameObject, ItemMove);

			AddPointerUp(itemTr.gameObject, EquipOnCharacter);
		}

		roleZoneTip = transform.Find("装备/人物/zonetip");

		bagZoneTip = transform.Find("装备/背包/zonetip");

		arrowTip = transform.Find("装备/人物/arrowtip");
		

		// Bag and worn-item drags convert screen to world with the camera tagged "GuiCamera";
		// SkillMove finds its camera by path instead.
		guiCamera = GameObject.FindGameObjectWithTag("GuiCamera").GetComponent<Camera>();

		AddClick(transform.Find("关闭").gameObject, ClosedFrame);

		//Bag Operator
		Transform optTr = transform.Find("装备/背包/底");

		// Every child under "背包/底" goes to BagOperator, which tells them apart by name: "删除",
		// "删除中" or a numeric page button.
		for (int i = 0; i < optTr.childCount; i++)
		{
			AddClick(optTr.GetChild(i).gameObject, BagOperator);
		}

		//确认操作
		Transform confTr = transform.Find("确认");

		AddClick(confTr.Find("确认").gameObject, ConfirmOper);

		AddClick(confTr.Find("取消").gameObject, ConfirmOper);
		
		AddClick(transform.Find("标签_1_1").gameObject, LabelClick);

		AddClick(transform.Find("标签_2_1").gameObject, LabelClick);

		AddClick(transform.Find("标签_3_1").gameObject, LabelClick);

		//设置属性加点
		Transform attrTr = transform.Find("技能/属性/点击");

		// The i-th child of "点击" and the "+" under the i-th child of "grid2" are bound together;
		// AttrUpLevel reads the attribute id from the name of the "+" button's parent.
		for (int i = 0; i < attrTr.childCount; i++)
		{
			AddClick(attrTr.GetChild(i).gameObject, AttrClick);
			AddClick(attrTr.parent.Find("grid2").GetChild(i).Find("+").gameObject, AttrUpLevel);
		}

		//技能绑定
		Transform skillTr = transform.Find("技能/技能");

		// Tree nodes 1 to 18 drag their "Image" child; the node's own name is the skill id.
		for (int i = 1; i <= 18; i++)
		{
			Transform tTr = skillTr.Find(i + "/Image");

			AddPointerDown(tTr.gameObject, SkillCanvasSet);	

			AddPointerMove(tTr.gameObject, SkillMove);

			AddPointerUp(tTr.gameObject, SkillDragRelease);
		}

		// Skill slots 1 to 6 drag their second child, whose name holds the equipped skill id ("0"
		// when empty).
		for (int i = 1; i <= 6; i++)
		{
			Transform skillTr2 = skillTr.Find("技能装备_" + i).GetChild(1);

			AddPointerDown(skillTr2.gameObject, SkillCanvasSet);	

			AddPointerMove(skillTr2.gameObject, SkillMove);

			AddPointerUp(skillTr2.gameObject, SkillDragRelease);
		}

		//reset attr
		Transform resetTr = transform.Find("技能/属性/重置/重置");
		AddClick(resetTr.gameObject, AttrReset);

		//图鉴
		Transform tuTr = transform.Find("图鉴");

		// The backdrop and its "Image" both route to CloseTujian, which closes only when the
		// backdrop itself was clicked.
		AddClick(tuTr.gameObject, CloseTujian);

		AddClick(tuTr.Find("Image").gameObject, CloseTujian);

		AddClick(tuTr.Find("左").gameObject, MasterSwitch);

		AddClick(tuTr.Find("右").gameObject, MasterSwitch);

		AddClick(transform.Find("设置/开关/音乐开关").gameObject, MusicClose);

		AddClick(transform.Find("设置/开关/语言开关").gameObject, SwitchLanguage);

		AddClick(transform.Find("回城/确认").gameObject, BackToCity);

		AddClick(transform.Find("回城/取消").gameObject, BackToCity);

		// Opens the return-to-town confirmation; BackToCity handles both of its buttons.
		AddClick(transform.Find("设置/回城").gameObject, delegate(GameObject go) { 
			SoundManager.PlayCommonUI();

			transform.Find("回城").gameObject.SetActive(true);
		});

		// Catalogue order comes from the keys of the "Monster" table; SetTujianItem indexes into
		// this list.
		monsterIDs = Parser.GetFileAllKeys("Monster");
	}
	
	/// <summary>
	/// Replaced in OnAwake with the table keys; the initializer keeps it non-null before then.
	/// </summary>
	private List<string> monsterIDs = new List<string>();

	/// <summary>
	/// Each enable hides the equipment detail popup and reopens tab 1, so the panel does not resume
	/// on the tab it was closed on.
	/// </summary>
	void OnEnable()
	{
		transform.Find("装备/人物/详情").gameObject.SetActive(false);

		SwtichLabel(1);

		firstIn = false;
	}

	void OnDisable()
	{
		curSelectedTab = 0;
	}

	private void LabelClick(GameObject go)
	{
		// Tab buttons are named "标签_n_1"; the part after the first underscore is the tab, so
		// "标签_2_1" yields 2.
		int index = int.Parse(go.name.Split('_')[1]);

		SwtichLabel(index);
	}

	/// <summary>
	/// Swaps each tab button between its "_1" and "_2" variants, hides all three content roots,
	/// drops any drag reference, then rebuilds only the chosen tab.
	/// </summary>
	private void SwtichLabel(int index)
	{
		if (curSelectedTab != 0)
		{
			SoundManager.Play("Sfx/UI/标签页按键音");
		}
		
		curSelectedTab = index;

		for (int i = 1; i <= 3; i++)
		{
			if (index == i)
			{
				transform.Find("标签_" + i + "_1").gameObject.SetActive(false);

				transform.Find("标签_" + i + "_2").gameObject.SetActive(true);
			}
			else
			{
				transform.Find("标签_" + i + "_1").gameObject.SetActive(true);

				transform.Find("标签_" + i + "_2").gameObject.SetActive(false);
			}
		}

		transform.Find("装备").gameObject.SetActive(false);

		transform.Find("技能").gameObject.SetActive(false);

		transform.Find("设置").gameObject.SetActive(false);

		dragItem = null;

		dragItemParent = null;

		switch (index)
		{
			// Equipment tab: back to page 1 and out of delete mode, then redraw the bag, the stat
			// readout and the worn slots, and hide all drag hints.
			case 1:
			{
				var gd = GameData.Instance();

				pageIndex = 1;

				shaked = false;

				gd.FlushBagInfo(transform.Find("装备/背包"), pageIndex, shaked);

				AttrSet();

				transform.Find("装备").gameObject.SetActive(true);

				BagTexiao(false);

				// On the first open CharacterEquipSet runs 0.1 s later through a DOTween call that
				// ignores time scale; later opens run it at once.
				if (firstIn)
				{
					DOVirtual.DelayedCall(0.1f, () =>
					{
						CharacterEquipSet();
					}, true);
				}
				else
				{
					CharacterEquipSet();
				}

				SetBagZoneTip(false);

				SetRoleZoneTip(false);

				HideArrowTip();
			}
			break;
			case 2:
			{
				CharacterSkillSet();

				transform.Find("技能").gameObject.SetActive(true);
			}
			break;
			case 3:
			{
				transform.Find("设置").gameObject.SetActive(true);

				SettingEnter();
			}
			break;
		}
	}

	/// <summary>
	/// Gives tr's Image the "Shader/Gray" material or clears it, and sets whether it receives
	/// raycasts; here it disables the return-to-town button outside battle.
	/// </summary>
	public void GrayAndClick(Transform tr, bool gray, bool click)
	{
		if (gray)
		{
			tr.GetComponent<Image>().material = (Resources.Load("Shader/Gray") as Material);
		}
		else
		{
			tr.GetComponent<Image>().material = null;
		}

		tr.GetComponent<Image>().raycastTarget = click;
	}
	

	

	/// <summary>
	/// Fills the settings tab: starts the monster catalogue list, then syncs the sound and language
	/// toggles and the return-to-town button with current state.
	/// </summary>
	private void SettingEnter()
	{
		Transform tr = transform.Find("设置");

		Transform scrollTr = tr.Find("scroll/ScrCtrl");

		GameObject item = Resources.Load<GameObject>("Shop/图鉴");

		// The scroll view gets half the key count as its item count, so 40 keys give 20 entries,
		// each built by SetTujianItem with its index.
		scrollTr.GetComponent<ScrCtrl>().StartScrollView(item, monsterIDs.Count / 2, SetTujianItem);

		Transform soundTr = tr.Find("开关/音乐开关");

		if (SoundManager.GetSoundsStatus())
		{
			soundTr.Find("on").gameObject.SetActive(true);

			soundTr.Find("off").gameObject.SetActive(false);
		}
		else
		{
			soundTr.Find("on").gameObject.SetActive(false);

			soundTr.Find("off").gameObject.SetActive(true);
		}

		

		Transform langTr = transform.Find("设置/开关/语言开关");

		string curLanguage = LocalizationManager.Instance.Language;

		// Any language other than "chinese" shows the "en" marker.
		if (curLanguage.Equals("chinese"))
		{
			langTr.Find("en").gameObject.SetActive(false);

			langTr.Find("ch").gameObject.SetActive(true);
		}
		else
		{
			langTr.Find("en").gameObject.SetActive(true);

			langTr.Find("ch").gameObject.SetActive(false);
		}

		var rc = transform.Find("设置/回城");

		// The return-to-town button can be clicked only in battle; elsewhere it is grayed and
		// ignores raycasts.
		if (LevelGenerator.GetInbattle())
		{
			GrayAndClick(rc, false, true);
		}
		else
		{
			GrayAndClick(rc, true, false);
		}
		
	}

	/// <summary>
	/// Toggles sound, then reads the new status back to set the on/off markers the same way
	/// SettingEnter does.
	/// </summary>
	private void MusicClose(GameObject go)
	{
		SoundManager.PlayCommonUI();

		SoundManager.SoundsToggle();

		Transform tr = transform.Find("设置");

		Transform soundTr = tr.Find("开关/音乐开关");
		
		if (SoundManager.GetSoundsStatus())
		{
			soundTr.Find("on").gameObject.SetActive(true);

			soundTr.Find("off").gameObject.SetActive(false);
		}
		else
		{
			soundTr.Find("on").gameObject.SetActive(false);

			soundTr.Find("off").gameObject.SetActive(true);
		}
	}

	private void TujianScrollView(Vector2 v)
	{

	}

	/// <summary>
	/// Binds one catalogue row: names it after the monster key so MasterTujianClick can parse the
	/// id back, and alternates the background by index parity.
	/// </summary>
	private void SetTujianItem(GameObject go, int index)
	{
		string id = monsterIDs[index];

		MonsterStruct ms = Parser.GetMonster(id);

		Transform tr = go.transform;

		tr.name = ms.key.ToString();

		tr.Find("name").GetComponent<Text>().SetTextContent(ms.name);

		if (index % 2 == 0)
		{
			tr.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/技能_属性_背景_02");
		}
		else{
			tr.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/底背景_16");
		}
		AddClick(go, MasterTujianClick);
	}

	private void MasterTujianClick(GameObject go)
	{
		SoundManager.PlayCommonUI();

		MasterDetailInfo(int.Parse(go.name));
	}

	/// <summary>
	/// Steps the viewed monster through blocks of ten ids per thousand (x001 to x010). Right from
	/// 11010 gives (11+1)*1000+1 = 12001, left from 12001 gives (12-1)*1000+10 = 11010, and other
	/// ids move by one.
	/// </summary>
	private void MasterSwitch(GameObject go)
	{
		SoundManager.PlayCommonUI();

		int x = viewMasterId % 1000;

		if (go.name == "右")
		{
			if (x == 10)
			{
				viewMasterId = (viewMasterId / 1000 + 1) * 1000 + 1;
			}
			else
			{
				viewMasterId += 1;
			}
		}

		if (go.name == "左")
		{
			if (x == 1)
			{
				viewMasterId =  (viewMasterId / 1000 - 1) * 1000 + 10;
			}
			else
			{
				viewMasterId -= 1;
			}
		}

		MasterDetailInfo(viewMasterId);
	}

	private void CloseTujian(GameObject go)
	{
		// Only the backdrop named "图鉴" closes the view; clicks on the inner "Image" arrive here
		// and are ignored.
		if (go.name == "图鉴")
		{
			transform.Find("图鉴").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Opens the detail view for monster id: replaces the previous model under "骨骼" with a fresh
	/// instance, fills the stats from the monster table, and shows or hides the arrows at the
	/// catalogue ends.
	/// </summary>
	private void MasterDetailInfo(int id)
	{
		viewMasterId = id;

		Transform tr = transform.Find("图鉴");

		MonsterStruct ms = Parser.GetMonster(id.ToString());
		
		GameObject master = Resources.Load<GameObject>("Roles/" + ms.model);
		
		// A missing model is logged and the "Roles/哥布林" prefab is used instead, so the view still
		// shows a model.
		if (master == null)
		{
			Debug.LogError(string.Format("{0}资源模型不存在,暂时用哥布林代替", ms.model));

			master = Resources.Load<GameObject>("Roles/哥布林");
		}
		// RoleID is written on the loaded prefab before Instantiate, so the clone starts with this
		// id.
		master.GetComponent<RoleController>().RoleID = id;

		Transform svr = tr.Find("骨骼");

		// Only the first child is destroyed, and Destroy takes effect at the end of the frame.
		if (svr.childCount > 0)
		{
			Destroy(svr.GetChild(0).gameObject);
		}

		GameObject go = Instantiate(master);

		// Layer 5 is Unity's built-in UI layer; the root and its first child are both moved onto
		// it, and sortingOrder 100 raises the Spine renderer's draw order.
		go.layer = 5;

		go.transform.GetChild(0).gameObject.layer = 5;

		SkeletonAnimation sa = go.transform.Find("m").GetComponent<SkeletonAnimation>();

		sa.state.SetAnimation(0, "idle_1", true);

		sa.GetComponent<Renderer>().sortingOrder = 100;

		Transform tr2 = go.transform;

		tr2.SetParent(svr);

		tr2.localScale = new Vector3(120, 120, 120);

		tr2.localPosition = new Vector3(0, -30, 0);

		tr.Find("name/text").GetComponent<Text>().SetTextContent(ms.name);

		tr.Find("金币/text").GetComponent<Text>().text = ms.gold.ToString();

		tr.Find("经验/text").GetComponent<Text>().text = ms.exp.ToString();

		tr.Find("攻击/num").GetComponent<Text>().text = ms.attack[0] + "-" + ms.attack[1];

		// Attack speed buckets: 0.8 shows "快速", 1.2 shows "中速", 1.5 shows "慢速".
		if (ms.speed <= 1)
		{
			tr.Find("攻速").GetComponent<Text>().SetTextContent("快速");
		}
		else if (ms.speed <= 1.25)
		{
			tr.Find("攻速").GetComponent<Text>().SetTextContent("中速");
		}
		else
		{
			tr.Find("攻速").GetComponent<Text>().SetTextContent("慢速");
		}
		
		tr.Find("生命/num").GetComponent<Text>().text = ms.health.ToString();

		tr.Find("防御/num").GetComponent<Text>().text = ms.armor.ToString();

		// A zero elemental value is shown as "--" instead of 0.
		tr.Find("元素/火攻/num").GetComponent<Text>().text = ms.fire == 0 ? "--" : ms.fire.ToString();

		tr.Find("元素/电攻/num").GetComponent<Text>().text = ms.lightning == 0 ? "--" : ms.lightning.ToString();

		tr.Find("元素/冰攻/num").GetComponent<Text>().text = ms.cold == 0 ? "--" : ms.cold.ToString();

		tr.Find("元素/毒攻/num").GetComponent<Text>().text = ms.poison == 0 ? "--" : ms.poison.ToString();

		tr.Find("元素/火防/num").GetComponent<Text>().text = ms.fireres == 0 ? "--" : ms.fireres.ToString();

		tr.Find("元素/电防/num").GetComponent<Text>().text = ms.lightningres == 0 ? "--" : ms.lightningres.ToString();

		tr.Find("元素/冰防/num").GetComponent<Text>().text = ms.coldres == 0 ? "--" : ms.coldres.ToString();

		tr.Find("元素/毒防/num").GetComponent<Text>().text = ms.poisonres == 0 ? "--" : ms.poisonres.ToString();

		if (ms.weakness == 0)
		{
			tr.Find("弱点/无").gameObject.SetActive(true);

			tr.Find("弱点/Image").gameObject.SetActive(false);
		}
		else
		{
			tr.Find("弱点/无").gameObject.SetActive(false);

			tr.Find("弱点/Image").gameObject.SetActive(true);

			// Weakness 1 to 4 picks an icon; any other non-zero value leaves the previous sprite
			// in place.
			switch (ms.weakness)
			{
				case 1:
				{
					tr.Find("弱点/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_火_01");
				}
				break;
				case 2:
				{
					tr.Find("弱点/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_冰_01");
				}
				break;
				case 3:
				{
					tr.Find("弱点/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_电_01");
				}
				break;
				case 4:
				{
					tr.Find("弱点/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/图标_毒_01");
				}
				break;
			}
		}

		tr.Find("左").gameObject.SetActive(true);

		tr.Find("右").gameObject.SetActive(true);

		// Arrows hide at the catalogue ends: ids from 15010 up hide the right one, ids at or below
		// 11001 hide the left one.
		if (id >= 15010)
		{
			tr.Find("右").gameObject.SetActive(false);
		}

		if (id <= 11001)
		{
			tr.Find("左").gameObject.SetActive(false);
		}

		tr.gameObject.SetActive(true);
	}

	//属性
	private void AttrSet()
	{
		// Reapplies worn equipment to the hero's stats and writes rounded values into the three
		// stat blocks. It also hides the life and mana "差值" labels, so it undoes any preview drawn
		// by EquipCompare.
		var gd = GameData.Instance();

		gd.AttchEquipAttr();

		Transform rightTr = transform.Find("装备");

		Transform upTr = rightTr.Find("属性上");

		// The attack range is written as "min-max" with no spaces; EquipCompare later splits this
		// text on '-' and parses both halves.
		upTr.Find("攻击/num").GetComponent<Text>().text = (System.Math.Round(gd.Data.Attack[0]) + "-" + System.Math.Round(gd.Data.Attack[1])).ToString();
		upTr.Find("防御/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Armor).ToString();
		upTr.Find("魔攻/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Power).ToString();

		Transform midTr = rightTr.Find("属性中");
		midTr.Find("暴击/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Critical).ToString();
		midTr.Find("闪避/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Dodge).ToString();
		midTr.Find("穿透/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Noarmor).ToString();
		midTr.Find("幸运/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Luck).ToString();
		midTr.Find("生命回复/num").GetComponent<Text>().text = System.Math.Round(gd.Data.LifeRegen).ToString();
		midTr.Find("魔法回复/num").GetComponent<Text>().text = System.Math.Round(gd.Data.ManaRegen).ToString();
		midTr.Find("额外黄金/num").GetComponent<Text>().text = System.Math.Round(gd.Data.ExtraGold).ToString();
		midTr.Find("额外经验/num").GetComponent<Text>().text = System.Math.Round(gd.Data.ExtraExp).ToString();

		midTr.Find("生命/生命值").GetComponent<Text>().text = ((int)gd.Data.Life).ToString();

		midTr.Find("生命/生命值/差值").gameObject.SetActive(false);

		// Bars fill by current over maximum, so 150 of 200 life gives 0.75.
		midTr.Find("生命/tiao").GetComponent<Image>().fillAmount = (float)(gd.Data.CurLife / gd.Data.Life);

		midTr.Find("魔法/魔法值").GetComponent<Text>().text = ((int)gd.Data.Mana).ToString();

		midTr.Find("魔法/魔法值/差值").gameObject.SetActive(false);

		midTr.Find("魔法/tiao").GetComponent<Image>().fillAmount = (float)(gd.Data.CurMana / gd.Data.Mana);


		Transform botTr = rightTr.Find("属性下");

		botTr.Find("火攻/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Fire).ToString();
		botTr.Find("火防/num").GetComponent<Text>().text = System.Math.Round(gd.Data.AntiFire).ToString();
		botTr.Find("电攻/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Light).ToString();
		botTr.Find("电防/num").GetComponent<Text>().text = System.Math.Round(gd.Data.AntiLight).ToString();
		botTr.Find("冰攻/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Cold).ToString();
		botTr.Find("冰防/num").GetComponent<Text>().text = System.Math.Round(gd.Data.AntiCold).ToString();
		botTr.Find("毒攻/num").GetComponent<Text>().text = System.Math.Round(gd.Data.Poison).ToString();
		botTr.Find("毒防/num").GetComponent<Text>().text = System.Math.Round(gd.Data.AntiPoison).ToString();
	}

	/// <summary>
	/// Rebuilds the eight worn slots from Data.Equips: hides every slot, shows one per equipped
	/// item at the slot named by its part, and broadcasts the visual ids for weapon, shield and
	/// head.
	/// </summary>
	private void CharacterEquipSet()
	{
		GameData gd = GameData.Instance();

		Transform tr = transform.Find("装备");

		Transform roleTr = tr.Find("人物");

		for (int i = 1; i <= 8; i++)
		{
			roleTr.Find(i + "/人物装备底").gameObject.SetActive(false);

			roleTr.Find(i + "/人物装备底").GetChild(1).gameObject.SetActive(false);
		}

		// Fallback ids broadcast for head, weapon and shield when no worn item of that part
		// replaced them during the loop.
		int headId = 3002;

		int weaponId = 3001;

		int shieldId = 3003;

		for (int i = 0; i < gd.Data.Equips.Count; i++)
		{
			EquipmentStruct ep = Parser.GetEquipment(gd.Data.Equips[i].ID.ToString());

			Transform itemTr = roleTr.Find(ep.part.ToString());

			itemTr.Find("人物装备底").GetComponent<Image>().sprite = GetEquipBottom(ep);

			//标示出该格物品在数据列表中的索引
			itemTr.Find("人物装备底").GetChild(0).name = i.ToString();

			itemTr.Find("人物装备底").GetChild(0).GetComponent<Image>().sprite = GetEquipPic(ep);

			itemTr.Find("人物装备底").gameObject.SetActive(true);

			Transform tr2 = itemTr.Find("人物装备底");

			if (gd.Data.Equips[i].Level > 0)
			{
				tr2.Find("lv").gameObject.SetActive(true);

				// Upgrade level 10 reads "max", levels 1 to 9 read "+n", and level 0 hides the
				// label.
				tr2.Find("lv").GetComponent<Text>().text = gd.Data.Equips[i].Level == 10 ? "max" : "+" + gd.Data.Equips[i].Level;
			}
			else
			{
				tr2.Find("lv").gameObject.SetActive(false);
			}

			// Only weapon, shield and helmet parts broadcast a change; the other five parts affect
			// the slot UI alone.
			switch (ep.part)
			{
				case (int)WeaponType.weapon:
				{
					EventKit.Broadcast("change weapon", GameData.Instance().Data.Equips[i].ID);

					weaponId = gd.Data.Equips[i].ID;
				}
				break;
				case (int)WeaponType.shield:
				{
					EventKit.Broadcast("change shield", GameData.Instance().Data.Equips[i].ID);

					shieldId = gd.Data.Equips[i].ID;
				}
				break;
				case (int)WeaponType.helmet:
				{
					EventKit.Broadcast("change head", GameData.Instance().Data.Equips[i].ID);

					headId = gd.Data.Equips[i].ID;
				}
				break;
			}
		}

		if (headId == 3002)
		{
			EventKit.Broadcast("change head", headId);
		}

		if (weaponId == 3001)
		{
			EventKit.Broadcast("change weapon", weaponId);
		}

		if (shieldId == 3003)
		{
			EventKit.Broadcast("change shield", shieldId);
		}

		roleTr.Find("lv").GetComponent<Text>().text = "Lv." + gd.Level;

		// Experience needed is looked up for the current level, and the slider shows gd.Exp
		// divided by it, so 30 of 120 gives 0.25.
		int total = Parser.GetHeroExp(gd.Level.ToString()).exp;

		roleTr.Find("exp").GetComponent<Text>().text = "EXP:" + gd.Exp + "/" + total;

		roleTr.Find("经验底/Slider").GetComponent<Slider>().value = (float)gd.Exp / total;

		roleTr.Find("name").GetComponent<Text>().text = gd.Name;

		roleTr.Find("战力底/酱色字体").GetComponent<Text>().text = gd.CalcCharacterFight().ToString();
	}

	/// <summary>
	/// Frame sprite chosen by quality: quality 3 loads "UI/物品框_3".
	/// </summary>
	private Sprite GetEquipBottom(EquipmentStruct ep)
	{
		return Resources.Load<Sprite>("UI/物品框_" + ep.quality);
	}

	private Sprite GetItemBottom()
	{
		return Resources.Load<Sprite>("UI/物品框_2");
	}

	/// <summary>
	/// Item icon, with a fixed fallback sprite when the pic name has no asset.
	/// </summary>
	private Sprite GetItemPic(ItemStruct Is)
	{
		Sprite sp = Resources.Load<Sprite>("Icon/" + Is.pic);
		
		if (sp == null)
		{
			sp = Resources.Load<Sprite>("Icon/盾牌");
		}

		return sp;
	}

	private Sprite GetEquipPic(EquipmentStruct ep)
	{
		Sprite sp = Resources.Load<Sprite>("Icon/" + ep.pic);
		
		if (sp == null)
		{
			sp = Resources.Load<Sprite>("Icon/dun01");
		}

		return sp;
	}
	
	/// <summary>
	/// Release handler for a worn item: returns it to its slot and, when go's name starts with
	/// "背包", moves it from Data.Equips to the end of Items and redraws both panels and the stats.
	/// </summary>
	private void EquipRealseDown(GameObject go)
	{
		// In delete mode ItemCanvasSet ignores worn items, so there is no drag of one to finish
		// here.
		if (shaked)
		{
			return;
		}

		SetBagZoneTip(false);

		// ItemMove turned raycasts off on the dragged image; they are turned back on before it is
		// returned.
		dragItem.GetComponent<Image>().raycastTarget = true;

		DragItemReturn();

		if (go.name.StartsWith("背包"))
		{
			GameData gameData = GameData.Instance();

			// The icon child's name is the item's index in Data.Equips, as written by
			// CharacterEquipSet.
			int index = int.Parse(dragItem.GetChild(0).name);

			Item equip = gameData.Data.Equips[index];//根据索引定位到物品列表数据中的物品

			gameData.Data.Equips.RemoveAt(index);//从人物穿着装备列表中移除物品

			gameData.Items.Add(equip);

			dragItem.gameObject.SetActive(false);

			// Stats are recomputed from the shortened list before the redraws, which also renumber
			// the index names.
			gameData.AttchEquipAttr();

			gameData.FlushBagInfo(transform.Find("装备/背包"), pageIndex, shaked);

			CharacterEquipSet();

			AttrSet();
		}
	}

	/// <summary>
	/// Release handler for a bag item: returns it to its cell, then, outside delete mode, when go's
	/// name starts with "人物" and the item id is above 1000, moves it from Items into Data.Equips
	/// and sends any item already worn in that part back to the bag.
	/// </summary>
	private void EquipOnCharacter(GameObject go)
	{
		dragItem.GetComponent<Image>().raycastTarget = true;

		DragItemReturn();

		if (shaked) return;

		SetRoleZoneTip(false);

		HideArrowTip();

		int bagIndex = int.Parse(dragItem.GetChild(0).name);

		GameData gd = GameData.Instance();

		// Ids above 1000 are treated as equipment here and cast to EquipItem; lower ids stay in
		// the bag.
		if (go.name.StartsWith("人物") && gd.Items[bagIndex].ID > 1000)
		{
			EquipItem ei = gd.Items[bagIndex] as EquipItem;

			gd.Items.RemoveAt(bagIndex);//装备放到人物上，背包列表中已无该物品

			gd.Data.Equips.Add(ei);//同步数据

			EquipmentStruct ep = Parser.GetEquipment(ei.ID.ToString());

			Transform eqTr = transform.Find("装备/人物/" + ep.part + "/人物装备底");

			if (eqTr.gameObject.activeSelf)//判断是否有替换，如果有，则把换下的装备放回物品背包
			{
				// The slot's index name was written before the Add above, and Add appends, so that
				// index still points at the displaced item; it is appended to Items before being
				// removed from Equips.
				int newIndex = int.Parse(eqTr.GetChild(0).name);

				Item newEquip = gd.Data.Equips[newIndex];

				gd.Items.Add(newEquip);

				gd.Data.Equips.RemoveAt(newIndex);
			}

			dragItem.gameObject.SetActive(false);

			gd.AttchEquipAttr();

			CharacterEquipSet();

			gd.FlushBagInfo(transform.Find("装备/背包"), pageIndex, shaked);

			AttrSet();
		}

		draging = false;
	}

	/// <summary>
	/// Puts dragItem back under dragItemParent at its layout position and recentres it; a null
	/// dragItem does nothing.
	/// </summary>
	private void DragItemReturn()
	{
		if (dragItem != null)
		{
			dragItem.SetParent(dragItemParent);

			// Skill slot icons go back to sibling 1, worn-slot images ("人物装备…") go last, and all
			// others (bag items and tree "Image" nodes) go first; other handlers read children by
			// these indexes.
			if (dragItemParent.name.StartsWith("技能装备"))
			{
				dragItem.SetSiblingIndex(1);
			}
			else if (dragItem.name.StartsWith("人物装备"))
			{
				dragItem.SetAsLastSibling();
			}
			else
			{
				dragItem.SetAsFirstSibling();
			}

			dragItem.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Follows the pointer with the pressed item and shows drop hints; inactive objects and delete
	/// mode are ignored.
	/// </summary>
	private void ItemMove(GameObject go)
	{
		if (!go.activeSelf || shaked) return;

		Transform tran = go.transform;

		tran.GetComponent<Image>().raycastTarget = false;

		tran.position = guiCamera.ScreenToWorldPoint(Input.mousePosition);

		draging = true;

		// More than three children marks a bag item: its child 3 highlight is hidden, and if its
		// Items entry is equipment the character drop zone and an arrow over the matching part
		// slot appear. Otherwise it is a worn item, whose child 1 highlight is hidden and the bag
		// drop zone shown.
		if (tran.childCount > 3)//人物装备上的物品
		{
			tran.GetChild(3).gameObject.SetActive(false);

			GameData gd = GameData.Instance();

			int bagIndex = int.Parse(tran.GetChild(0).name);

			Item eqData = gd.Items[bagIndex];

			if (eqData.ID > 1000)
			{	
				SetRoleZoneTip(true);

				EquipmentStruct ep = Parser.GetEquipment(eqData.ID.ToString());

				ShowArrowTip(ep.part);
			}
		}
		else
		{
			tran.GetChild(1).gameObject.SetActive(false);

			SetBagZoneTip(true);
		}
	}

	/// <summary>
	/// Follows the pointer with a dragged skill icon after highlighting the slots that can take it.
	/// </summary>
	private void SkillMove(GameObject go)
	{
		if (!go.activeSelf) return;

		Transform tran = go.transform;

		// The dragged image was lifted out of its parent, so the parent's former child 2 (the lock
		// or equipped marker) is now child 1. A locked node ("未开启") or an already equipped one
		// (active "开启") is not dragged.
		if (dragItemParent.GetChild(1).name == "未开启"
		    || dragItemParent.GetChild(1).gameObject.activeSelf && dragItemParent.GetChild(1).name == "开启"
			)
		{
			return;
		}

		// Dragging from the tree highlights slots 1 to 3 for mode 1 skills and slots 4 to 6 for
		// any other mode.
		if (!dragItemParent.name.StartsWith("技能装备"))
		{
			int index = int.Parse(dragItemParent.name);

			Transform skTr = transform.Find("技能/技能");

			if (Parser.GetSkill(index.ToString()).mode == 1)
			{
				for (int i = 1; i <= 3; i++)
				{
					skTr.Find("技能装备_" + i + "/choise").gameObject.SetActive(true);
				}
			}
			else
			{
				for (int i = 4; i <= 6; i++)
				{
					skTr.Find("技能装备_" + i + "/choise").gameObject.SetActive(true);
				}
			}
		}

		

		tran.GetComponent<Image>().raycastTarget = false;

		// The camera is found by path under the panel's grandparent, not through the guiCamera
		// field.
		Camera camera = transform.parent.parent.Find("GuiCamera").GetComponent<Camera>();

		tran.position = camera.ScreenToWorldPoint(Input.mousePosition);

		draging = true;
	}

	/// <summary>
	/// Press handler for skill icons: moves the "choise" highlight from the previous parent to the
	/// new one, records the drag pair, lifts the icon onto "层级" and shows its description.
	/// </summary>
	private void SkillCanvasSet(GameObject go)
	{
		if (dragItemParent != null  && dragItemParent.Find("choise") != null)
		{
			dragItemParent.Find("choise").gameObject.SetActive(false);
		}

		dragItem = go.transform;

		dragItemParent = go.transform.parent;

		dragItemParent.Find("choise").gameObject.SetActive(true);

		dragItem.SetParent(transform.Find("层级"));

		// SkillClick runs after dragItemParent is set because tree icons named "Image" take their
		// skill id from it.
		SkillClick(go);
	}

	/// <summary>
	/// Press handler for bag and worn items; in delete mode only bag items pass. The previous
	/// item's highlight is cleared (child 3 for bag items, child 1 for worn ones) before the new
	/// item is recorded and lifted onto "层级".
	/// </summary>
	private void ItemCanvasSet(GameObject go)
	{
		if (shaked && !go.name.StartsWith("背包"))
		{
			return;
		}

		if (dragItem != null)
		{
			if (dragItem.childCount > 3)
			{
				dragItem.GetChild(3).gameObject.SetActive(false);
			}
			else
			{
				dragItem.GetChild(1).gameObject.SetActive(false);
			}
		}

		dragItem = go.transform;

		dragItemParent = go.transform.parent;

		dragItem.SetParent(transform.Find("层级"));

		EquipClick(go);
	}

	private void ClosedFrame(GameObject go)
	{
		SoundManager.Play("Sfx/UI/返回按键音");

		Panels.Back();
	}
	
	/// <summary>
	/// Selection on press. A bag item in delete mode toggles its "叹号" mark and its index in
	/// deleteEquipList; otherwise the highlight and detail popup are shown. A bag item whose "new"
	/// marker is active loses it, and NewGet is cleared on its Items entry.
	/// </summary>
	private void EquipClick(GameObject go)
	{
		SoundManager.PlayCommonUI();

		Transform tr = go.transform;

		GameData gData = GameData.Instance();

		if (go.name.StartsWith("背包"))
		{
			if (shaked)
			{
				if (tr.Find("叹号").gameObject.activeSelf)
				{
					tr.Find("叹号").gameObject.SetActive(false);

					// Marks toggle, so an index is added once and removed here on the next click
					// of the same cell.
					for (int i = 0; i < deleteEquipList.Count; i++)
					{
						if (deleteEquipList[i] == int.Parse(tr.GetChild(0).name))
						{
							deleteEquipList.RemoveAt(i);

							break;
						}
					}
				}
				else
				{
					tr.Find("叹号").gameObject.SetActive(true);

					deleteEquipList.Add(int.Parse(tr.GetChild(0).name));
				}
			}
			else
			{
				tr.GetChild(3).gameObject.SetActive(true);

				ShowEquipDetailInfo(go.transform);
			}

			if (tr.GetChild(2).gameObject.activeSelf)
			{
				tr.Find("new").gameObject.SetActive(false);

				int index = int.Parse(tr.GetChild(0).name);

				gData.Items[index].NewGet = false;
			}
		}
		else
		{
			tr.GetChild(1).gameObject.SetActive(true);

			ShowEquipDetailInfo(go.transform);
		}
	}

	/// <summary>
	/// Ascending int order for the deletion list.
	/// </summary>
	private int DeleteEquipCompare(int e1, int e2)
	{
		return e1.CompareTo(e2);
	}

	/// <summary>
	/// Orders items by descending id, so 3005 comes before 1002.
	/// </summary>
	private int BagItemSortById(Item it1, Item it2)
	{
		return it2.ID.CompareTo(it1.ID);
	}

	/// <summary>
	/// Handles the bag's bottom buttons by name: "删除" enters delete mode, "删除中" removes the marked
	/// items and leaves it, and any other child is a page button that either offers a purchase when
	/// locked or switches page.
	/// </summary>
	private void BagOperator(GameObject go)
	{
		SoundManager.PlayCommonUI();

		GameData gData = GameData.Instance();

		Transform tr = transform.Find("装备/背包");

		if (go.name == "删除")
		{
			shaked = true;

			BagTexiao(true);

			//先关闭背包内物品的选中
			Transform invenTr = tr.Find("grid");

			// The list is created on first use and emptied on each later entry, so marks from an
			// earlier session do not carry over.
			if (deleteEquipList == null)
			{
				deleteEquipList = new List<int>();
			}
			else
			{
				deleteEquipList.Clear();
			}

			tr.Find("底/删除").gameObject.SetActive(false);

			tr.Find("底/删除中").gameObject.SetActive(true);

			// Clears the highlight of the last pressed item and forgets it before the delete
			// session starts.
			if (dragItem != null)
			{
				if (dragItem.childCount > 3)
				{
					dragItem.GetChild(3).gameObject.SetActive(false);
				}
				else
				{
					dragItem.GetChild(1).gameObject.SetActive(false);
				}

				dragItem = null;

				dragItemParent = null;
			}
		}
		else if (go.name == "删除中")
		{
			// Ascending order plus a running offset keeps removals aligned as the list shrinks:
			// marks [2, 5] remove index 2, then 5 - 1 = 4, which is the item that was at 5.
			if (deleteEquipList.Count > 1)
			{
				deleteEquipList.Sort(DeleteEquipCompare);
			}

			int flag = 0;

			for (int i = 0; i < deleteEquipList.Count; i++)
			{
				int itemID = gData.Items[deleteEquipList[i] - flag].ID;

				gData.Items.RemoveAt(deleteEquipList[i] - flag);

				flag++;
			}

			shaked = false;

			BagTexiao(false);

			tr.Find("底/删除").gameObject.SetActive(true);

			tr.Find("底/删除中").gameObject.SetActive(false);

			// A pending id in gData.tempId is added once space was freed: below 1000 as a new
			// stackable Item of size 1, otherwise through EquipItem.CreateEquip; it is then
			// cleared.
			if (gData.tempId > 0)
			{
				if (gData.tempId < 1000)
				{
					Item noequip = new Item();

					noequip.ID = gData.tempId;

					noequip.Stackable = true;

					noequip.StackSize = 1;

					noequip.NewGet = true;

					gData.Items.Add(noequip);
				}
				else
				{
					EquipItem ei = EquipItem.CreateEquip(gData.tempId);

					gData.Items.Add(ei);
				}

				gData.tempId = 0;
			}

			pageIndex = 1;

			gData.FlushBagInfo(transform.Find("装备/背包"), 1, shaked);
		}
		else
		{
			Transform cTr = go.transform;

			// A visible "lock" marks an unbought page, and only the page right after the owned
			// ones can be bought: with PackCount 2, page 3 opens the dialog and page 4 returns.
			if (cTr.Find("lock").gameObject.activeSelf)
			{
				if (int.Parse(cTr.name) > gData.PackCount + 1)
				{
					return;
				}

				Transform conTr = transform.Find("确认");
				

				// Prices shown: page 2 costs 100, page 3 costs 1000, page 4 costs 2000 gems;
				// ConfirmOper charges the same amounts.
				switch (int.Parse(cTr.name))
				{
					case 2:
						conTr.Find("desc").GetComponent<Text>().SetTextContent("是否花费100钻扩充背包");
						break;
					
					case 3:
						conTr.Find("desc").GetComponent<Text>().SetTextContent("是否花费1000钻扩充背包");
						break;
					
					case 4:
						conTr.Find("desc").GetComponent<Text>().SetTextContent("是否花费2000钻扩充背包");
						break;
				}

				// Records which page the dialog is about so its confirm button buys that page.
				bagOpen = int.Parse(cTr.name);

				conTr.gameObject.SetActive(true);
			}
			else
			{
				// Clicking the page already shown does nothing.
				if (cTr.Find("选中").gameObject.activeSelf)
				{
					return;
				}

				pageIndex = int.Parse(cTr.name);

				gData.FlushBagInfo(transform.Find("装备/背包"), pageIndex, shaked);
			}
		}
	}

	/// <summary>
	/// Both dialog buttons hide it; only "确认" broadcasts "hero exit" and steps back twice through
	/// Panels.
	/// </summary>
	private void BackToCity(GameObject go)
	{
		SoundManager.PlayCommonUI();

		transform.Find("回城").gameObject.SetActive(false);

		if (go.name == "确认")
		{
			EventKit.Broadcast("hero exit", 0);
			Panels.Back();
			Panels.Back();
		}
	}

	/// <summary>
	/// Answers the shared "确认" dialog according to bagOpen. "取消" just hides it; a positive bagOpen
	/// tries to buy that bag page, 0 tries the 300-gem attribute reset, and -1 sends the player to
	/// charging.
	/// </summary>
	private void ConfirmOper(GameObject go)
	{
		SoundManager.PlayCommonUI();

		Transform tr = transform.Find("确认");

		GameData gData = GameData.Instance();

		if (go.name == "取消")
		{
			tr.gameObject.SetActive(false);
		}
		else if (bagOpen > 0)
		{
			int fee = 0;

			// fee stays 0 when gems are short or bagOpen is not 2 to 4, which falls through to the
			// shortage message.
			switch (bagOpen)
			{
				case 2:
				{
					if (gData.Gem >= 100)
					{
						fee = 100;
					}
				}
				break;
				case 3:
				{
					if (gData.Gem >= 1000)
					{
						fee = 1000;
					}
				}
				break;
				case 4:
				{
					if (gData.Gem >= 2000)
					{
						fee = 2000;
					}
				}
				break;
			}

			if (fee > 0)
			{
				gData.AddGem(-fee);

				// The bought page becomes the page shown, so PackCount going from 2 to 3 opens
				// page 3; a pending tempId item is then placed as in the delete path.
				gData.PackCount++;

				pageIndex = gData.PackCount;

				if (gData.tempId > 0)
				{
					if (gData.tempId < 1000)
					{
						Item noequip = new Item();

						noequip.ID = gData.tempId;

						noequip.Stackable = true;

						noequip.StackSize = 1;

						noequip.NewGet = true;

						gData.Items.Add(noequip);
					}
					else
					{
						EquipItem ei = EquipItem.CreateEquip(gData.tempId);

						gData.Items.Add(ei);
					}

					gData.tempId = 0;
				}

				gData.FlushBagInfo(transform.Find("装备/背包"), pageIndex, shaked);

				tr.gameObject.SetActive(false);
			}
			else
			{
				// The dialog stays open with the shortage text, and bagOpen -1 makes the next
				// confirm route to "Open_Charge".
				tr.Find("desc").GetComponent<Text>().SetTextContent("钻石不足，到商店进行购买");

				bagOpen = -1;
			}
		}
		else if (bagOpen == 0)//属性点重置
		{
			if (gData.Gem < 300)
			{
				tr.Find("desc").GetComponent<Text>().SetTextContent("钻石不足，到商店进行购买");

				bagOpen = -1;
			}
			else
			{
				gData.AddGem(-300);

				// Reset grants three points per level, so level 12 gets 36, and empties every
				// spent allocation before the skill tab is redrawn.
				gData.Data.AttrPoint = gData.Level * 3;

				gData.Data.AttrDir.Clear();

				transform.Find("技能/属性/属性点/属性刷新").GetComponent<ParticleSystem>().Play();

				CharacterSkillSet();

				tr.gameObject.SetActive(false);
			}
		}
		else if (bagOpen == -1)
		{
			tr.gameObject.SetActive(false);

			EventKit.Broadcast("Open_Charge");
		}
	}
	
	/// <summary>
	/// Fills the detail popup for a pressed item, reading Data.Equips for names starting with "人物"
	/// and Items otherwise, by the index in child 0's name. For ids above 1000 the stat readout is
	/// redrawn, and bag equipment also gets a comparison against the worn item of the same part.
	/// </summary>
	private void ShowEquipDetailInfo(Transform tr)
	{
		EquipItem ei = null;

		int type = 0;

		GameData gData = GameData.Instance();

		int equipId = 0;
		
		if (tr.name.StartsWith("人物"))
		{
			type = 1;
			
			ei = gData.Data.Equips[int.Parse(tr.GetChild(0).name)];

			equipId = ei.ID;
		}
		else
		{
			type = 2;

			equipId =  gData.Items[int.Parse(tr.GetChild(0).name)].ID;

			ei = gData.Items[int.Parse(tr.GetChild(0).name)] as EquipItem;
		}

		Transform trInfo = transform.Find("装备/人物/详情");
		
		gData.ShowEquipDetailInfo(trInfo, equipId, ei);
		
		if (equipId > 1000)
		{
			// AttrSet runs before EquipCompare because it writes the plain numbers EquipCompare
			// parses and removes coloured text from an earlier preview that int.Parse could not
			// read.
			AttrSet();

			if (type == 2)
			{
				EquipCompare(ei);
			}				
		}
	}

	/// <summary>
	/// Previews how wearing ei would change the displayed stats: for each stat it sums ei's
	/// contribution, subtracts that of the worn item in the same part if there is one, and rewrites
	/// the value green when higher or red when lower, leaving equal values untouched.
	/// </summary>
	private void EquipCompare(EquipItem ei)
	{
		EquipmentStruct ep1 = Parser.GetEquipment(ei.ID.ToString());

		GameData gData = GameData.Instance();

		EquipItem tempItem = null;
		
		EquipmentStruct ep2 = null;
		
		// Stops at the first worn item in the same part, so ep2 is that item's template whenever
		// tempItem is set.
		for (int i = 0; i < gData.Data.Equips.Count; i++)
		{
			ep2 = Parser.GetEquipment(gData.Data.Equips[i].ID.ToString());
			
			if (ep2.part == ep1.part)
			{
				tempItem = gData.Data.Equips[i];
				break;
			}
		}

		Transform rightTr = transform.Find("装备");

		Transform upTr = rightTr.Find("属性上");
		
		int damageMin = 0;
		
		int damageMax = 0;

		// Stat ids as used here: 9 minimum and 10 maximum damage, 1 both, 6 armor, 5 life, 8
		// power, 7 mana. Origins count only for damage (when the template has an attack list),
		// armor and life; an Origins value is assigned, while Effects add on top.
		if (ep1.attack.Count > 0)
		{
			for (int i = 0; i < ei.Origins.Count; i++)
			{
				if (ei.Origins[i].ID == 9)
				{
					damageMin = (int)Math.Round(ei.Origins[i].Value);
				}

				if (ei.Origins[i].ID == 10)
				{
					damageMax = (int)Math.Round(ei.Origins[i].Value);
				}
			}
		}
		
		for (int i = 0; i < ei.Effects.Count; i++)
		{
			if (ei.Effects[i].ID == 1)
			{
				damageMin += (int)Math.Round(ei.Effects[i].Value);

				damageMax += (int)Math.Round(ei.Effects[i].Value);
			}
			else if (ei.Effects[i].ID == 9)
			{
				damageMin += (int)Math.Round(ei.Effects[i].Value);
			}
			else if (ei.Effects[i].ID == 10)
			{
				damageMax += (int)Math.Round(ei.Effects[i].Value);
			}
		}

		if (tempItem != null)
		{
			if (ep2.attack.Count > 0)
			{
				for (int i = 0; i < tempItem.Origins.Count; i++)
				{
					if (tempItem.Origins[i].ID == 9)
					{
						damageMin -= (int)Math.Round(tempItem.Origins[i].Value);
					}

					if (tempItem.Origins[i].ID == 10)
					{
						damageMax -= (int)Math.Round(tempItem.Origins[i].Value);
					}
				}
			}
			for (int i = 0; i < tempItem.Effects.Count; i++)
			{
				if (tempItem.Effects[i].ID == 1)
				{
					damageMin -= (int)Math.Round(tempItem.Effects[i].Value);

					damageMax -= (int)Math.Round(tempItem.Effects[i].Value);
				}
				else if (tempItem.Effects[i].ID == 9)
				{
					damageMin -= (int)Math.Round(tempItem.Effects[i].Value);
				}
				else if (tempItem.Effects[i].ID == 10)
				{
					damageMax -= (int)Math.Round(tempItem.Effects[i].Value);
				}
			}
		}

		Transform dTr = upTr.Find("攻击/num");

		string desc = dTr.GetComponent<Text>().text;

		// Splits the "min-max" text written by AttrSet; "10-20" with damageMin 3 and damageMax -2
		// becomes a green 13, "-", and a red 18.
		int minDamage = int.Parse(desc.Split('-')[0]);

		int maxDamage = int.Parse(desc.Split('-')[1]);

		desc = string.Empty;

		if (damageMin > 0)
		{
			desc = "<color=#00FF00FF>" + (minDamage + damageMin) + "</color>";
		}
		else if (damageMin == 0)
		{
			desc = minDamage.ToString();
		}
		else
		{
			desc = "<color=#FF0000FF>" + (minDamage + damageMin) + "</color>";
		}

		if (damageMax > 0)
		{
			desc =  desc + "-<color=#00FF00FF>" +  (maxDamage + damageMax) + "</color>";
		}
		else if (damageMax == 0)
		{
			desc = desc + "-" + maxDamage;
		}
		else
		{
			desc =  desc + "-<color=#FF0000FF>" + (maxDamage + damageMax) + "</color>";
		}

		dTr.GetComponent<Text>().text = desc;

		int damageArmor = 0;

		for (int i = 0; i < ei.Origins.Count; i++)
		{
			if (ei.Origins[i].ID == 6)
			{
				damageArmor = (int)Math.Round(ei.Origins[i].Value);
			}
		}

		for (int i = 0; i < ei.Effects.Count; i++)
		{
			if (ei.Effects[i].ID == 6)
			{
				damageArmor += (int)Math.Round(ei.Effects[i].Value);
			}
		}

		if (tempItem != null)
		{
			for (int i = 0; i < tempItem.Origins.Count; i++)
			{
				if (tempItem.Origins[i].ID == 6)
				{
					damageArmor -= (int)Math.Round(tempItem.Origins[i].Value);
				}
			}

			for (int i = 0; i < tempItem.Effects.Count; i++)
			{
				if (tempItem.Effects[i].ID == 6)
				{
					damageArmor -= (int)Math.Round(tempItem.Effects[i].Value);
				}
			}
		}

		dTr = upTr.Find("防御/num");

		int oldArmor = int.Parse(dTr.GetComponent<Text>().text);
		
		// Armor and power change only when the difference is non-zero; an equal value keeps
		// AttrSet's plain number.
		if (damageArmor > 0)
		{
			dTr.GetComponent<Text>().text = "<color=#00FF00FF>" + (oldArmor + damageArmor) + "</color>";
		}
		else if (damageArmor < 0)
		{
			dTr.GetComponent<Text>().text = "<color=#FF0000FF>" + (oldArmor + damageArmor) + "</color>";
		}

		int damagePower = 0;

		for (int i = 0; i < ei.Effects.Count; i++)
		{
			if (ei.Effects[i].ID == 8)
			{
				damagePower += (int)Math.Round(ei.Effects[i].Value);
			}
		}

		if (tempItem != null)
		{
			for (int i = 0; i < tempItem.Effects.Count; i++)
			{
				if (tempItem.Effects[i].ID == 8)
				{
					damagePower -= (int)Math.Round(tempItem.Effects[i].Value);
				}
			}
		}

		dTr = upTr.Find("魔攻/num");

		int oldPower = int.Parse(dTr.GetComponent<Text>().text);
		
		if (damagePower > 0)
		{
			dTr.GetComponent<Text>().text = "<color=#00FF00FF>" + (oldPower + damagePower) + "</color>";
		}
		else if (damagePower < 0)
		{
			dTr.GetComponent<Text>().text = "<color=#FF0000FF>" + (oldPower + damagePower) + "</color>";
		}

		Transform midTr = rightTr.Find("属性中");

		int damageLife = 0;

		for (int i = 0; i < ei.Origins.Count; i++)
		{
			if (ei.Origins[i].ID == 5)
			{
				damageLife = (int)Math.Round(ei.Origins[i].Value);
			}
		}

		for (int i = 0; i < ei.Effects.Count; i++)
		{
			if (ei.Effects[i].ID == 5)
			{
				damageLife += (int)Math.Round(ei.Effects[i].Value);
			}
		}

		if (tempItem != null)
		{
			for (int i = 0; i < tempItem.Origins.Count; i++)
			{
				if (tempItem.Origins[i].ID == 5)
				{
					damageLife -= (int)Math.Round(tempItem.Origins[i].Value);
				}
			}

			for (int i = 0; i < tempItem.Effects.Count; i++)
			{
				if (tempItem.Effects[i].ID == 5)
				{
					damageLife -= (int)Math.Round(tempItem.Effects[i].Value);
				}
			}
		}

		// Life and mana show the difference itself in the "差值" label, such as a green +40, instead
		// of a new total; AttrSet hid these labels beforehand.
		dTr = midTr.Find("生命/生命值/差值");

		if (damageLife > 0)
		{
			dTr.GetComponent<Text>().text = "+<color=#00FF00FF>" + damageLife +  "</color>";

			dTr.gameObject.SetActive(true);
		}
		else if (damageLife < 0)
		{
			dTr.GetComponent<Text>().text = "<color=#FF0000FF>" + damageLife +  "</color>";

			dTr.gameObject.SetActive(true);
		}

		int damageMana = 0;

		for (int i = 0; i < ei.Effects.Count; i++)
		{
			if (ei.Effects[i].ID == 7)
			{
				damageMana += (int)Math.Round(ei.Effects[i].Value);
			}
		}

		if (tempItem != null)
		{
			for (int i = 0; i < tempItem.Effects.Count; i++)
			{
				if (tempItem.Effects[i].ID == 7)
				{
					damageMana -= (int)Math.Round(tempItem.Effects[i].Value);
				}
			}
		}

		dTr = midTr.Find("魔法/魔法值/差值");

		if (damageMana > 0)
		{
			dTr.GetComponent<Text>().text = "+<color=#00FF00FF>" + damageMana +  "</color>";

			dTr.gameObject.SetActive(true);
		}
		else if (damageMana < 0)
		{
			dTr.GetComponent<Text>().text = "<color=#FF0000FF>" + damageMana +  "</color>";

			dTr.gameObject.SetActive(true);
		}

		//CalcEquipDiff
		int damageExtra = 0;

		// The remaining stats use only Effects through CalcEquipDiff, with ids 3, 2, 4 and 11 to
		// 15 for the middle block and 16 to 23 for the elemental block.
		dTr = midTr.Find("暴击/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 3, dTr);

		dTr = midTr.Find("穿透/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 2, dTr);

		dTr = midTr.Find("闪避/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 4, dTr);

		dTr = midTr.Find("幸运/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 11, dTr);

		dTr = midTr.Find("生命回复/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 12, dTr);

		dTr = midTr.Find("魔法回复/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 13, dTr);

		dTr = midTr.Find("额外黄金/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 14, dTr);

		dTr = midTr.Find("额外经验/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 15, dTr);

		Transform botTr = rightTr.Find("属性下");

		dTr = botTr.Find("火攻/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 16, dTr);

		dTr = botTr.Find("冰攻/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 17, dTr);

		dTr = botTr.Find("电攻/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 18, dTr);

		dTr = botTr.Find("毒攻/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 19, dTr);

		dTr = botTr.Find("火防/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 20, dTr);

		dTr = botTr.Find("冰防/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 21, dTr);

		dTr = botTr.Find("电防/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 22, dTr);

		dTr = botTr.Find("毒防/num");

		damageExtra = CalcEquipDiff(ei, tempItem, 23, dTr);
	}
	

	/// <summary>
	/// Sums the Effects with id type on e1, subtracts those on e2 when e2 is non-null, and
	/// recolours tr as its old number plus the difference, which it returns; old 5 with e1 giving 8
	/// and e2 giving 3 shows a green 10.
	/// </summary>
	private int CalcEquipDiff(EquipItem e1, EquipItem e2, int type, Transform tr)
	{
		int diff = 0;
		
		for (int i = 0; i < e1.Effects.Count; i++)
		{
			if (e1.Effects[i].ID == type)
			{
				diff += (int)Math.Round(e1.Effects[i].Value);
			}
		}

		if (e2 != null)
		{
			for (int i = 0; i < e2.Effects.Count; i++)
			{
				if (e2.Effects[i].ID == type)
				{
					diff -= (int)Math.Round(e2.Effects[i].Value);
				}
			}
		}

		// tr must still hold a plain integer, as AttrSet writes it.
		int old = int.Parse(tr.GetComponent<Text>().text);

		if (diff > 0)
		{
			tr.GetComponent<Text>().text = "<color=#00FF00FF>" + (old + diff) + "</color>";
		}
		else if (diff < 0)
		{
			tr.GetComponent<Text>().text = "<color=#FF0000FF>" + (old + diff) + "</color>";
		}

		return diff;
	}
	
	//装备详细信息－技能－属性加点
	private void CharacterSkillSet()
	{
		// Redraws the skill tab from GameData: clears the description, shows attribute counts and
		// remaining points, selects the life attribute, marks tree nodes unlocked by level, fills
		// the six slots from ActiveSkills, then calls Data.Build.
		GameData gData = GameData.Instance();

		Transform tr = transform.Find("技能");

		Transform desTr = tr.Find("描述");

		desTr.Find("上底/凹槽").gameObject.SetActive(false);

		desTr.Find("desc").GetComponent<Text>().text = string.Empty;

		desTr.Find("used").GetComponent<Text>().text = string.Empty;

		desTr.Find("lv").gameObject.SetActive(false);

		Transform attr = tr.Find("属性");

		attr.Find("属性点/属性点").GetComponent<Text>().text = gData.Data.AttrPoint.ToString();
		
		Transform grid2 = attr.Find("grid2");
		
		for (int i = 0; i < grid2.childCount; i++)
		{
			grid2.GetChild(i).gameObject.SetActive(false);
		}

		Transform choise = attr.Find("选中");

		for (int i = 0; i < choise.childCount; i++)
		{
			choise.GetChild(i).gameObject.SetActive(false);
		}

		Transform unchoise = attr.Find("grid");

		for (int i = 0; i < unchoise.childCount; i++)
		{
			Transform tr1 = unchoise.GetChild(i);

			Transform tr2 = grid2.GetChild(i);

			int count = 0;

			// Each attribute row is named by its stat id; an id missing from AttrDir shows 0.
			if (gData.Data.AttrDir.TryGetValue(int.Parse(tr1.name), out count))
			{
				tr1.Find("Text").GetComponent<Text>().text = count.ToString();

				tr2.Find("Text").GetComponent<Text>().text = count.ToString();
			}
			else
			{
				tr1.Find("Text").GetComponent<Text>().text = "0";

				tr2.Find("Text").GetComponent<Text>().text = "0";
			}
		}

		//先选择生命，显示说明
		AttrChoiseShow(5);


		// An empty ActiveSkills list is padded to six zeros so slots 1 to 6 can be indexed as slot
		// - 1.
		if (gData.Data.Skills.ActiveSkills.Count == 0)
		{
			for (int i = 0; i < 6; i++)
			{
				gData.Data.Skills.ActiveSkills.Add(0);
			}
		}

		Transform skill = tr.Find("技能");

		for (int i = 1; i <= 18; i++)
		{
			SkillStruct ss = Parser.GetSkill(i.ToString());
			
			Transform trs = skill.Find(i.ToString());

			SkillStruct skillStruct = Parser.GetSkill(i.ToString());

			trs.GetChild(2).gameObject.SetActive(false);

			// A skill unlocks once the hero level reaches its required level: unlocked nodes use
			// the "_1" icon and a "开启" marker name, locked ones "_2" and "未开启". The marker object
			// starts hidden and is shown below for equipped skills.
			if (ss.level <= gData.Level)
			{
				skill.Find("技能线/" + i).gameObject.SetActive(true);

				trs.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + skillStruct.pic + "_1");

				trs.GetChild(2).name = "开启";
			}
			else
			{
				skill.Find("技能线/" + i).gameObject.SetActive(false);

				trs.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + skillStruct.pic + "_2");

				trs.GetChild(2).name = "未开启";
			}

			trs.Find("choise").gameObject.SetActive(false);
		}

		// Empty slots (id 0) hide their icon; filled ones show it and activate the equipped marker
		// on the tree node with that id. The icon is named after the id either way, and
		// SkillDragRelease reads that name.
		for (int i = 0; i < gData.Data.Skills.ActiveSkills.Count; i++)
		{
			Transform tr1 = skill.Find("技能装备_" + (i + 1));

			int skId = gData.Data.Skills.ActiveSkills[i];

			if (skId == 0)
			{
				tr1.GetChild(1).gameObject.SetActive(false);
			}
			else
			{
				SkillStruct ss = Parser.GetSkill(skId.ToString());
					
				tr1.GetChild(1).gameObject.SetActive(true);

				tr1.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + ss.pic + "_1");

				skill.Find(skId.ToString()).GetChild(2).gameObject.SetActive(true);
			}

			tr1.GetChild(1).name = skId.ToString();

			tr1.Find("choise").gameObject.SetActive(false);
		}

		gData.Data.Build();
	}

	/// <summary>
	/// Opens the shared dialog for an attribute reset; bagOpen 0 routes its confirm to the reset
	/// branch of ConfirmOper.
	/// </summary>
	private void AttrReset(GameObject go)
	{
		SoundManager.PlayCommonUI();

		Transform tr = transform.Find("确认");

		tr.Find("desc").GetComponent<Text>().SetTextContent("是否花费300钻重置属性点");

		tr.gameObject.SetActive(true);

		bagOpen = 0;
	}

	private void AttrClick(GameObject go)
	{
		SoundManager.PlayCommonUI();

		int index = int.Parse(go.name);

		AttrChoiseShow(index);
	}

	/// <summary>
	/// Selects attribute index: shows its "选中" and "grid2" rows and hides its plain row, reverts
	/// the others, and fills the description. It returns at once when that attribute is already
	/// selected.
	/// </summary>
	private void AttrChoiseShow(int index)
	{
		GameData gData = GameData.Instance();

		Transform attr = transform.Find("技能/属性");

		if (attr.Find("选中/" + index).gameObject.activeSelf) return;

		int count = 0;

		gData.Data.AttrDir.TryGetValue(index, out count);

		Transform choise = attr.Find("选中");

		Transform unchoise = attr.Find("grid");

		Transform grid2 = attr.Find("grid2");

		for (int i = 0; i < choise.childCount; i++)
		{
			if (choise.GetChild(i).name == index.ToString())
			{
				choise.GetChild(i).gameObject.SetActive(true);

				unchoise.GetChild(i).gameObject.SetActive(false);

				grid2.GetChild(i).gameObject.SetActive(true);

				// The "+" button shows only while points remain and the attribute is below the cap
				// of 30.
				if (gData.Data.AttrPoint > 0 && count < 30)
				{
					grid2.GetChild(i).Find("+").gameObject.SetActive(true);
				}
				else
				{
					grid2.GetChild(i).Find("+").gameObject.SetActive(false);
				}
			}
			else
			{
				choise.GetChild(i).gameObject.SetActive(false);

				unchoise.GetChild(i).gameObject.SetActive(true);

				grid2.GetChild(i).gameObject.SetActive(false);
			}
		}

		Transform tr = transform.Find("技能/描述/desc");

		attr = transform.Find("技能/描述/上底/凹槽");

		attr.gameObject.SetActive(true);

		attr.Find("attr").gameObject.SetActive(true);

		attr.Find("skill").gameObject.SetActive(false);

		Transform trName = attr.Find("面板/name");

		// Indexes without a case leave the previous description text in place.
		switch (index)
		{
			case 5:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.6%生命上限");

				trName.GetComponent<Text>().SetTextContent("生命");
			}
			break;
			case 7:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升1%魔法上限");

				trName.GetComponent<Text>().SetTextContent("魔法值");
			}
			break;
			case 1:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.5%攻击力");

				trName.GetComponent<Text>().SetTextContent("攻击");
			}
			break;
			case 6:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.5%护甲");

				trName.GetComponent<Text>().SetTextContent("护甲");
			}
			break;
			case 3:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.4暴击率");

				trName.GetComponent<Text>().SetTextContent("暴击");
			}
			break;
			case 4:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.4闪避率");

				trName.GetComponent<Text>().SetTextContent("闪避");
			}
			break;
			case 8:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.7%魔法伤害");

				trName.GetComponent<Text>().SetTextContent("魔力");
			}
			break;
			case 11:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升0.5幸运值");

				trName.GetComponent<Text>().SetTextContent("幸运");
			}
			break;
			case 14:
			{
				tr.GetComponent<Text>().SetTextContent("每级增加额外1%的黄金获得");

				trName.GetComponent<Text>().SetTextContent("额外黄金");
			}
			break;
			case 15:
			{
				tr.GetComponent<Text>().SetTextContent("每级提升额外1%的经验获得");

				trName.GetComponent<Text>().SetTextContent("额外经验");
			}
			break;
		}

		transform.Find("技能/描述/used").GetComponent<Text>().text = string.Empty;

		transform.Find("技能/描述/lv").gameObject.SetActive(false);
	}

	/// <summary>
	/// Spends one point on the attribute named by the "+" button's parent, updates both count
	/// labels and the remaining points, and hides the button at 0 points or 30 spent.
	/// </summary>
	private void AttrUpLevel(GameObject go)
	{
		int index = int.Parse(go.transform.parent.name);

		GameData gData = GameData.Instance();

		int count = 0;

		if (gData.Data.AttrDir.TryGetValue(index, out count))
		{
			count++;

			gData.Data.AttrDir[index] = count;
		}
		else
		{
			count = 1;

			gData.Data.AttrDir[index] = count;
		}

		gData.Data.AttrPoint--;

		Transform attr = transform.Find("技能/属性");

		attr.Find("属性点/属性点").GetComponent<Text>().text = gData.Data.AttrPoint.ToString();

		attr.Find("grid/" + index + "/Text").GetComponent<Text>().text = count.ToString();

		attr.Find("grid2/" + index + "/Text").GetComponent<Text>().text = count.ToString();

		if (gData.Data.AttrPoint <= 0 || count >= 30)
		{
			go.gameObject.SetActive(false);
		}

		Transform desTr = transform.Find("技能/描述/上底/凹槽");

		desTr.Find("特效").GetComponent<ParticleSystem>().Play();

		gData.Data.Build();

		// After Build, raising life or mana also refills the current value to the new maximum.
		if (index == 5)
		{
			gData.Data.CurLife = gData.Data.Life;
		}
		else if (index == 7)
		{
			gData.Data.CurMana = gData.Data.Mana;
		}
	}

	/// <summary>
	/// Shows a skill's description. Tree icons named "Image" take the id from dragItemParent's
	/// name, slot icons are named by the id itself. Mode 0 shows "被动", other modes the first cost
	/// or 0, and a required level above the hero's is displayed.
	/// </summary>
	private void SkillClick(GameObject go)
	{
		SoundManager.PlayCommonUI();

		int index = 0;

		if (go.name == "Image")
		{
			index = int.Parse(dragItemParent.name);
		}
		else
		{
			index = int.Parse(go.name);
		}

		SkillStruct ss = Parser.GetSkill(index.ToString());

		Transform desTr = transform.Find("技能/描述");

		desTr.Find("desc").GetComponent<Text>().SetTextContent(ss.des);

		if (ss.mode == 0)
		{
			desTr.Find("used").GetComponent<Text>().SetTextContent("被动");
		}
		else
		{
			string str = null;

			if (ss.cost.Count > 0)
			{
				str = "cost:" + ss.cost[0];
			}
			else
			{
				str = "cost:0";
			}

			desTr.Find("used").GetComponent<Text>().text = str;
		}

		GameData gData = GameData.Instance();

		if (ss.level > gData.Level)
		{
			desTr.Find("lv").gameObject.SetActive(true);

			desTr.Find("lv").GetComponent<Text>().text = "Lv." + ss.level;
		}
		else
		{
			desTr.Find("lv").gameObject.SetActive(false);
		}

		desTr = desTr.Find("上底/凹槽");

		desTr.Find("skill").GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + Parser.GetSkill(index.ToString()).pic + "_1");

		desTr.Find("skill").gameObject.SetActive(true);

		desTr.Find("attr").gameObject.SetActive(false);

		desTr.Find("面板/name").GetComponent<Text>().SetTextContent(ss.name);

		desTr.gameObject.SetActive(true);
	}

	/// <summary>
	/// Ends a skill drag: returns the icon, clears all highlights except the source's, then equips
	/// a tree skill into a compatible slot, swaps two slots of the same group, or empties the
	/// source slot when a slot icon is dropped elsewhere.
	/// </summary>
	private void SkillDragRelease(GameObject go)
	{
		dragItem.GetComponent<Image>().raycastTarget = true;

		DragItemReturn();

		GameData gd = GameData.Instance();

		Transform tr = transform.Find("技能/技能");
		
		for (int i = 1; i <= 18; i++)
		{
			tr.Find(i + "/choise").gameObject.SetActive(false);
		}

		for (int i = 1; i <= 6; i++)
		{
			tr.Find("技能装备_" + i + "/choise").gameObject.SetActive(false);
		}

		dragItemParent.Find("choise").gameObject.SetActive(true);
		
		if (dragItem.name == "Image")
		{
			// Tree skills already equipped (child 2 active) or locked are not equipped again.
			if (dragItem.parent.GetChild(2).gameObject.activeSelf || dragItem.parent.GetChild(2).name == "未开启")
			{
				return;
			}

			int tempId = int.Parse(dragItem.parent.name);

			SkillStruct ss = Parser.GetSkill(tempId.ToString());
			
			// The drop target may be the slot or its icon child; either way the slot number is
			// parsed after the underscore, so "技能装备_5" gives 5.
			if (go.name.StartsWith("技能装备") || go.transform.parent.name.StartsWith("技能装备"))
			{
				int index = 0;

				if (go.name.StartsWith("技能装备"))
				{
					index = int.Parse(go.name.Split('_')[1]);
				}
				else
				{
					index = int.Parse(go.transform.parent.name.Split('_')[1]);
				}

				// A mode 1 skill is refused by slots 4 to 6 and a mode 0 skill by slots 1 to 3.
				if (ss.mode == 1 && index > 3) return;

				if (ss.mode == 0 && index < 4) return;

				Transform tr1 = null;

				if (go.name.StartsWith("技能装备"))
				{
					tr1 = go.transform.GetChild(1);

					go.transform.GetChild(1).name = tempId.ToString();
				}
				else
				{
					tr1 = go.transform;

					go.name = tempId.ToString();
				}

				tr1.GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + Parser.GetSkill(tempId.ToString()).pic + "_1");

				dragItem.parent.GetChild(2).gameObject.SetActive(true);

				tr1.gameObject.SetActive(true);

				// The skill previously in the slot, if any, loses its equipped marker in the tree
				// before ActiveSkills records the new id.
				int oldId = gd.Data.Skills.ActiveSkills[index - 1];

				if (oldId > 0)
				{
					transform.Find("技能/技能/" + oldId).GetChild(2).gameObject.SetActive(false);
				}

				gd.Data.Skills.ActiveSkills[index - 1] = tempId;
			}
		}
		else
		{
			// Slot icon drag: the icon name is the skill id and the source parent's name gives its
			// slot number.
			int tempId = int.Parse(dragItem.name);

			SkillStruct ss = Parser.GetSkill(tempId.ToString());

			int index2 = int.Parse(dragItemParent.name.Split('_')[1]);

			if (go.name.StartsWith("技能装备") || go.transform.parent.name.StartsWith("技能装备"))
			{
				int index1 = 0;

				int tempId2 = 0;

				if (go.name.StartsWith("技能装备"))
				{
					index1 = int.Parse(go.name.Split('_')[1]);

					if (go.transform.childCount == 2) return;

					tempId2 = int.Parse(go.transform.GetChild(1).name);
				}
				else
				{
					index1 = int.Parse(go.transform.parent.name.Split('_')[1]);

					tempId2 = int.Parse(go.name);
				}

				// Swaps stay within one group, slots 1 to 3 or slots 4 to 6.
				if (index2 < 4 && index1 > 3) return;

				if (index2 > 3 && index1 < 4) return;

				if (go.name.StartsWith("技能装备"))
				{
					index1 = int.Parse(go.name.Split('_')[1]);

					tempId2 = int.Parse(go.transform.GetChild(1).name);
					
					go.transform.GetChild(1).name = tempId.ToString();

					go.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + Parser.GetSkill(tempId.ToString()).pic + "_1");

					go.transform.GetChild(1).gameObject.SetActive(true);
				}
				else
				{
					index1 = int.Parse(go.transform.parent.name.Split('_')[1]);

					tempId2 = int.Parse(go.name);
					
					go.name = tempId.ToString();

					go.transform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + Parser.GetSkill(tempId.ToString()).pic + "_1");
					
					go.gameObject.SetActive(true);
				}

				// The source icon takes the target's old skill, or is hidden and named "0" when
				// the target was empty; slot 2 holding 5 dropped on empty slot 3 leaves
				// ActiveSkills[1] = 0 and ActiveSkills[2] = 5.
				if (tempId2 > 0)
				{
					dragItem.name = tempId2.ToString();

					dragItem.GetComponent<Image>().sprite = Resources.Load<Sprite>("Skill/" + Parser.GetSkill(tempId2.ToString()).pic + "_1");
				}
				else
				{
					dragItem.name = "0";

					dragItem.gameObject.SetActive(false);	
				}

				gd.Data.Skills.ActiveSkills[index2 - 1] = tempId2;

				gd.Data.Skills.ActiveSkills[index1 - 1] = tempId;
				
			}
			else
			{
				// Dropped outside any slot: the slot is emptied and the skill's tree marker
				// cleared, so it can be dragged in again.
				gd.Data.Skills.ActiveSkills[index2 - 1] = 0;

				dragItem.name = "0";

				dragItem.gameObject.SetActive(false);

				transform.Find("技能/技能/" + tempId).GetChild(2).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shows or hides the bag's border and glow objects together; they are on during delete mode.
	/// </summary>
	private void BagTexiao(bool flag)
	{
		Transform tr = transform.Find("装备/背包/biankuang");

		Transform tr2 = transform.Find("装备/背包/guangdian");

		if (flag)
		{
			tr.gameObject.SetActive(true);

			tr2.gameObject.SetActive(true);
		}
		else
		{
			tr.gameObject.SetActive(false);

			tr2.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Toggles between "chinese" and "english"; any current value other than "chinese" switches to
	/// Chinese.
	/// </summary>
	private void SwitchLanguage(GameObject go)
	{
		Transform tr = go.transform;

		string curLanguage = LocalizationManager.Instance.Language;

		string nowLanguage = string.Empty;

		if (curLanguage.Equals("chinese"))
		{
			tr.Find("en").gameObject.SetActive(true);

			tr.Find("ch").gameObject.SetActive(false);

			nowLanguage = "english";
		}
		else
		{
			tr.Find("ch").gameObject.SetActive(true);

			tr.Find("en").gameObject.SetActive(false);

			nowLanguage = "chinese";
		}

		LocalizationManager.Instance.ChangedLanguage(nowLanguage);
	}

	private void SetRoleZoneTip(bool flag)
	{
		roleZoneTip.gameObject.SetActive(flag);
	}

	private void SetBagZoneTip(bool flag)
	{
		bagZoneTip.gameObject.SetActive(flag);
	}

	/// <summary>
	/// Places the arrow 60 units above the part slot named by pos, so part 6 points at slot "6".
	/// </summary>
	private void ShowArrowTip(int pos)
	{
		Transform tr = transform.Find("装备/人物");

		Transform equipTr = tr.Find(pos + "");

		arrowTip.localPosition = new Vector3(0, 60, 0) + equipTr.localPosition;

		arrowTip.gameObject.SetActive(true);
	}

	private void HideArrowTip()
	{
		arrowTip.gameObject.SetActive(false);
	}
}
