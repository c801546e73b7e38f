// Stand-in for the store's billing and ads SDK: nothing is ever paid and no ad ever plays.
using System;
using System.Collections.Generic;

public class StoreSDK
{
    static readonly StoreSDK instance = new StoreSDK();

    public static StoreSDK Instance
    {
        get { return instance; }
    }

    /// <summary>Asks to buy; the answer, through callback when there is one, is always "not paid".</summary>
    public void Pay(Dictionary<string, string> parames, Action<bool> callback = null)
    {
        if (callback != null)
        {
            callback(false);
        }
    }

    /// <summary>Asks for a rewarded ad; none plays, so the answer, through callback when there is one, is always "not watched".</summary>
    public void PlayDefaultAds(int reward, Action<bool> callback = null)
    {
        if (callback != null)
        {
            callback(false);
        }
    }
}
