/*
 * Drives the town's main screen and its shop through clicks and drags, checking both GameData and
 * the labels that mirror it. OpenShop starts a game, logs on, sets gold and gems straight on the
 * save and opens the shop, and Buy is the two clicks a purchase takes. Each test owns its Play in
 * a using block, so its save folder is removed afterwards. The cases cover buying, selling, paid
 * and free refreshes, refusals for short money or a full bag, potion stacking and the gem dialog.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Xunit;

/// <summary>The main screen, the shop (ShopPanel FrameType 1) and the gem purchase dialog.</summary>
public class TownShopTests
{
    const string Main = "UI/Canvas/MainPanel/";
    const string Shop = "UI/Canvas/ShopPanel/";
    const string Items = Shop + "商店/商店/Viewport/Content/商店_";
    const string Charge = "UI/Canvas/AuxExPanel/charge";

    static bool Shown(string path)
    {
        // Uses activeInHierarchy, so an object under a hidden parent counts as not shown.
        return Play.At(path).activeInHierarchy;
    }

    static string SpriteAt(string path)
    {
        return Play.At(path).GetComponent<Image>().sprite.name;
    }

    /// <summary>Logs on with that money and opens the shop from the main screen.</summary>
    static Play OpenShop(int gold, int gem)
    {
        Play play = new Play();
        play.Logon();
        GameData.Instance().Gold = gold;
        GameData.Instance().Gem = gem;
        play.Click(Main + "bg/shop");
        return play;
    }

    /// <summary>Clicks the shop item's picture and confirms the purchase in the message box.</summary>
    static void Buy(Play play, int index)
    {
        play.Click(Items + index + "/商店底");
        play.Click("UI/Canvas/AuxExPanel/msgbox/dialog/ok");
    }

    [Fact]
    public void MainScreenShowsMoneyOpensEachBuildingAndFollowsMoneyChanges()
    {
        using (var play = new Play())
        {
            play.Logon();
            Assert.Equal("头盔", SpriteAt(Main + "bottom/headbg/head"));
            string[,] buildings = { { "bg/shop", "商店" }, { "bg/duanzaofang", "铁匠铺" }, { "bg/cangku", "仓库" } };
            // Each building opens ShopPanel on its own frame and hides the main screen; closing
            // brings the main screen back.
            for (int i = 0; i < 3; i++)
            {
                play.Click(Main + buildings[i, 0]);
                Assert.False(Shown("UI/Canvas/MainPanel"));
                Assert.True(Shown(Shop + buildings[i, 1]));
                play.Click(Shop + "关闭");
                Assert.True(Shown("UI/Canvas/MainPanel"));
            }
            play.Click(Main + "bg/task");
            Assert.True(Shown("UI/Canvas/AuxExPanel/AchievementAndTask"));
            play.Click("UI/Canvas/AuxExPanel/AchievementAndTask");
            play.Click(Main + "bg/fuben");
            Assert.True(Shown("UI/Canvas/AuxExPanel/sceneselect"));
            play.Click("UI/Canvas/AuxExPanel/sceneselect");
            play.Click(Main + "bottom/adsbtn");
            Assert.Equal("200", Play.TextAt(Main + "bottom/gembg/num"));
            // No click or frame follows these money changes, so the labels are expected to follow
            // the data at once.
            GameData.Instance().AddGold(35);
            GameData.Instance().AddGem(-20);
            Assert.Equal("35", Play.TextAt(Main + "bottom/goldbg/num"));
            Assert.Equal("180", Play.TextAt(Main + "bottom/gembg/num"));
        }
    }

    [Fact]
    public void MainScreenShowsTheWornHeadPiece()
    {
        using (var play = new Play())
        {
            play.Logon();
            string helmet = null;
            // Takes the first Equipment table row with part 3 as the worn head piece and keeps its
            // picture name.
            foreach (string key in Parser.GetFileAllKeys("Equipment"))
            {
                EquipmentStruct e = Parser.GetEquipment(key);
                if (e.part == 3)
                {
                    GameData.Instance().Data.Equips.Add(EquipItem.CreateEquip(int.Parse(key)));
                    helmet = e.pic;
                    break;
                }
            }
            // Visiting the shop and closing it returns to the main screen, which must then show
            // the new head piece.
            play.Click(Main + "bg/shop");
            play.Click(Shop + "关闭");
            Assert.Equal(helmet, SpriteAt(Main + "bottom/headbg/head"));
        }
    }

    [Fact]
    public void ShopListsRefreshesShowsDetailsBuysAndSells()
    {
        using (var play = OpenShop(1000, 200))
        {
            GameData data = GameData.Instance();
            Assert.Equal(12, data.Shop.Count);
            for (int i = 0; i < 12; i++)
            {
                Assert.True(Shown(Items + i));
                // Each of the 12 slots shows the price of the ShopItem at the same index, so slot
                // order follows data.Shop.
                Assert.Equal(data.Shop[i].Price.ToString(), Play.TextAt(Items + i + "/price/num"));
            }
            Assert.Equal("经验药水", Play.TextAt(Items + "0/name"));

            play.Click(Items + "6");
            string name = Parser.GetEquipment(data.Shop[6].ItemInfo.ID.ToString()).name;
            Assert.True(Shown(Shop + "详情"));
            Assert.Equal(name, Play.TextAt(Shop + "详情/name"));

            ShopItem bought = data.Shop[6];
            int bag = data.Items.Count;
            Buy(play, 6);
            Assert.Equal(1000 - bought.Price, data.Gold);
            Assert.Equal((1000 - bought.Price).ToString(), Play.TextAt(Shop + "金币/num"));
            Assert.Contains(bought.ItemInfo, data.Items);
            Assert.Equal(bag + 1, data.Items.Count);
            // The bought ShopItem leaves the list (12 becomes 11) and its item is now in the bag.
            Assert.Equal(11, data.Shop.Count);

            int gold = data.Gold;
            Item sold = data.Items[0];
            int price = (int)Parser.GetEquipment(sold.ID.ToString()).price;
            // Dropping a bag cell on the shop area sells it for its Equipment table price; cell 0
            // stays shown because another bag item takes its place.
            play.Drag(Shop + "背包/grid/0/背包物品", Shop + "商店");
            Assert.DoesNotContain(sold, data.Items);
            Assert.Equal(gold + price, data.Gold);
            Assert.Equal(data.Gold.ToString(), Play.TextAt(Shop + "金币/num"));
            Assert.True(Shown(Shop + "背包/grid/0/背包物品"));

            List<ShopItem> before = new List<ShopItem>(data.Shop);
            // A paid refresh costs 50 gems (200 to 150), refills the list to 12 and no longer
            // holds the old sixth item.
            play.Click(Shop + "商店/商店刷新/刷新");
            Assert.Equal(150, data.Gem);
            Assert.Equal("150", Play.TextAt(Shop + "钻石/num"));
            Assert.Equal(12, data.Shop.Count);
            Assert.DoesNotContain(before[5], data.Shop);
        }
    }

    [Fact]
    public void BuyingIsRefusedWhenMoneyIsShortOrTheBagIsFull()
    {
        using (var play = OpenShop(0, 100))
        {
            GameData data = GameData.Instance();
            Assert.False(Shown(Shop + "确认"));
            // With no gold, item 6 is refused, and with 100 gems so is item 0, which costs 300
            // gems in the potion test.
            Buy(play, 6);
            Assert.Equal("金币不足", Play.TextAt(Shop + "确认/desc"));
            Buy(play, 0);
            Assert.Equal("钻石不足", Play.TextAt(Shop + "确认/desc"));
            Assert.Equal(12, data.Shop.Count);
            Assert.Equal(100, data.Gem);
            play.Click(Shop + "确认/确认");
            Assert.False(Shown(Shop + "确认"));

            data.Gold = 100000;
            // Fills the bag to its capacity of 24 per page, so only the bag, not the gold, can
            // refuse this purchase.
            while (data.Items.Count < 24 * data.PackCount)
            {
                data.Items.Add(EquipItem.CreateEquip(3001));
            }
            Buy(play, 6);
            Assert.Equal("背包已满", Play.TextAt(Shop + "确认/desc"));
            Assert.Equal(100000, data.Gold);
            Assert.Equal(12, data.Shop.Count);
        }
    }

    [Fact]
    public void PotionsStackInTheBagAndSellForEachOne()
    {
        using (var play = OpenShop(0, 1000))
        {
            GameData data = GameData.Instance();
            data.Items.Clear();
            // One potion of ID 39 already in the bag; buying item 0 must add to this stack instead
            // of taking a new cell.
            data.Items.Add(new Item { ID = 39, StackSize = 1, Stackable = true });
            Buy(play, 0);
            // 1000 - 700 = 300 gems for one potion.
            Assert.Equal(700, data.Gem);
            Assert.Single(data.Items);
            Assert.Equal(2, data.Items[0].StackSize);

            play.Drag(Shop + "背包/grid/0/背包物品", Shop + "商店");
            Assert.Empty(data.Items);
            // Selling the stack empties the bag and pays per potion: 2 × 100 = 200 gold.
            Assert.Equal(2 * 100, data.Gold);
        }
    }

    [Fact]
    public void RefreshingIsRefusedWithoutItsGems()
    {
        using (var play = OpenShop(0, 30))
        {
            GameData data = GameData.Instance();
            List<ShopItem> before = new List<ShopItem>(data.Shop);
            play.Click(Shop + "商店/商店刷新/刷新");
            Assert.Equal("钻石不足", Play.TextAt(Shop + "确认/desc"));
            Assert.Equal(30, data.Gem);
            // Assert.Equal compares the lists element by element, so the same items must remain in
            // the same order.
            Assert.Equal(before, data.Shop);
        }
    }

    [Fact]
    public void OnlineTimeCountsDownToTheFreeRefresh()
    {
        using (var play = OpenShop(0, 200))
        {
            GameData data = GameData.Instance();
            // Five seconds of frames take the countdown from 60:00 to 59:55.
            play.Frames(5);
            Assert.Equal("59:55", Play.TextAt(Shop + "商店/时间/time"));
            play.Click(Shop + "关闭");
            // Two seconds short of the refresh time; three more seconds of frames pass it, and
            // reopening shows a free refresh with a price of 0.
            data.OnlineTime = ShopPanel.ShopFreshTime - 2;
            play.Frames(3);
            play.Click(Main + "bg/shop");
            Assert.Equal("免费", Play.TextAt(Shop + "商店/时间/time"));
            Assert.Equal("0", Play.TextAt(Shop + "商店/商店刷新/Image/num"));

            List<ShopItem> before = new List<ShopItem>(data.Shop);
            play.Click(Shop + "商店/商店刷新/刷新");
            Assert.Equal(200, data.Gem);
            Assert.DoesNotContain(before[5], data.Shop);
            // The free refresh spends no gems and starts the countdown over at 60:00.
            Assert.Equal("60:00", Play.TextAt(Shop + "商店/时间/time"));
        }
    }

    [Fact]
    public void ShopGemButtonOpensTheChargeDialogAndNoOptionPays()
    {
        using (var play = OpenShop(0, 200))
        {
            play.Click(Shop + "钻石/购买");
            Assert.True(Shown(Charge));
            // A charge option must not add gems, in the data or on the shop label.
            play.Click(Charge + "/bottom/options/6/btn");
            Assert.Equal(200, GameData.Instance().Gem);
            Assert.Equal("200", Play.TextAt(Shop + "钻石/num"));
        }
    }
}
