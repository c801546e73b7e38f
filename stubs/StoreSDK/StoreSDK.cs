// Stand-in for the store's billing and ads SDK: nothing is ever paid and no ad ever plays.
using System.Collections.Generic;

public class StoreSDK
{
    static readonly StoreSDK instance = new StoreSDK();

    public static StoreSDK Instance
    {
        get { return instance; }
    }

    /// <summary>Asks to buy; nothing is ever paid.</summary>
    public void Pay(Dictionary<string, string> parames)
    {
    }

    /// <summary>Asks for a rewarded ad; none plays.</summary>
    public void PlayDefaultAds(int reward)
    {
    }
}
