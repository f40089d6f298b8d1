using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Missions 7 (J53) and 8 (J54), each built in the MissionScene free-roam scene and run
/// from its trigger through the mission framework.</summary>
public class StoryMissionTests4 : World
{
    static ComicLine[] Lines(int n) => Enumerable.Range(0, n).Select(i => new ComicLine { line = "line " + i, speakerOnLeft = true, newStart = true }).ToArray();

    static T Box<T>(string name, Vector3 at, float size, Transform parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent, false);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * size;
        T c = go.AddComponent<T>();
        go.SetActive(active);
        return c;
    }

    static Transform Route(string name, params Vector3[] points)
    {
        var parent = new GameObject(name).transform;
        foreach (Vector3 p in points) { var w = new GameObject("Waypoint").transform; w.SetParent(parent, false); w.position = p; }
        return parent;
    }

    /// <summary>The HUD parts the missions write to beyond those MissionScene gives.</summary>
    static void Hud()
    {
        InputController.instance.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();
        InputController.instance.PauseButton = new GameObject("Pause").AddComponent<Button>();
        InputController.instance.dialogue = new[] { new ComicLine { line = "No more lookouts", speakerOnLeft = true, newStart = true } };
        GMRewrite.currentCharacter.gameObject.tag = "Player";
    }

    /// <summary>A player presses Next on the dialogue shown.</summary>
    static void CloseDialogue()
    {
        Assert.Equal(0f, Time.timeScale);
        DialogueComic.instance.Next();
        Assert.Equal(1f, Time.timeScale);
    }

    static void WalkInto(Component place)
    {
        GMRewrite.currentCharacter.transform.position = place.transform.position;
        Engine.Frame();
        Engine.Frame();
    }

    // ---------- J53 mission 7: depot tailing ----------

    /// <summary>Mission 7: nine depot people (0 the guide) over six columns of nine standpoints (bus 0-2,
    /// place 0-2), five detectors per column, four warning detectors, a lookout zone under the
    /// mission, the escape and sniper buses.</summary>
    static (MissionContext ctx, Mission07Extension m7) Depot()
    {
        MissionContext ctx = MissionScene.Build<Mission07Extension>(c => { c.dialogue = Lines(12); c.MissionSong = Resources.Load<AudioClip>("Depot"); }, m =>
        {
            m.people = Enumerable.Range(0, 9).Select(i => new Mission07Extension.DepotPerson { body = new GameObject("Person" + i) }).ToArray();
            foreach (var p in m.people) { p.body.AddComponent<Animator>(); p.body.AddComponent<NPCController>().SetMovement(MovementBase.CreateIdle()); }
            m.depotGrid = Enumerable.Range(0, 6).Select(col => new Mission07Extension.DepotColumn
            {
                position = Enumerable.Range(0, 9).Select(k => new Mission07Extension.DepotStandpoint
                { bus = k / 3, place = k % 3, realPosition = Route("Stand").transform }).ToArray()
            }).ToArray();
            foreach (var (s, k) in m.depotGrid.SelectMany(c => c.position).Select((s, k) => (s, k)))
                s.realPosition.position = new Vector3(300 + k * 3, 0, 300);
            m.viewpointColumns = Enumerable.Range(0, 6).Select(c => { var v = new GameObject("Viewpoints" + c); v.SetActive(false); return v; }).ToArray();
            m.detectorGrid = Enumerable.Range(0, 6).Select(c => new Mission07Extension.DetectorColumn
            { detectors = Enumerable.Range(0, 5).Select(i => Box<PlayerDetector>("Detector" + c + i, new Vector3(-100 + i * 10, 1, 100 + c * 20), 4, null, false)).ToArray() }).ToArray();
            m.warningDetectors = new Mission07Extension.DetectorColumn
            { detectors = Enumerable.Range(0, 4).Select(i => Box<PlayerDetector>("Warning" + i, new Vector3(-100 + i * 10, 1, 70), 4, null, false)).ToArray() };
            m.checkpoints = Enumerable.Range(0, 9).Select(i => new GameObject("Checkpoint" + i).AddComponent<PlayerDetector>()).ToArray();
            m.endgameContainer = Route("Endgame", new Vector3(0, 1, 350), new Vector3(20, 1, 350));
            m.escapeContainer = Route("Escape", new Vector3(0, 1, 400));
            m.snipingContainer = Route("Sniping", new Vector3(60, 1, 400));
            m.sniperStartPosition = Route("SniperStart");
            m.sniperStartPosition.position = new Vector3(60, 1, 300);
            m.escapeBus = Box<TagDetector>("EscapeBus", new Vector3(0, 1, 300), 6).gameObject;
            m.sniperBus = Box<TagDetector>("SniperBus", new Vector3(80, 1, 250), 6).gameObject;
            m.escapeBus.GetComponent<TagDetector>().compareTo = m.sniperBus.GetComponent<TagDetector>().compareTo = "Player";
            m.sniperBus.AddComponent<Animator>();
            m.sniperBus.AddComponent<NPCController>();
        });
        Hud();
        var m7 = (Mission07Extension)ctx.missionExtension;
        Assert.True(MissionScene.Start(ctx));
        return (ctx, m7);
    }

    /// <summary>The detector a player picks at stage s: passing (guide's bus + 2, at the last stage
    /// bus + 1) or, when wrong, one the stage's rule rejects.</summary>
    static PlayerDetector Pick(Mission07Extension m7, int stage, string pick)
    {
        int bus = m7.people[0].bus;
        int i = pick == "right" ? (stage == 5 ? bus + 1 : bus + 2)
              : pick == "outer" ? 4
              : stage == 5 ? (bus + 1 == 1 ? 2 : 1) : bus + 1;
        return m7.detectorGrid[stage].detectors[i];
    }

    static void PassStages(Mission07Extension m7, int stages)
    {
        for (int s = 0; s < stages; s++)
        {
            Assert.True(m7.viewpointColumns[s].activeSelf);
            WalkInto(Pick(m7, s, "right"));
            if (s == 4) CloseDialogue();
            Assert.False(m7.viewpointColumns[s].activeSelf);
            Assert.True(m7.detectorGrid[s + 1].detectors.All(d => d.gameObject.activeSelf));
            Assert.True(m7.detectorGrid[s].detectors.All(d => !d.gameObject.activeSelf));
            Assert.All(m7.people, p => Assert.Equal(s + 1, p.column));
        }
    }

    [Fact]
    public void J53_FollowingTheGuideThroughSixStagesAndOntoTheEscapeBusWins()
    {
        var (ctx, m7) = Depot();
        Assert.False(ctx.Player.canMove);
        CloseDialogue();
        Assert.True(ctx.Player.canMove);
        Engine.Frame();
        Assert.Equal("TRIES: 6", InputController.instance.RaceTimer.text);
        // Nine people on nine different standpoints of column 0.
        Assert.Equal(9, m7.people.Select(p => (p.bus, p.place)).Distinct().Count());

        PassStages(m7, 5);
        WalkInto(Pick(m7, 5, "right"));
        Assert.True(ctx.Win);
        Assert.IsType<AI_PatrolMovement>(m7.people[0].body.GetComponent<NPCController>().movement);
        Assert.IsType<InProgressState>(ctx.state);

        WalkInto(m7.escapeBus.GetComponent<BoxCollider>());
        Assert.False(m7.escapeBus.GetComponent<BoxCollider>().enabled);
        Assert.False(ctx.Player.canMove);
        CloseDialogue();   // the ending dialogue, line 9
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 6f));
        Assert.Equal((1, 0, "WIN"), (ctx.CompletionCount, ctx.FailureCount, UnityEngine.Object.FindObjectOfType<CenterScreenText>().GetComponent<Text>().text));
        Assert.All(m7.people, p => Assert.IsNotType<AI_PatrolMovement>(p.body.GetComponent<NPCController>().movement));
        Assert.False(m7.viewpointColumns[5].activeSelf);

        // Played again, it starts over at stage 0.
        Engine.Run(1.5f);
        Assert.True(MissionScene.Start(ctx));
        CloseDialogue();
        Assert.True(m7.viewpointColumns[0].activeSelf && m7.detectorGrid[0].detectors[0].gameObject.activeSelf);
        Assert.True(m7.escapeBus.GetComponent<BoxCollider>().enabled);
    }

    [Theory]
    [InlineData(0, "wrong")]
    [InlineData(3, "wrong")]
    [InlineData(5, "outer")]
    [InlineData(5, "wrong")]
    public void J53_AWrongDetectorLosesAtOnce(int stage, string pick)
    {
        var (ctx, m7) = Depot();
        CloseDialogue();
        PassStages(m7, stage);
        WalkInto(Pick(m7, stage, pick));
        Assert.False(ctx.Win);
        Assert.False(ctx.Player.canMove);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 5f));
        Assert.Equal((0, 1, "LOSE"), (ctx.CompletionCount, ctx.FailureCount, UnityEngine.Object.FindObjectOfType<CenterScreenText>().GetComponent<Text>().text));
        Assert.True(m7.viewpointColumns.All(v => !v.activeSelf));
        Assert.True(m7.warningDetectors.detectors.All(d => !d.gameObject.activeSelf));
    }

    [Fact]
    public void J53_EachLookoutCostsATryAndNoneIsLeftAfterSix()
    {
        var (ctx, m7) = Depot();
        SniffZone zone = Box<SniffZone>("Lookout", new Vector3(-50, 1, 40), 4, ctx.transform);
        zone.mission07Extension = m7;
        Transform view = new GameObject("View").transform;
        view.SetParent(zone.transform, false);
        CloseDialogue();
        var dog = (PlayerController)ctx.Player;
        WalkInto(zone);
        Assert.Same(zone.transform, dog.sniffZone);

        for (int left = 5; left >= 0; left--)
        {
            InputController.instance.Sniff();
            Assert.Equal((4, view), (GMRewrite._controlMethod, CameraRewrite.instance.target));
            Assert.False(InputController.instance.PauseButton.gameObject.activeSelf);
            InputController.instance.Sniff();
            Engine.Run(0.1f);
            Assert.Equal((0, dog.transform), (GMRewrite._controlMethod, CameraRewrite.instance.target));
            Assert.True(InputController.instance.PauseButton.gameObject.activeSelf);
            Assert.Equal("TRIES: " + left, InputController.instance.RaceTimer.text);
        }
        InputController.instance.Sniff();
        Assert.Equal(0, GMRewrite._controlMethod);
        Assert.Equal("No more lookouts", DialogueComic.instance.textLeft.GetComponent<Text>().text);
        CloseDialogue();

        // Leaving the zone: the sniff button sniffs again.
        GMRewrite.currentCharacter.transform.position = new Vector3(-50, 1, 0);
        Engine.Frame();
        Engine.Frame();
        Assert.Null(dog.sniffZone);
    }

    [Theory]
    [InlineData(0, 0, 5)]
    [InlineData(0, 1, 5)]
    [InlineData(2, 0, 11)]
    [InlineData(0, 3, 11)]
    [InlineData(1, 3, -1)]
    public void J53_WarningDetectorsBesideTheGuidesBusShowAHint(int bus, int warning, int line)
    {
        var (ctx, m7) = Depot();
        CloseDialogue();
        m7.people[0].bus = bus;
        WalkInto(m7.warningDetectors.detectors[warning]);
        Assert.Equal(line >= 0, DialogueComic.instance.headUpperRight.activeSelf);
        if (line >= 0) Assert.Equal("line " + line, DialogueComic.instance.textUpperRight.GetComponent<Text>().text);
        GMRewrite.currentCharacter.transform.position = new Vector3(-50, 1, 0);
        Engine.Frame();
        Engine.Frame();
        Assert.False(DialogueComic.instance.headUpperRight.activeSelf);
    }
}
