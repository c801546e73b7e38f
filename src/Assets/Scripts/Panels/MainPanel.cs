/*
 * Runs the main hub screen. OnAwake looks up buildings, animators and birds and wires clicks.
 * Building clicks are sent through EventKit, and the handlers that OnEnable subscribes open the
 * Shop panel with a FrameType, open Character, or broadcast further events. Each frame, Update
 * drifts clouds left with wraparound and shows or flips birds at random times. Gold and gem labels
 * reload from GameData when the events arrive. The ad button keeps a 3600-second window stored in
 * GameData and switches between a countdown text and an animated gem icon.
 */
using torveNia;
using System;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using DG.Tweening;

using Random = UnityEngine.Random;

public class MainPanel : UIBehaviour
{
    public Transform[] clouds;
    /// <summary>
    /// One speed per cloud index; Update reads speeds[i] for every cloud, so this needs at least as
    /// many entries as clouds.
    /// </summary>
    public float[] speeds = new float[7];
    /// <summary>
    /// Wrap bounds: a cloud that moves past the left value jumps to the right one.
    /// </summary>
    float[] limitX = new float[] { -760, 760 };

    public Transform gemBg;

    SkeletonAnimation duanzaofangSa;
    SkeletonAnimation shopSa;
    SkeletonAnimation fubenSa;

    Animator shan01Animator;
    Animator shan02Animator;
    Animator treeAnimator;
    Animator cangkuAnimator;
    Animator taskAnimator;
    Animator achieveAnimator;

    Animator bird01;
    Animator bird02;
    Animator bird03;

    float birdTime01;
    float birdTime02;
    float birdTime03;

    bool birdDir01 = false;
    bool birdDir02 = false;
    bool birdDir03 = false;

    Transform adsTr;
    Text _adsText;
    DOTweenAnimation _adsAnimation;
    GameObject _adsGem;

    public override void OnAwake()
    {
        var cangkuTr = transform.Find("bg/cangku");
        AddClick(cangkuTr.gameObject, OnCangKuClick);

        var taskTr = transform.Find("bg/task");
        AddClick(taskTr.gameObject, OnTaskClick);

        var headTr = transform.Find("bottom/headbg");
        AddClick(headTr.gameObject, OnHandleHeadClick);

        gemBg = transform.Find("bottom/gembg");
        AddClick(gemBg.gameObject, OnClickGem);

        duanzaofangSa = transform.Find("bg/duanzaofang").GetComponent<SkeletonAnimation>();
        shopSa = transform.Find("bg/shop").GetComponent<SkeletonAnimation>();
        fubenSa = transform.Find("bg/fuben").GetComponent<SkeletonAnimation>();
        shan01Animator = transform.Find("shan01").GetComponent<Animator>();
        shan02Animator = transform.Find("bg/shan02").GetComponent<Animator>();
        treeAnimator = transform.Find("bg/tree").GetComponent<Animator>();
        cangkuAnimator = transform.Find("bg/cangku").GetComponent<Animator>();
        taskAnimator = transform.Find("bg/task").GetComponent<Animator>();
        achieveAnimator = transform.Find("bg/achievement").GetComponent<Animator>();
        var birdTr01 = transform.Find("bg/bird/bird01");
        var birdTr02 = transform.Find("bg/bird/bird02");
        var birdTr03 = transform.Find("bg/bird/bird03");
        bird01 = birdTr01.GetComponent<Animator>();
        bird02 = birdTr02.GetComponent<Animator>();
        bird03 = birdTr03.GetComponent<Animator>();

        AddClick(transform.Find("bg/duanzaofang").gameObject, go => EventKit.Broadcast("DuanZaoFang_Click", go));
        AddClick(transform.Find("bg/shop").gameObject, go => EventKit.Broadcast("Shop_Click", go));
        AddClick(transform.Find("bg/fuben").gameObject, go => EventKit.Broadcast("FuBen_Click", go));
        adsTr = transform.Find("bottom/adsbtn");
        AddClick(adsTr.gameObject, OnShowAds);
    }

    /// <summary>
    /// On the first enable InitAdsShow is left to OnStart; later enables call it directly from
    /// OnEnable.
    /// </summary>
    bool isFirst = true;
    public override void OnStart()
    {
        InitAdsShow();
        isFirst = false;
    }

    public void OnEnable()
    {
        SoundManager.PlayBackground("Music/主界面");

        RandomCloudsSpeed();
        InitGoldAndGem();
        InitHeadShow();
        // Each bird's first appearance comes 3 to 10 s after enabling; later intervals in
        // UpdateBirdsFly are 3 to 11 s.
        birdTime01 = Time.time + Random.Range(3f, 10f);
        birdTime02 = Time.time + Random.Range(3f, 10f);
        birdTime03 = Time.time + Random.Range(3f, 10f);

        // These handlers receive the broadcasts sent by the building clicks wired in OnAwake, and
        // only while the panel is enabled.
        EventKit.Subscribe<GameObject>("DuanZaoFang_Click", OnClickDuanZaoFang);
        EventKit.Subscribe<GameObject>("Shop_Click", OnClickShop);
        EventKit.Subscribe<GameObject>("FuBen_Click", OnClickFuBen);
        EventKit.Subscribe<int>("Gem_Add", OnHandleGemChange);
        EventKit.Subscribe<int>("Gold_Add", OnHandleGoldChange);

        EventKit.Subscribe("Ads_Time_Finished", SetAdsTip);
        EventKit.Subscribe<double>("Ads_Time_Show", SetAdsTime);

        if (!isFirst)
        {
            InitAdsShow();
        }
    }

    public void OnDisable()
    {
        // Birds are hidden here and shown again only once their timers expire, while birdDir keeps
        // its last value across re-enables.
        bird01.gameObject.SetActive(false);
        bird02.gameObject.SetActive(false);
        bird03.gameObject.SetActive(false);

        EventKit.Unsubscribe<GameObject>("DuanZaoFang_Click", OnClickDuanZaoFang);
        EventKit.Unsubscribe<GameObject>("Shop_Click", OnClickShop);
        EventKit.Unsubscribe<GameObject>("FuBen_Click", OnClickFuBen);
        EventKit.Unsubscribe<int>("Gem_Add", OnHandleGemChange);
        EventKit.Unsubscribe<int>("Gold_Add", OnHandleGoldChange);

        EventKit.Unsubscribe("Ads_Time_Finished", SetAdsTip);
        EventKit.Unsubscribe<double>("Ads_Time_Show", SetAdsTime);
    }

    void Update()
    {
        UpdateBirdsFly();

        for (int i = 0; i < clouds.Length; i++)
        {
            // At speed 30 and deltaTime 0.02 a cloud moves 0.6 units left in that frame.
            float offx = -speeds[i] * Time.deltaTime;
            float x = clouds[i].localPosition.x + offx;
            // Overshoot is not carried over: x = -761 becomes exactly 760.
            x = x < limitX[0] ? limitX[1] : x;
            clouds[i].localPosition = new Vector3(x, clouds[i].localPosition.y, clouds[i].localPosition.z);
        }
    }

    void RandomCloudsSpeed()
    {
        for (int i = 0; i < speeds.Length; i++)
        {
            // The float overload gives 20 to 40 units per second, chosen again on every enable.
            speeds[i] = Random.Range(20, 40.0f);
        }
    }

    void UpdateBirdsFly()
    {
        // When its time comes, a bird is activated if needed and its "p1" bool is set from the
        // alternating flag. On the first trigger the flag is false, so "p1" goes false, then true,
        // then false, and so on.
        if (Time.time >= birdTime01)
        {
            if (!bird01.gameObject.activeSelf)
            {
                bird01.gameObject.SetActive(true);
            }
            if (birdDir01)
            {
                bird01.SetBool("p1", true);
            }
            else
            {
                bird01.SetBool("p1", false);
            }
            birdTime01 = Time.time + Random.Range(3f, 11f);
            birdDir01 = !birdDir01;
        }

        if (Time.time >= birdTime02)
        {
            if (!bird02.gameObject.activeSelf)
            {
                bird02.gameObject.SetActive(true);
            }
            if (birdDir02)
            {
                bird02.SetBool("p1", true);
            }
            else
            {
                bird02.SetBool("p1", false);
            }
            birdTime02 = Time.time + Random.Range(3f, 11f);
            birdDir02 = !birdDir02;
        }

        if (Time.time >= birdTime03)
        {
            if (!bird03.gameObject.activeSelf)
            {
                bird03.gameObject.SetActive(true);
            }
            if (birdDir03)
            {
                bird03.SetBool("p1", true);
            }
            else
            {
                bird03.SetBool("p1", false);
            }
            birdTime03 = Time.time + Random.Range(3f, 11f);
            birdDir03 = !birdDir03;
        }
    }

    void InitHeadShow()
    {
        Sprite headSp = null;
        var equips = GameData.Instance().Data.Equips;
        // The first equipped item whose part is 3 supplies the head sprite, and the search stops
        // there.
        foreach (var equip in equips)
        {
            var equipment = Parser.GetEquipment(equip.ID.ToString());
            if (equipment.part == 3)
            {
                headSp = Resources.Load<Sprite>("Equipment/" + equipment.pic);
                break;
            }
        }
        // The default sprite is also used when the found item's picture fails to load.
        if (headSp == null)
        {
            headSp = Resources.Load<Sprite>("Equipment/头盔");
        }
        transform.Find("bottom/headbg/head").GetComponent<Image>().sprite = headSp;
    }

    void InitGoldAndGem()
    {
        transform.Find("bottom/goldbg/num").GetComponent<Text>().text = GameData.Instance().Gold.ToString();
        transform.Find("bottom/gembg/num").GetComponent<Text>().text = GameData.Instance().Gem.ToString();
    }

    void OnClickDuanZaoFang(GameObject go)
    {
        SoundManager.PlayCommonUI();
        // The Shop panel is opened with FrameType 2 for duanzaofang; the shop and cangku handlers
        // use 1 and 3.
        ShopPanel.FrameType = 2;
        Panels.CreatePanel("Shop", null);
    }

    void OnClickShop(GameObject go)
    {
        SoundManager.PlayCommonUI();
        ShopPanel.FrameType = 1;
        Panels.CreatePanel("Shop", null);
    }

    void OnClickFuBen(GameObject go)
    {
        SoundManager.PlayCommonUI();
        EventKit.Broadcast("Selecte_One_Battle_Scene");
    }

    void OnCangKuClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        ShopPanel.FrameType = 3;
        Panels.CreatePanel("Shop", null);
    }

    void OnTaskClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        EventKit.Broadcast("View_Task_Achievement");
    }

    void OnHandleHeadClick(GameObject go)
    {
        SoundManager.PlayCommonUI();
        Panels.CreatePanel("Character", null);
    }

    void OnHandleGemChange(int add)
    {
        // The added amount is ignored; the label always shows the current total from GameData.
        gemBg.Find("num").GetComponent<Text>().text = GameData.Instance().Gem.ToString();
    }

    void OnHandleGoldChange(int add)
    {
        transform.Find("bottom/goldbg/num").GetComponent<Text>().text = GameData.Instance().Gold.ToString();
    }

    void OnClickGem(GameObject go)
    {
        SoundManager.PlayCommonUI();
    }

    void OnShowAds(GameObject go)
    {
        double now = GetNowTime();
        var data = GameData.Instance();
        // A window opens when at least 3600 units have passed since its start, and the count is
        // set back to zero. With start 1000 and now 4700, the window restarts at 4700.
        if (now - data.lastPlayAdsTime >= 3600)
        {
            data.lastPlayAdsTime = now;
            data.playedCount = 0;
        }

        // At 100 or more plays in the current window, the toast is shown and no ad is requested.
        if (data.playedCount >= 100)
        {
            AuxExPanel.me.Toast("请等待计时完成");
            return;
        }
        StoreSDK.Instance.PlayDefaultAds(0);
    }

    double GetNowTime()
    {
        return AppConst.GetNowTime();
    }

    void InitAdsShow()
    {
        var data = GameData.Instance();
        // diff is the time left in the window. With start 1000 and now 4000, diff is 600, so the
        // button shows "10:00" if the play limit is reached.
        var diff = data.lastPlayAdsTime + 3600 - AppConst.GetNowTime();
        if (diff > 0 && data.playedCount >= 100)
        {
            SetAdsTime(diff);
        }
        else
        {
            SetAdsTip();
        }
    }

    void SetAdsTime(double diff)
    {
        // The IsPlaying checks make TogglePause act only as pause here and only as resume in
        // SetAdsTip, so repeated calls do not flip the state back.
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
        // The cast applies to diff before dividing, so 125.9 becomes 125, min 2 and sec 5, shown
        // as "02:05".
        int min = (int)diff / 60;
        int sec = (int)diff % 60;
        adsText.text = min.ToString().PadLeft(2, '0') + ":" + sec.ToString().PadLeft(2, '0');
    }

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
    }

    /// <summary>
    /// Looked up under adsTr on first access and cached from then on; the same pattern is used for
    /// the animation and the gem.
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
}
