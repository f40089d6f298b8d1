/*
 * Exercises the social layer in three groups: SocialWrapper's Play Games sign-in, its one-instance
 * rule and achievement grants; SocialMedia's share, tweet and rate buttons, built on a
 * FacebookHelper; and the sample SDK menus drawn through GUILayout. Tests build objects with Make
 * and advance frames with Engine. They then read back FB.requests, Debug.logged,
 * Application.openedURLs and GUILayout.buttons. SocialWrapper.instance and FacebookHelper.instance
 * are static, and the tests check which object they point to after duplicates appear.
 */
using System.Linq;
using System.Net;
using Facebook.Unity;
using Facebook.Unity.Example;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// J81 (the play-services declarations under src/GooglePlayGames/, src/Com/ and GPGSIds compile)
// is covered by the build itself; its ids are used below.
public class SocialTests : World
{
    /// <summary>
    /// Counts the entries of FB.requests whose key equals the given method name; the tests use it
    /// to check Init and ActivateApp totals.
    /// </summary>
    static int Requests(string method) => FB.requests.Count(r => r.Key == method);

    [Fact]
    public void J78_WrapperActivatesPlayGamesSignsInAndGrantsAchievement()
    {
        // No frame runs between fetching instance and the next assert, so Social.Active must
        // already be the Play Games platform at this point.
        SocialWrapper sw = SocialWrapper.instance;
        Assert.Same(PlayGamesPlatform.Instance, Social.Active);
        // Sign-in is expected only after a frame has run, not on activation; signIns of exactly 1
        // also rules out a repeated sign-in.
        Engine.Frame();
        Assert.Equal(1, PlayGamesPlatform.signIns);
        Assert.True(Social.localUser.authenticated);

        // A grant reports full progress: the single reported entry pairs the achievement id with
        // 100.0.
        sw.GrantAchievement(GPGSIds.achievement_catch_the_purse_snatcher);
        var r = Assert.Single(PlayGamesPlatform.reported);
        Assert.Equal(GPGSIds.achievement_catch_the_purse_snatcher, r.Key);
        Assert.Equal(100.0, r.Value);
    }

    /// <summary>
    /// Both rows must end with no report and the warning: either sign-in is refused and a frame
    /// runs, or the grant comes before any frame could sign in.
    /// </summary>
    [Theory]
    [InlineData(false)] // sign-in refused
    [InlineData(true)]  // granted before Start has signed in
    public void J78_NotSignedIn_GrantOnlyWarns(bool beforeStart)
    {
        // When beforeStart is true, sign-in would succeed, so skipping the frame isolates the
        // grant that comes too early.
        PlayGamesPlatform.signInAnswer = beforeStart;
        SocialWrapper sw = SocialWrapper.instance;
        if (!beforeStart) Engine.Frame();
        sw.GrantAchievement(GPGSIds.achievement_mission_6);
        Assert.Empty(PlayGamesPlatform.reported);
        Assert.Contains("Warning: Not authenticated in call to GrantAchievement().", Debug.logged);
    }

    [Fact]
    public void J78_SecondWrapperDestroysItself_FirstSurvivesSceneLoads()
    {
        // The second wrapper must be deactivated at once and destroyed within the next frame,
        // leaving instance on the first wrapper and one sign-in in total.
        SocialWrapper first = Make<SocialWrapper>("Social");
        SocialWrapper second = Make<SocialWrapper>("Social (2)");
        Assert.False(second.gameObject.activeSelf);
        Engine.Frame();
        // Unity's overloaded == reports a destroyed object as null even though the C# reference
        // still exists, which is why this test compares with == rather than using Assert.Null.
        Assert.True(second == null);
        Assert.Same(first, SocialWrapper.instance);
        Assert.Equal(1, PlayGamesPlatform.signIns);

        // Loading another level must neither destroy nor replace the first wrapper.
        Application.LoadLevel(2);
        Engine.Frame();
        Assert.Same(first, SocialWrapper.instance);
        Assert.True(first != null);
    }

    SocialMedia ShareScene()
    {
        Make<FacebookHelper>("Facebook");
        return Make<SocialMedia>("SocialButtons");
    }

    [Fact]
    public void J79_ShareTweetAndRate()
    {
        SocialMedia sm = ShareScene();
        // Building the scene alone yields one Init and one ActivateApp before any button is
        // pressed.
        Assert.Equal(1, Requests("Init"));
        Assert.Equal(1, Requests("ActivateApp"));

        sm.OnClickFacebook();
        // The share is the last request; its contentTitle and contentURL parameters are checked,
        // and a success must log no ShareLink Error line.
        var share = FB.requests.Last();
        Assert.Equal("ShareLink", share.Key);
        Assert.Equal("Download Get 'Em", share.Value["contentTitle"]);
        Assert.Equal("http://www.game-site.example/", share.Value["contentURL"]);
        Assert.DoesNotContain(Debug.logged, l => l.StartsWith("ShareLink Error"));

        sm.OnClickTwitter();
        sm.OnClickRateApp();
        Assert.Equal(2, Application.openedURLs.Count);
        // The tweet URL is the intent prefix plus URL-encoded text; stripping the prefix and
        // decoding it lets the test check how the message starts and that it ends with the game
        // page link. Rate-app opens a store details URL as the second URL.
        const string tweet = "http://twitter.com/intent/tweet?text=";
        Assert.StartsWith(tweet, Application.openedURLs[0]);
        string text = WebUtility.UrlDecode(Application.openedURLs[0].Substring(tweet.Length));
        Assert.StartsWith("I'm playing Get 'Em", text);
        Assert.EndsWith("http://www.game-site.example/the-game", text);
        Assert.Equal("market://details?id=com.cylezo.lanrilor", Application.openedURLs[1]);
    }

    [Theory]
    [InlineData(true, null, "ShareLink Error: ")]
    [InlineData(false, "network down", "ShareLink Error: network down")]
    public void J79_ShareCancelledOrFailed_IsLogged(bool cancelled, string error, string logged)
    {
        SocialMedia sm = ShareScene();
        // Both values are set before the click. A cancelled share logs the ShareLink Error prefix
        // with nothing after it, and a failed share appends the error text.
        FB.shareCancelled = cancelled;
        FB.shareError = error;
        sm.OnClickFacebook();
        Assert.Contains(logged, Debug.logged);
    }

    [Fact]
    public void J79_LaterHelperOnlyActivatesAndBecomesTheSharedOne()
    {
        // A helper created later must not initialise again: Init stays at 1, ActivateApp rises to
        // 2, and instance moves to the newer helper.
        ShareScene();
        FacebookHelper later = Make<FacebookHelper>("Facebook (2)");
        Assert.Equal(1, Requests("Init"));
        Assert.Equal(2, Requests("ActivateApp"));
        Assert.Same(later, FacebookHelper.instance);
    }

    /// <summary>
    /// Maps a kind name to a sample menu; any other name, such as Pay, builds the Pay menu.
    /// </summary>
    static MenuBase Menu(string kind) => kind switch
    {
        "AccessToken" => Make<AccessTokenMenu>(kind),
        "AppEvents" => Make<AppEvents>(kind),
        "AppLinks" => Make<AppLinks>(kind),
        _ => Make<Pay>(kind),
    };

    [Theory]
    [InlineData("AccessToken", "Refresh Access Token", "RefreshCurrentAccessToken", "Success", "Success Response: ")]
    [InlineData("AppLinks", "Get App Link", "GetAppLink", "Success", "Success Response: ")]
    [InlineData("AppLinks", "Fetch Deferred App Link", "FetchDeferredAppLinkData", "Success", "Success Response: ")]
    [InlineData("Pay", "Call Pay", "Pay", "Error", "Error Response: Payment declined")]
    [InlineData("AppEvents", "Log FB App Event", "LogAppEvent", "Logged FB.AppEvent", "")]
    public void J80_SampleMenuCallsOnPressAndShowsResult(string kind, string button, string method, string status, string response)
    {
        // The AppEvents row expects the analytics link it logs to end in this id.
        FB.AppId = "1234";
        MenuBase menu = Menu(kind);
        // The first frame only draws the menu: its button must be listed and no request made yet.
        Engine.Frame();
        Assert.Contains(button, GUILayout.buttons);
        Assert.Empty(FB.requests);

        // typed supplies the text-field value and pressed names the button clicked on the next
        // frame; the Pay row expects the typed text as its product.
        GUILayout.typed = "bone-pack";
        GUILayout.pressed = button;
        Engine.Frame();
        var req = Assert.Single(FB.requests);
        Assert.Equal(method, req.Key);
        // Success rows expect the Success Response prefix and Pay the declined error. The
        // AppEvents row passes an empty prefix, which any response starts with.
        Assert.Equal(status, menu.Status);
        Assert.StartsWith(response, menu.LastResponse);
        Assert.NotEmpty(LogView.events);
        if (kind == "Pay") Assert.Equal("bone-pack", req.Value["product"]);
        if (kind == "AppEvents")
        {
            Assert.Equal("fb_mobile_achievement_unlocked", req.Value["logEvent"]);
            // The link is read as the last space-separated word of the first LogView event.
            Assert.Equal("https://www.facebook.com/analytics/1234", LogView.events[0].Split(' ').Last());
        }
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, true)]
    [InlineData(RuntimePlatform.IPhonePlayer, true)]
    [InlineData(RuntimePlatform.WindowsEditor, false)]
    public void J80_DeferredAppLinkOfferedOnlyOnMobile(RuntimePlatform platform, bool offered)
    {
        // Only the Android and iPhone rows expect the deferred app link button; one direct OnGUI
        // call is enough to list the buttons drawn.
        Application.SetPlatform(platform);
        Engine.Call(Menu("AppLinks"), "OnGUI");
        Assert.Equal(offered, GUILayout.buttons.Contains("Fetch Deferred App Link"));
    }
}
