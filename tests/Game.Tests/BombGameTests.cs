/*
 * Tests the two bomb-disarm panels. BombUI is built into Mission 5's scene with its code rows and
 * per-readout components, and BombUI2 is built on its own with three readouts. Each test steps the
 * engine until a readout shows, or avoids, its code sprite, then presses that readout's button.
 * The button's onClick listener calls the panel's handler with the readout's index. The panels are
 * built inactive while their fields are set. Checks then read the result colours, the centre text,
 * the mission timer, and what is shown or hidden once the panel closes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J59: the two bomb-disarm games on their own, in the free-roam scene of MissionScene.</summary>
public class BombGameTests : World
{
    /// <summary>
    /// Index i holds the sprite loaded as "Digit" + i, so digits[n] is the sprite that readouts are
    /// compared with for digit n.
    /// </summary>
    static Sprite[] Digits() => Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Digit" + i)).ToArray();

    /// <summary>
    /// The RectTransform is added first, as the UI components require one.
    /// </summary>
    static T Ui<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    /// <summary>Mission 5's bomb panel for its first bomb (codes 3, 7, 1), buttons wired to BombButton.</summary>
    static (BombUI ui, Mission05Extension m5) BombPanel()
    {
        MissionContext ctx = MissionScene.Build<Mission05Extension>();
        InputController.instance.CenterScreenText = Ui<Text>("CenterText");
        var m5 = (Mission05Extension)ctx.missionExtension;
        m5.timer = 100;
        m5.sniffTargets = new List<Transform> { new GameObject("Target0").transform, new GameObject("Target1").transform };
        // The second target starts inactive so the disarm test can see the first bomb's success
        // turn it on.
        m5.sniffTargets[1].gameObject.SetActive(false);
        m5.bombIndicators = new[] { new GameObject("Indicator0"), new GameObject("Indicator1") };
        m5.controlTray = new GameObject("ControlTray");
        // The tray starts hidden so the disarm test can see the finished bomb bring it back.
        m5.controlTray.SetActive(false);
        m5.explosions = new List<ParticleSystem> { new GameObject("Boom0").AddComponent<ParticleSystem>(), new GameObject("Boom1").AddComponent<ParticleSystem>() };
        var panel = new GameObject("BombUI");
        // The panel stays inactive while its fields are set, because a component added to an
        // active object runs its Awake and OnEnable at once, before those fields would exist.
        panel.SetActive(false);
        BombUI ui = panel.AddComponent<BombUI>();
        ui.background = new GameObject("Background");
        ui.innerContainer = new GameObject("Inner");
        ui.digitalNumbers = Digits();
        // Each row is one bomb and each vector component one readout. The end of the disarm test
        // expects the second row's possibleDigits of 6 as each readout's cycle length, with that
        // row's code 2 first in every cycle.
        ui.disarmCodes = new[] { new Vector3(3, 7, 1), new Vector3(2, 2, 2) };
        ui.possibleDigits = new[] { new Vector3(4, 5, 6), new Vector3(6, 6, 6) };
        ui.intervals = new[] { new Vector3(0.5f, 0.4f, 0.3f), new Vector3(0.3f, 0.3f, 0.3f) };
        ui.missionExtension = m5;
        ui.components = Enumerable.Range(0, 3).Select(i =>
        {
            // The result light starts black, so green or red later shows the press was judged.
            var c = new BombUI.BombInterfaceComponent { button = Ui<Button>("Stop" + i), result = Ui<Image>("Result" + i), readout = Ui<Image>("Readout" + i), digitCycle = new List<Sprite>() };
            c.result.color = Color.black;
            // i is the Select lambda's own parameter, so each button's listener keeps its own
            // index: Stop0 calls BombButton(0), and so on.
            c.button.onClick.AddListener(() => ui.BombButton(i));
            return c;
        }).ToArray();
        panel.SetActive(true);   // Mission 5 shows the panel when a bomb is dug up
        return (ui, m5);
    }

    /// <summary>Waits until readout i shows (or does not show) its code, then presses its stop button.</summary>
    static void StopReadout(Button button, Image readout, Sprite code, bool onCode)
    {
        // RunUntil steps the engine for up to 10 seconds until the readout shows the code (onCode
        // true) or anything else (false). The assert fails if that state never comes.
        Assert.True(Engine.RunUntil(() => (readout.sprite == code) == onCode, 10f));
        MissionScene.Press(button);
    }

    [Fact]
    public void J59_StoppingEachReadoutOnItsCodeDisarmsTheBombAndAddsTime()
    {
        var (ui, m5) = BombPanel();
        Sprite[] digits = ui.digitalNumbers;
        int[] codes = { 3, 7, 1 };
        for (int i = 0; i < 3; i++)
        {
            StopReadout(ui.components[i].button, ui.components[i].readout, digits[codes[i]], true);
            Assert.Equal(Color.green, ui.components[i].result.color);
            Assert.False(ui.components[i].button.interactable);
        }
        // The third press alone does not give the verdict; one more frame lets the panel publish
        // CLEAR.
        Engine.Frame();
        Assert.True(ui.GetProcessing());
        Assert.Equal("CLEAR", InputController.instance.CenterScreenText.text);
        Assert.True(ui.GetDisarmed());
        // 100 at the start, plus 10 for each of the three correct stops, plus 20 for disarming,
        // gives 150.
        Assert.Equal(100 + 3 * 10 + 20, m5.timer);

        Assert.True(Engine.RunUntil(() => !ui.gameObject.activeSelf, 3f));
        // One bomb is counted done, and the explosions list drops from two entries to one.
        Assert.Equal((1, 1), (m5.bombComplete, m5.explosions.Count));
        Assert.False(m5.sniffTargets[0].gameObject.activeSelf);
        Assert.True(m5.sniffTargets[1].gameObject.activeSelf);
        Assert.False(m5.bombIndicators[0].activeSelf);
        Assert.True(m5.controlTray.activeSelf);
        Assert.False((GMRewrite.currentCharacter as PlayerController).hit);

        // The next bomb rebuilds its cycles from the second row: six digits, code 2 first.
        ui.gameObject.SetActive(true);
        Assert.All(ui.components, c => Assert.Equal(new[] { 6, 6 }, new[] { c.possibleDigits, c.digitCycle.Count }));
        Assert.All(ui.components, c => Assert.Same(digits[2], c.digitCycle[0]));
    }

    /// <summary>
    /// The wrong readout is the first (0) or the last (2).
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(2)]
    public void J59_OneReadoutStoppedOffItsCodeFailsTheBomb(int wrong)
    {
        var (ui, m5) = BombPanel();
        int[] codes = { 3, 7, 1 };
        for (int i = 0; i < 3; i++)
            StopReadout(ui.components[i].button, ui.components[i].readout, ui.digitalNumbers[codes[i]], i != wrong);
        Assert.Equal(Color.red, ui.components[wrong].result.color);
        Engine.Frame();
        Assert.Equal("FAIL", InputController.instance.CenterScreenText.text);
        Assert.False(ui.GetDisarmed());
        // Only two stops were right and the bomb failed, so 100 + 2 × 10 = 120, with no 20 bonus.
        Assert.Equal(100 + 2 * 10, m5.timer);
        Assert.True(Engine.RunUntil(() => !ui.gameObject.activeSelf, 4f));
        Assert.True((GMRewrite.currentCharacter as PlayerController).hit);
        Assert.Equal(1, m5.bombComplete);
    }

    /// <summary>BombUI2 with three readouts cycling digits 1, 4, 6, 8, wired to ButtonPress.</summary>
    static BombUI2 Disarmer()
    {
        var go = new GameObject("BombUI2");
        go.SetActive(false);
        var ui = go.AddComponent<BombUI2>();
        ui.background = new GameObject("Background");
        ui.digitalNumbers = Digits();
        ui.components = Enumerable.Range(0, 3).Select(i =>
        {
            // Intervals of 0.2, 0.3 and 0.4 make each readout cycle at its own speed.
            // randomizeOffset is on for all three.
            var c = new BombUI2.BombComponents { Button = Ui<Button>("Stop" + i), Result = Ui<Image>("Result" + i), Readout = Ui<Image>("Readout" + i),
                                                 interval = 0.2f + 0.1f * i, possibleDigits = new[] { 1, 4, 6, 8 }, randomizeOffset = true };
            c.Button.onClick.AddListener(() => ui.ButtonPress(i));
            return c;
        }).ToArray();
        // Every graphic is hidden before StartDisarming. The end of the test checks they are
        // hidden again.
        ui.ToggleGraphics(false);
        return ui;
    }

    /// <summary>
    /// -1 means no readout is stopped wrongly.
    /// </summary>
    [Theory]
    [InlineData(-1, BombUI2.Result.DISARMED)]
    [InlineData(1, BombUI2.Result.EXPLODED)]
    public void J59_BombUI2EndsDisarmedOnlyWhenEveryReadoutStopsOnItsDigit(int wrong, BombUI2.Result end)
    {
        BombUI2 ui = Disarmer();
        ui.StartDisarming();
        Engine.Frame();
        Assert.Equal(BombUI2.Result.PROCESSING, ui.GetResult());
        for (int i = 0; i < 3; i++)
        {
            BombUI2.BombComponents c = ui.components[i];
            // The player watches the result light: white while the readout shows the disarm digit.
            Assert.True(Engine.RunUntil(() => (c.Result.color == Color.white) == (i != wrong) && c.Readout.sprite == ui.digitalNumbers[c.currentDigit], 10f));
            Assert.Equal(i != wrong, c.currentDigit == c.disarmDigit);
            MissionScene.Press(c.Button);
            Assert.Equal(i != wrong ? Color.green : Color.red, c.Result.color);
            // Half a second later the light still shows the verdict; it does not return to the
            // cycling colours.
            Engine.Run(0.5f);
            Assert.Equal(i != wrong ? Color.green : Color.red, c.Result.color);
        }
        Engine.Frame();
        Assert.Equal(end, ui.GetResult());
        Assert.False(ui.gameObject.activeSelf);
        // After the last press and a frame, the panel, its background and every button object are
        // inactive.
        Assert.False(ui.background.activeSelf || ui.components.Any(c => c.Button.gameObject.activeSelf));

    }
}
