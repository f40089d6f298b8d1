/*
 * Tests the refill buttons, the yes/no dialog, store purchases through Purchaser and ad start-up,
 * each on the shop scene that ShopWorld builds anew for every test. Most tests click a control,
 * read the offered replies with Replies, press one with Reply, then assert on the dog's stat
 * values, GMRewrite's score and flags, and the score in the save file. Advertisement.Initialize
 * and any Advertisement.result are set before the click, because the replies offered and the ad
 * outcome are checked from that click on.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : ShopWorld
{
    /// <summary>
    /// Makes a refill button for one stat, named after the enum value, and puts a new timer object
    /// into its private TimerPrefab field; the health test later reads that timer's text from the
    /// button's children.
    /// </summary>
    UI_ShopRestoreButton Restore(UI_ShopRestoreButton.Restore stat) => Make<UI_ShopRestoreButton>("Restore" + stat, r =>
    {
        r.statToRestore = stat;
        SetField(r, "TimerPrefab", Timer().gameObject);
    });

    [Fact]
    public void J30_RefillHealthForBones()
    {
        Advertisement.Initialize("game", false);
        var b = Restore(UI_ShopRestoreButton.Restore.HEALTH);
        dogs[0].Health.currentValue = 3;
        Bones(2500);
        Click(b);
        // With ads initialised and enough bones, all three replies are offered, in this order.
        Assert.Equal(new[] { "BONES", "WATCH AD", "CANCEL" }, Replies());
        Reply("BONES");
        Assert.Equal(dogs[0].Health.maxValue, dogs[0].Health.currentValue);
        // From 2500 bones, 500 left means this health refill cost 2000; the save file must show
        // the same 500.
        Assert.Equal(500, GMRewrite.GetScore());
        Assert.Equal(500, Saved().Score);
        // The timer under the button reads FULL once health is back at its maximum.
        Assert.Equal("FULL", b.GetComponentInChildren<ShopTimerMaterial>().textTime.text);
    }

    /// <summary>
    /// The 0 cases are given 5000 bones, so bones would also be affordable; the 10 case checks that
    /// the ad is still offered without them.
    /// </summary>
    [Theory]
    [InlineData(ShowResult.Finished, 0)]
    [InlineData(ShowResult.Skipped, 0)]
    [InlineData(ShowResult.Finished, 10)]   // too few bones: the ad is still offered
    public void J30_RefillTurboAfterAd(ShowResult result, int bones)
    {
        Advertisement.Initialize("game", false);
        Advertisement.result = result;
        var b = Restore(UI_ShopRestoreButton.Restore.TURBO);
        dogs[0].Stamina.currentValue = 25;
        Bones(bones == 0 ? 5000 : bones);
        Click(b);
        Reply("WATCH AD");
        // Turbo goes from 25 to 100 after a finished ad and stays at 25 after a skipped one.
        Assert.Equal(result == ShowResult.Finished ? 100 : 25, dogs[0].Stamina.currentValue);
        // The ad costs no bones: 5000 or 10 remain, whatever the result.
        Assert.Equal(bones == 0 ? 5000 : bones, GMRewrite.GetScore());
        Assert.Empty(Replies());
    }

    /// <summary>
    /// Health at 10 counts as full, so only OKAY is offered; turbo at 50, with 1000 bones and no
    /// Advertisement.Initialize, gets the bones-shop offer instead.
    /// </summary>
    [Theory]
    [InlineData(UI_ShopRestoreButton.Restore.HEALTH, 10f, new[] { "OKAY" })]
    [InlineData(UI_ShopRestoreButton.Restore.TURBO, 50f, new[] { "BONES\nSHOP", "CANCEL" })]  // no ad ready, too few bones
    public void J30_AtMaxOrPoor_TakesNothing(UI_ShopRestoreButton.Restore stat, float value, string[] replies)
    {
        var b = Restore(stat);
        (stat == UI_ShopRestoreButton.Restore.HEALTH ? dogs[0].Health : dogs[0].Stamina).currentValue = value;
        Bones(1000);
        Click(b);
        Assert.Equal(replies, Replies());
        // The last reply, OKAY or CANCEL, closes the dialog; the stat and the 1000 bones must be
        // unchanged after it.
        Reply(replies[replies.Length - 1]);
        Assert.Equal(value, (stat == UI_ShopRestoreButton.Restore.HEALTH ? dogs[0].Health : dogs[0].Stamina).currentValue);
        Assert.Equal(1000, GMRewrite.GetScore());
        // Closing the dialog must leave the shop free to change character again.
        Assert.True(shop.canChangeCharacter);
    }

    [Fact]
    public void J30_ShopAdsRefill()
    {
        Advertisement.Initialize("game", false);
        dogs[0].Health.currentValue = 1;
        dogs[0].Stamina.currentValue = 0;
        // Called on the shop directly, with no button or dialog, the two ads refill health from 1
        // to 10 and stamina from 0 to 100.
        shop.ShowHealthAd();
        shop.ShowStaminaAd();
        Assert.Equal(10, dogs[0].Health.currentValue);
        Assert.Equal(100, dogs[0].Stamina.currentValue);
    }

    [Fact]
    public void J31_DialogOneButtonPerReply_RunsChosenAndCloses()
    {
        YesNoDialog d = YesNoDialog.instance;
        string chosen = null;
        // Each callback records its reply and sets DestroyWindow, which the later asserts rely on
        // to see the dialog close.
        _callbacks Pick(string s) => () => { chosen = s; d.DestroyWindow = true; };
        d.Initialize("PICK ONE", new[] { "A", "B", "C" }, new[] { Pick("A"), Pick("B"), Pick("C") });
        d.ShowDialog();
        // One frame lets the shown dialog create its reply buttons before Replies reads them.
        Engine.Frame();
        Assert.Equal(new[] { "A", "B", "C" }, Replies());
        Assert.Equal("PICK ONE", d.text.text);
        Assert.True(d.container.gameObject.activeSelf);
        Reply("B");
        Assert.Equal("B", chosen);
        Assert.Empty(Replies());
        // The choice closes the dialog at once, but its container is checked as hidden only after
        // one more frame.
        Assert.False(d.IsShowing());
        Engine.Frame();
        Assert.False(d.container.gameObject.activeSelf);
    }

    [Fact]
    public void J31_DialogGivesEachReplyItsSprite()
    {
        Sprite yes = new Sprite(), no = new Sprite();
        // Both callbacks are null; only the sprite on each reply button is checked, in the order
        // FindObjectsOfType returns the buttons.
        YesNoDialog.instance.Initialize("SURE?", new[] { "YES", "NO" }, new[] { yes, no }, new _callbacks[2]);
        YesNoDialog.instance.ShowDialog();
        Engine.Frame();
        Assert.Equal(new[] { yes, no }, System.Array.ConvertAll(Object.FindObjectsOfType<YNDButton>(), b => b.image.sprite));
    }

    [Fact]
    public void J32_PurchaserInitialisesItsProducts_DeclinedReported()
    {
        var p = Make<Purchaser>("Purchaser");
        var results = new System.Collections.Generic.List<bool>();
        // No purchase is paid for here, so every buy is declined and each of the seven expected
        // results is false.
        foreach (var c in Purchaser.LanrilorConsumables) p.BuyConsumable(c, results.Add);
        p.BuyProductID(Purchaser.FRANK_PRODUCT_ID, results.Add);
        p.BuyProductID(Purchaser.SKIP_LEVEL_ID, results.Add);
        p.BuyProductID("NOT-A-PRODUCT", results.Add);
        // The store sees the consumables' IDs first, then the two product IDs; NOT-A-PRODUCT is
        // not among the requests.
        Assert.Equal(new[] { "FBP300", "BBP99", "SBP199", "GBP299", "PBP499", "Sgtfrank", "SKPLVL" }, UnityPurchasing.purchases);
        Assert.Equal(new bool[7], results);
        Assert.False(p.isPurchasing);
        // A declined purchase grants nothing: no bones, and character 6 is not bought.
        Assert.Equal(0, GMRewrite.GetScore());
        Assert.False(GMRewrite.purchasedCharacters[6]);
    }

    [Theory]
    [InlineData(Purchaser.BONES_8250_ID)]
    [InlineData(Purchaser.SKIP_LEVEL_ID)]
    [InlineData(Purchaser.FRANK_PRODUCT_ID)]
    public void J32_PaidProductApplied(string id)
    {
        // canSkipLevel is static, so it is reset here before the skip-level case asserts that the
        // purchase set it.
        GMRewrite.canSkipLevel = false;
        var p = Make<Purchaser>("Purchaser");
        bool? result = null;
        UnityPurchasing.PayNextPurchase();
        // The result reaches the callback before BuyProductID returns, since it is asserted
        // straight after.
        p.BuyProductID(id, ok => result = ok);
        Assert.True(result);
        // Only the bones product changes the score, from 0 to 40000.
        Assert.Equal(id == Purchaser.BONES_8250_ID ? 40000 : 0, GMRewrite.GetScore());
        Assert.Equal(id == Purchaser.SKIP_LEVEL_ID, GMRewrite.canSkipLevel);
        Assert.Equal(id == Purchaser.FRANK_PRODUCT_ID, GMRewrite.purchasedCharacters[6] && GMRewrite.unlockedCharacters[6]);
        p.BuyProductID(id, ok => result = ok);       // paid once only
        Assert.False(result);
    }

    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, 1)]
    [InlineData(RuntimePlatform.Android, 0)]
    public void J32_RestoreAsksTheAppleStoreOnly(RuntimePlatform platform, int restores)
    {
        Application.SetPlatform(platform);
        // An iPhone player sends one restore request to the store; Android sends none.
        Make<Purchaser>("Purchaser").RestorePurchases();
        Assert.Equal(restores, UnityPurchasing.restores);
    }

    [Fact]
    public void J33_AdsInitialiseOnce_ShowReturnsResult()
    {
        // The first ads object is put in test mode through its private testMode field; one frame
        // lets it initialise.
        Make<NewUnityAds>("Ads", a => SetField(a, "testMode", true));
        Engine.Frame();
        Assert.True(AdsWrapper.IsReady());
        // The second object is made without test mode; testMode still being true after its frame
        // shows the first initialisation was kept.
        Make<NewUnityAds>("Ads2");                  // a later scene's copy
        Engine.Frame();
        Assert.True(Advertisement.testMode);
        Advertisement.result = ShowResult.Skipped;
        ShowResult? got = null;
        // Show passes the result to its callback before returning, ends with isShowing false and
        // records exactly one show.
        AdsWrapper.Show(r => got = r);
        Assert.Equal(ShowResult.Skipped, got);
        Assert.False(AdsWrapper.isShowing);
        Assert.Single(Advertisement.shows);
    }

    [Fact]
    public void J33_UnsupportedPlatform_NoAds()
    {
        // On the Windows editor platform the ads object must not become ready.
        Application.SetPlatform(RuntimePlatform.WindowsEditor);
        Make<NewUnityAds>("Ads");
        Engine.Frame();
        Assert.False(AdsWrapper.IsReady());
    }
}
