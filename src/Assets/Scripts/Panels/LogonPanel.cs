/*
 * Runs the login screen. OnAwake hides both button states and the info tip, places three figures
 * at the right edge, starts staggered tweens that move them to the left edge and back in a loop,
 * starts a coroutine that flashes one figure's red overlay at random, and plays the login music.
 * OnEnable switches the button to its play state and listens for "Logon_Success". OnDisable stops
 * the music, stops listening and kills the figure tweens. A click broadcasts "Start_Play_Game" and
 * destroys the whole panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using DG.Tweening;
using torveNia;

public class LogonPanel : UIBehaviour
{
    Transform button;
    Transform infoTip;

    Transform huoXiTr;
    Transform xiangZaiTr;
    Transform geBuLinTr;

    /// <summary>
    /// Auto-kill is turned off on these tweens so that they can be restarted after they finish.
    /// </summary>
    Tweener huoXiTween;
    Tweener xiangZaiTween;
    Tweener geBuLinTween;

    Transform huoXiRed;
    Transform xiangZaiRed;
    Transform geBuLinRed;

    public override void OnAwake()
    {
        button = transform.Find("UI/button");
        // Both button states stay hidden until OnEnable turns on "play".
        button.Find("play").gameObject.SetActive(false);
        button.Find("logon").gameObject.SetActive(false);
        AddClick(button.gameObject, OnClickButton);

        infoTip = transform.Find("UI/infotip");
        // At zero scale the tip is invisible; ShowTipping scales it up and back down.
        infoTip.localScale = Vector3.zero;

        huoXiTr = transform.Find("火蜥");
        xiangZaiTr = transform.Find("翔仔");
        geBuLinTr = transform.Find("哥布林");

        huoXiRed = huoXiTr.Find("red");
        xiangZaiRed = xiangZaiTr.Find("red");
        geBuLinRed = geBuLinTr.Find("red");

        InitMonster();
        StartMonsterMove();

        StartCoroutine(RedShow());

        SoundManager.PlayBackground("Music/登录");
    }

    void OnEnable()
    {
        SetPlayShow();
        // SetPlayShow is called directly first, so the play state shows even if the event never
        // fires while this panel is enabled.
        EventKit.Subscribe("Logon_Success", SetPlayShow);
    }

    void OnDisable()
    {
        SoundManager.StopBackground();
        EventKit.Unsubscribe("Logon_Success", SetPlayShow);
        // Killing by target removes every tween on each transform, including the stored
        // non-auto-killed ones.
        DOTween.Kill(xiangZaiTr);
        DOTween.Kill(huoXiTr);
        DOTween.Kill(geBuLinTr);
    }

    void InitMonster()
    {
        // All three figures start at the same point; only the delays in StartMonsterMove spread
        // them apart.
        var XZ_pos = new Vector3(800, -215, 0);
        var GBL_pos = new Vector3(800, -215, 0);
        var HX_pos = new Vector3(800, -215, 0);

        xiangZaiTr.localPosition = XZ_pos;
        geBuLinTr.localPosition = GBL_pos;
        huoXiTr.localPosition = HX_pos;
    }

    void StartMonsterMove()
    {
        Vector3 point1 = new Vector3(800, -215, 0);
        Vector3 point2 = new Vector3(-800, -215, 0);

        Vector3[] path = { point1, point2 };

        // Each figure takes 10 s to go from x=800 to x=-800. The second one starts 1.4 s after the
        // first and the third 2.8 s after it, so the third finishes at 12.8 s.
        float time = 1.4f;
        float duration = 10f;

        xiangZaiTween = xiangZaiTr.DOLocalPath(path, duration, PathType.Linear, PathMode.Full3D).SetLoops(1).SetAutoKill(false);
        geBuLinTween = geBuLinTr.DOLocalPath(path, duration, PathType.Linear, PathMode.Full3D).SetLoops(1).SetAutoKill(false).SetDelay(time);
        huoXiTween = huoXiTr.DOLocalPath(path, duration, PathType.Linear, PathMode.Full3D).SetLoops(1).SetAutoKill(false).SetDelay(2 * time);

        // The loop hangs off the last figure's tween only. When it finishes, all three restart
        // with their delays, so they never overlap across passes.
        huoXiTween.OnComplete(() =>
        {
            xiangZaiTween.Restart(true);
            geBuLinTween.Restart(true);
            huoXiTween.Restart(true);
        });
    }

    System.Collections.IEnumerator RedShow()
    {
        var waitShort = new WaitForSeconds(0.5f);
        var waitLong = new WaitForSeconds(5);
        // Each cycle shows one overlay for 0.5 s, then leaves all of them off for 5 s.
        while (true)
        {
            xiangZaiRed.gameObject.SetActive(false);
            huoXiRed.gameObject.SetActive(false);
            geBuLinRed.gameObject.SetActive(false);
            // The integer Range gives 0..99, so % 3 yields only 0, 1 or 2 and the default branch
            // is never taken. Case 0 comes up 34 times in 100 and the others 33 each.
            int number = UnityEngine.Random.Range(0, 100) % 3;
            Transform showRedTr = null;
            switch (number)
            {
                case 0:
                    showRedTr = xiangZaiRed;
                    break;
                case 1:
                    showRedTr = geBuLinRed;
                    break;
                case 2:
                    showRedTr = huoXiRed;
                    break;
                default:
                    break;
            }
            showRedTr.gameObject.SetActive(true);
            yield return waitShort;
            showRedTr.gameObject.SetActive(false);

            yield return waitLong;
        }
    }

    void SetLogonShow()
    {
        button.Find("logon").gameObject.SetActive(true);
        button.Find("play").gameObject.SetActive(false);
    }

    void SetPlayShow()
    {
        button.Find("play").gameObject.SetActive(true);
        button.Find("logon").gameObject.SetActive(false);
    }

    bool tipping = false;
    void ShowTipping(string text)
    {
        // A tip that is already animating is cut off, and the new text grows from whatever scale
        // it had reached.
        if (tipping)
        {
            infoTip.DOKill();
        }
        tipping = true;
        infoTip.Find("Text").GetComponent<Text>().text = text;
        // 0.4 s grow, then a 1 s hold, then a 0.4 s shrink; only then is tipping cleared.
        infoTip.DOScale(1, 0.4f).SetEase(Ease.InQuart).OnComplete(() =>
        {
            infoTip.DOScale(0, 0.4f).SetDelay(1).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                tipping = false;
            });
        });
    }

    void OnClickButton(GameObject go)
    {
        // The panel is destroyed right after the broadcast, so listeners must not rely on it still
        // existing.
        EventKit.Broadcast("Start_Play_Game");
        Destroy(gameObject);
    }
}
