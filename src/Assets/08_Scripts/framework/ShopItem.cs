// One offer of the shop, kept in the save.
using System;

[Serializable]
public class ShopItem
{
    /// <summary>11: paid in gems; else in gold.</summary>
    public int PriceType;
    public int Price;
    public Item ItemInfo;
}
