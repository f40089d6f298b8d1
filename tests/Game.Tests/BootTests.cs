/*
 * Tests the boot flow: the splash screen with and without a permission request, the title screen's
 * start button, and the Fader's fade and wait timers. Each test makes its objects with World's
 * Make and advances time with Engine.Run, Frame or RunUntil. It then reads the requested scene
 * loads from Engine.SceneLoads. Timings are checked as windows: nothing before one time, something
 * by a later one.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests : World
{
    SplashScreen Splash()
    {
        // An Image is put on the Fader object; J4 reads the fade's alpha from that Image's colour.
        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        return Make<SplashScreen>("Splash", s =>
        {
            s.alert = new GameObject("Alert").AddComponent<Image>();
            s.alert2 = new GameObject("Alert2").AddComponent<Image>();
            s.levelToLoad = 1;
        });
    }

    [Fact]
    public void J1_NoPermissionNeeded_FadesWaitsAndLoadsTheLevel()
    {
        SplashScreen splash = Splash();
        // No load may come in the first 4.5 seconds. The next line requires one by 6.5 seconds.
        Engine.Run(4.5f);
        Assert.Empty(Engine.SceneLoads);
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 2f));
        Assert.Equal(1, Engine.SceneLoads[0].buildIndex);
        Assert.False(splash.alert.gameObject.activeSelf);
    }

    [Fact]
    public void J1_PermissionNeeded_AlertThenGrantedLoads()
    {
        NoodlePermissionGranter.permissionNeeded = true;
        SplashScreen splash = Splash();
        Engine.Run(6f);
        Assert.True(splash.alert.gameObject.activeSelf);
        Assert.Empty(Engine.SceneLoads);

        // Pressing okay hides the first alert at once. The load then must follow within six
        // seconds.
        splash.OnOkay();
        Assert.False(splash.alert.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 6f));
        Assert.Equal(1, Engine.SceneLoads[0].buildIndex);
    }

    [Fact]
    public void J1_PermissionRefused_ShowsSecondAlertAndStays()
    {
        NoodlePermissionGranter.permissionNeeded = true;
        // With the grant refused, the splash must show the second alert and never load.
        NoodlePermissionGranter.grantAnswer = false;
        SplashScreen splash = Splash();
        Engine.Frame();
        splash.OnOkay();
        Engine.Run(6f);
        Assert.True(splash.alert2.gameObject.activeSelf);
        Assert.False(splash.alert.gameObject.activeSelf);
        Assert.Empty(Engine.SceneLoads);
    }

    [Fact]
    public void J2_StartButtonWaitsForFadeThenLoadsChosenScene()
    {
        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        Button button = null;
        var title = Make<TitleScreenController>("Title", t =>
        {
            button = new GameObject("Start").AddComponent<Button>();
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            t.startButton = button;
        });
        Assert.False(button.interactable);
        // The button is still locked at 5.3 seconds and must unlock by 5.7.
        Engine.Run(5.3f);
        Assert.False(button.interactable);
        Engine.Run(0.4f);
        Assert.True(button.interactable);
        // canvasAlpha is the stub's record of the last cross-fade, so the button's graphic has
        // faded fully in.
        Assert.Equal(1f, button.targetGraphic.canvasAlpha);

        title.LoadLevel(3);
        // The load is checked one frame after LoadLevel(3), and it uses build index 3.
        Engine.Frame();
        Assert.Equal(3, Engine.SceneLoads[0].buildIndex);
    }

    [Theory]
    [InlineData(true, 0f)]
    [InlineData(false, 1f)]
    public void J4_FadeReachesItsAlphaAndCallsItsActionOnce(bool fadeIn, float alpha)
    {
        Fader fader = Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        int calls = 0;
        Fader.instance.Fade(Color.black, 0.5f, fadeIn, () => calls++);
        Engine.Frame();
        Assert.Equal(Fader.FaderStatus.FADING, Fader.status);
        // One second is well past the 0.5-second fade. The action count must still be exactly one,
        // not one per frame.
        Engine.Run(1f);
        Assert.Equal(alpha, fader.GetComponent<Image>().color.a);
        Assert.Equal(Fader.FaderStatus.ENDFADE, Fader.status);
        Assert.Equal(1, calls);

        bool waited = false;
        fader.Wait(0.25f, () => waited = true);
        // A 0.25-second wait has not fired at 0.2 seconds but has by 0.3.
        Engine.Run(0.2f);
        Assert.False(waited);
        Engine.Run(0.1f);
        Assert.True(waited);
    }
}
