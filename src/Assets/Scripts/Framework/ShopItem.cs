using System;

[Serializable]
public class ShopItem
{
    //11:钻石 其他:金币
    public int PriceType;
    /// <summary>
    /// An amount in the currency chosen by PriceType.
    /// </summary>
    public int Price;
    /// <summary>
    /// ShopPanel adds this object to the bag as-is on purchase and then removes the entry from the
    /// shop list.
    /// </summary>
    public Item ItemInfo;
}
