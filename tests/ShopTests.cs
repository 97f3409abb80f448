/*
 * Drives the shop through the lobby and a battle, with a fresh game start for each case. Products
 * are read from the shop's bars, and unpaid and paid purchases from the log and gem counts. Daily
 * free gems are checked by back-dating the saved login date and by changing the process time zone.
 * The timed offer is pushed forward by adding seconds to the static TimerManager.timeDiff, and
 * restarts reuse one persistent folder. Static clock, zone and duration changes are put back in
 * finally blocks so later tests are not shifted.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

/// <summary>The shop: opened over the lobby, its products, unpaid purchases, free gems, the timed offer.</summary>
public class ShopTests
{
    /// <summary>
    /// Taps the loading screen and waits for the lobby plus half a second. Passing the same folder
    /// again acts as a restart of the game on the saved data.
    /// </summary>
    static void ToLobby(string dir = null, params string[] options)
    {
        Play.Start("LoadingScene", dir, options);
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Play.Do("click LoadingCanvas/Loading");
        Play.Until(() => Lobby.Instance != null);
        Play.Wait(0.5f);
    }

    /// <summary>
    /// The short wait lets the product bars be built before Bars reads them.
    /// </summary>
    static Shop OpenShop()
    {
        Play.Do("click LobbyCanvas/TopBar/AddGemButton");
        Play.Until(() => Shop.Instance != null);
        Play.Wait(0.1f);
        return Shop.Instance;
    }

    /// <summary>
    /// The special offer bar is found here too, since the offer test picks it out of this array by
    /// its subtype.
    /// </summary>
    static ShopProducBar[] Bars(Shop shop)
    {
        return shop.productBarsContainer.GetComponentsInChildren<ShopProducBar>();
    }

    [Fact]
    public void GemButtonOpensTheListedProductsAndEscapeGivesTheLobbyBack()
    {
        ToLobby();
        Shop shop = OpenShop();
        // The shop mutes the lobby's audio while open, and closing it must unmute it.
        Assert.True(Lobby.Instance.audioSource.mute);
        ShopProducBar[] bars = Bars(shop);
        // Ids run 1 to 5 in order, and each icon name follows from its id, for example id 3 gives
        // shop_dia03.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, bars.Select(b => b.gemProductId));
        Assert.Equal(new[] { "10 gems", "33 gems", "110 gems", "230 gems", "650 gems" }, bars.Select(b => b.productDescriptionText.text));
        Assert.Equal(new[] { "¥1", "¥3", "¥10", "¥20", "¥55" }, bars.Select(b => b.priceText.text));
        Assert.All(bars, b => Assert.Equal("shop_dia0" + b.gemProductId, b.productIcon.sprite.name));
        // The device sends product info by message, joined in the order id, title, price, description.
        UnityEngine.Object.FindObjectOfType<AndroidIABService>().SendMessage("OnProductInfoReceived", "gem_product_2#&$&#Pile#&$&#¥6#&$&#Many gems");
        // Product id 2 sits at index 1, so the message for gem_product_2 updates the second bar's
        // title and price.
        Assert.Equal("Pile", bars[1].productDescriptionText.text);
        Assert.Equal("¥6", bars[1].priceText.text);

        // The first Escape closes only the shop. The second, with no alert showing, opens the exit
        // prompt.
        Play.Do("key Escape");
        Play.Until(() => Shop.Instance == null);
        Play.Wait(0.2f);
        Assert.False(Lobby.Instance.audioSource.mute);
        Assert.Null(AlertViewManager.Instance.GetCurrentAlertView());
        Play.Do("key Escape");
        Play.Wait(0.2f);
        Assert.IsType<ExitGameAlertView>(AlertViewManager.Instance.GetCurrentAlertView());
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void PurchaseEndsUnpaidWithTheGemsUnchanged()
    {
        ToLobby();
        Shop shop = OpenShop();
        LocalUser user = LocalUser.Instance;
        int gem = user.gem, bought = user.boughtGem;
        string buy = "ShopCanvas/Shop/ProductBars/ShopProductBar(Clone)/BuyButton";
        Play.Do("click " + buy);
        // In this runtime the payment ends unpaid: the shop shows its error view with isPaying
        // cleared and both gem counts unchanged.
        Play.Until(() => shop.errorView.activeSelf);
        Assert.False(shop.isPaying);
        Assert.Equal(gem, user.gem);
        Assert.Equal(bought, user.boughtGem);
        Assert.Single(Play.Log, l => l.Contains("currentActivity.Pay(1, \"gem_product_1\", \"ppmn\")"));
        Play.Do("click ShopCanvas/Shop/ErrorView");
        Assert.False(shop.errorView.activeSelf);

        // A second tap while the payment waits is ignored.
        ShopProducBar bar = Bars(shop)[0];
        // Invoking the handler directly runs no frames, so isPaying can be seen set before the
        // unpaid answer arrives.
        bar.buyButton.onClick.Invoke();
        Assert.True(shop.isPaying);
        bar.buyButton.onClick.Invoke();
        Play.Until(() => shop.errorView.activeSelf);
        // Two Pay calls in all: one from the first purchase and one from this pair, so the second
        // tap made no call.
        Assert.Equal(2, Play.Log.Count(l => l.Contains("currentActivity.Pay(")));
        Assert.Equal(gem, user.gem);
    }

    [Fact]
    public void PaidAnswerAddsTheProductsGemsOnce()
    {
        ToLobby();
        Shop shop = OpenShop();
        LocalUser user = LocalUser.Instance;
        int gem = user.gem, bought = user.boughtGem;
        // No purchase is started here, so the pending flag is set by hand as a tap would set it.
        shop.isPaying = true;
        // The device's answer for a paid purchase, sent by the test alone.
        Pay.Instance.SendMessage("_onSuccess", "gem_product_3");
        // gem_product_3 is the 110-gem product, so both the balance and the bought total rise by
        // exactly 110.
        Assert.Equal(gem + 110, user.gem);
        Assert.Equal(bought + 110, user.boughtGem);
        Assert.False(shop.isPaying);
        Assert.False(shop.errorView.activeSelf);
    }

    [Fact]
    public void TooFewGemsInABattleOpenTheShopOverItAndCloseGivesTheBattleBack()
    {
        ToLobby();
        Director.Instance.LoadBattle(1);
        Play.Until(() => Battle.Instance != null);
        Play.Wait(1f);
        AlertViewManager alerts = AlertViewManager.Instance;
        // An alert such as a tutorial may be open after the battle loads. It is hidden first so
        // the later Escape reaches the exit prompt.
        if (alerts.GetCurrentAlertView() != null)
        {
            alerts.HideAlertView(alerts.GetCurrentAlertView(), null);
            Play.Until(() => alerts.GetCurrentAlertView() == null);
        }
        // With 5 gems, spending 20 fails, leaves the balance at 5 and opens the shop over the
        // battle.
        LocalUser.Instance.gem = 5;
        Assert.False(LocalUser.Instance.ChangeGem(-20));
        Assert.Equal(5, LocalUser.Instance.gem);
        Play.Until(() => Shop.Instance != null);
        Assert.True(Battle.Instance.audioSource.mute);
        Play.Do("click ShopCanvas/Shop/CloseButton");
        Play.Until(() => Shop.Instance == null);
        Play.Wait(0.2f);
        Assert.False(Battle.Instance.audioSource.mute);
        Play.Do("key Escape");
        Play.Wait(0.2f);
        Assert.IsType<ExitBattleAlertView>(alerts.GetCurrentAlertView());
    }

    [Fact]
    public void FreeGemsAreGivenOnceADay()
    {
        string dir = Play.NewDir();
        // All three starts share one folder. Start 1 keeps the login date that start 0 saved, so
        // it alone finds the reward already claimed.
        for (int start = 0; start < 3; start++)
        {
            // The first and the last start fall on a new calendar day, which resets the daily flag.
            if (start != 1)
            {
                Settings.preLoginDate = TimerManager.GetCurrentTimeStamp() - 86400;
            }
            ToLobby(dir);
            OpenShop();
            GameObject button = Engine.FindByPath("ShopCanvas/Shop/ShopOfferButton");
            Assert.Equal(start != 1, button.activeInHierarchy);
            if (button.activeInHierarchy)
            {
                int gem = LocalUser.Instance.gem;
                Play.Do("click ShopCanvas/Shop/ShopOfferButton");
                // The reward is 30 gems, added on the click before any frame runs. The button
                // hides after a frame.
                Assert.Equal(gem + 30, LocalUser.Instance.gem);
                Play.Wait(0.1f);
                Assert.False(button.activeInHierarchy);
            }
        }
    }

    [Fact]
    public void OfferBarShowsWhenTheOnlineParameterIsOnAndCountsDownWhileTheOfferTimerRuns()
    {
        LocalUser.ShopOfferInfo offer = null;
        ShopProducBar offered = null;
        // The special bar replaces the offered product's bar only while the online parameter is on.
        foreach (bool enabled in new[] { false, true })
        {
            // Each pass starts on a fresh folder, and only the second pass sets the online
            // parameter.
            ToLobby(null, enabled ? new[] { "--param", "gem_offer_enable=1" } : new string[0]);
            offer = LocalUser.Instance.shopOfferInfo;
            // The last offer ended eight days ago, past the 7-day gap: a new one is drawn and runs.
            offer.preOfferOverDate = DateTime.Now.AddDays(-8).ToBinary();
            // Recomputing the timers from the back-dated end starts the offer timer at once.
            offer.RefreshOfferTimers();
            Assert.True(offer.offerTimer.running);
            ShopProducBar[] bars = Bars(OpenShop());
            Assert.Equal(5, bars.Length);
            // Exactly one bar matches the drawn product. After the loop, offer and offered hold
            // the second, enabled pass.
            offered = bars.Single(b => b.gemProductId == offer.productId);
            Assert.Equal(enabled, offered is ShopProductSpecialOfferBar);
        }

        ShopProductSpecialOfferBar bar = (ShopProductSpecialOfferBar)offered;
        ProductMeta.GemProduct product = ProductMeta.gemProducts[offer.productId];
        // Both counts come from the product table, the gem count and the drawn bonus item's count,
        // shown as whole numbers.
        Assert.Equal(((int)product.gemCount).ToString(), bar.productCountText.text);
        Assert.Equal(((int)product.offerInfo.bonusItems[offer.bonusItemIndex].count).ToString(), bar.bonusItemCountText.text);
        // Each round compares the shown countdown with the timer's remaining seconds within 1.5,
        // then adds a minute so the next round sees a lower value.
        try
        {
            for (int i = 0; i < 2; i++)
            {
                Play.Wait(0.1f);
                TimeSpan shown = TimeSpan.Parse(bar.timerText.text);
                Assert.InRange(offer.offerTimer.time - shown.TotalSeconds, 0, 1.5);
                TimerManager.timeDiff += 60;
            }
        }
        finally
        {
            TimerManager.timeDiff = 0;
        }
    }

    [Fact]
    public void FreeGemsComeBackOnTheDevicesNewDayInAnyTimeZone()
    {
        string zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            // East of UTC the first second of the local day is still yesterday in UTC; west of it the last
            // second of yesterday is already today in UTC.
            foreach (var (tz, fromMidnight, newDay) in new[] { ("Asia/Tokyo", 1, false), ("Pacific/Honolulu", -1, true) })
            {
                // Setting TZ and clearing the cache makes TimeZoneInfo.Local take the new zone for
                // the starts below.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
                string dir = Play.NewDir();
                ToLobby(dir);
                // These settings reach the second start only through the folder, since
                // FreshProcess clears the in-memory settings.
                Settings.freeRewardToday = true;
                // In Tokyo, +1 is the first second of today, so there is no new day and no button.
                // In Honolulu, -1 is the last second of yesterday, so the reward comes back.
                Settings.preLoginDate = new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds() + fromMidnight;
                ToLobby(dir);
                OpenShop();
                Assert.Equal(newDay, Engine.FindByPath("ShopCanvas/Shop/ShopOfferButton").activeInHierarchy);
            }
        }
        finally
        {
            // Restores the process's own zone for later tests; a null value removes TZ again.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void AnOfferKeepsItsDrawAndItsEndAcrossRestarts()
    {
        string dir = Play.NewDir();
        ToLobby(dir);
        LocalUser.ShopOfferInfo offer = LocalUser.Instance.shopOfferInfo;
        double duration = ProductMeta.gemProductOfferDuration;
        try
        {
            // The last offer ended six days ago: the next one opens at midnight while the game runs.
            offer.preOfferOverDate = TimerManager.GetNowDate().Date.AddDays(-6).ToBinary();
            offer.RefreshOfferTimers();
            // Moving the clock a minute past the wait makes the timer fire on the next frames and
            // open the offer.
            TimerManager.timeDiff += offer.nextOfferTimer.time + 60;
            Play.Wait(0.1f);
            Assert.True(offer.offerTimer.running);
            // The bought flag, the draw and the absolute end time are kept so the restart below
            // can compare them, allowing a second for rounding.
            offer.OnBought();
            int product = offer.productId, bonus = offer.bonusItemIndex;
            double end = TimerManager.GetCurrentTimeStamp() + offer.offerTimer.time;
            ToLobby(dir);
            offer = LocalUser.Instance.shopOfferInfo;
            Assert.Equal(product, offer.productId);
            Assert.Equal(bonus, offer.bonusItemIndex);
            Assert.True(offer.hasBought);
            Assert.InRange(TimerManager.GetCurrentTimeStamp() + offer.offerTimer.time - end, -1, 1);

            // A three-day offer, drawn now, ends at the same time when the game starts again the next day.
            ToLobby();
            offer = LocalUser.Instance.shopOfferInfo;
            // With the duration set to 3 and the last end eight days back, a new offer is drawn.
            // The refresh a day later must keep preOfferOverDate and so leave the end in place.
            ProductMeta.gemProductOfferDuration = 3;
            offer.preOfferOverDate = TimerManager.GetNowDate().AddDays(-8).ToBinary();
            offer.RefreshOfferTimers();
            long anchor = offer.preOfferOverDate;
            end = TimerManager.GetCurrentTimeStamp() + offer.offerTimer.time;
            TimerManager.timeDiff += 86400;
            offer.RefreshOfferTimers();
            Assert.Equal(anchor, offer.preOfferOverDate);
            Assert.InRange(TimerManager.GetCurrentTimeStamp() + offer.offerTimer.time - end, -1, 1);
        }
        finally
        {
            TimerManager.timeDiff = 0;
            // Both statics go back so later tests see the real clock and offer duration.
            ProductMeta.gemProductOfferDuration = duration;
        }
    }
}
