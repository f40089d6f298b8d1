using System;
using System.Linq;
using GuitarHero;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Story missions 5 and 6, each run through the mission framework from its trigger.</summary>
public class StoryMissionTests3 : World
{
    /// <summary>n dialogue cues of one line each: a cue ends at the next one.</summary>
    static ComicLine[] Lines(int n) => Enumerable.Range(0, n)
        .Select(i => new ComicLine { line = "cue " + i, speaker = ComicLine.character.CHLOE, speakerOnLeft = true, newStart = true }).ToArray();

    /// <summary>The player reads on until the dialogue box closes.</summary>
    static void ReadOn()
    {
        while (DialogueComic.instance.buttonContainer.activeSelf) DialogueComic.instance.Next();
    }

    static Transform Point(string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        return t;
    }

    /// <summary>A straight spline of the given length along x from the given point.</summary>
    static BezierSpline Spline(string name, Vector3 at, float length)
    {
        var s = new GameObject(name).AddComponent<BezierSpline>();
        s.Reset();   // as the engine does when the component is added: (1,0,0) to (4,0,0)
        s.transform.position = at - new Vector3(length / 3, 0, 0);
        s.transform.localScale = new Vector3(length / 3, 1, 1);
        return s;
    }

    static string CenterText => CenterScreenText.instance.GetComponent<Text>().text;

    // ---------------------------------------------------------------- mission 6: the bus

    static readonly float[] BusNotes = { 0.4f, 0.8f, 1.2f, 1.6f };

    static MissionContext Bus(out New_Main6Extension bus, out GH_TrackSO track)
    {
        GH_TrackSO t = track = RhythmScene.Track(2f, BusNotes);
        MissionContext ctx = MissionScene.Build<New_Main6Extension>(c =>
        {
            c.dialogue = Lines(1);
            c.MissionSong = Resources.Load<AudioClip>("BusSong");
        }, e =>
        {
            // The scene's inspector values (the class has no parameterless constructor to set them).
            (e.interiorBusSpeed, e.exteriorBusSpeed) = (35f, 35f);
            (e.cameraShakeMinMaxTime, e.cameraShakeMinMaxMag) = (new Vector2(2, 5), new Vector2(0.1875f, 0.3125f));
            e.game = RhythmScene.Build(t);
            e.game.gameObject.SetActive(false);
            e.WorldFencesContainer = new GameObject("Fences");
            e.WorldTreesContainer = new GameObject("Trees");
            e.interiorBusContainer = new GameObject("BusInside");
            e.interiorBus = new GameObject("BusInterior");
            e.interiorBus.transform.SetParent(e.interiorBusContainer.transform);
            e.interiorPath = Spline("InteriorPath", new Vector3(0, 200, 0), 350);
            e.exteriorBus = new GameObject("BusOutside");
            e.exteriorBus.AddComponent<Rigidbody>().isKinematic = true;
            M6_ExtBusCamPos CamPos(string n, float x)
            {
                var p = new GameObject(n).AddComponent<M6_ExtBusCamPos>();
                p.cameraPoint = Point(n + "Cam", new Vector3(x, 5, -20));
                p.busSpline = Spline(n + "Road", new Vector3(x, 0, 0), 35);
                return p;
            }
            e.possiblePoints = new[] { CamPos("Corner", 100), CamPos("Bridge", 200) };
            e.crashPoint = CamPos("Crash", 300);
            e.playerSplines = Enumerable.Range(0, 3).Select(i => Spline("Walk" + i, new Vector3(0, 200, i * 5), 10)).ToArray();
            e.cameraSplines = Enumerable.Range(0, 3).Select(i => Spline("WalkCam" + i, new Vector3(0, 203, i * 5 - 4), 10)).ToArray();
            e.AttackPosition = Point("Attack", new Vector3(20, 200, 0));
            e.FrankAttackPosition = Point("FrankAttack", new Vector3(21, 200, 0));
        });
        bus = (New_Main6Extension)ctx.missionExtension;
        GMRewrite.paused = false;
        return ctx;
    }

    /// <summary>Plays one run of the song, tapping the first `hits` notes as they reach the bar.</summary>
    static void Stage(GH_Manager game, GH_TrackSO track, int hits)
    {
        Assert.True(Engine.RunUntil(() => game.gameObject.activeInHierarchy && game.playing && game.noteObjects.Count > 0, 30f));
        var notes = game.noteObjects;
        foreach (float t in BusNotes.Take(hits)) RhythmScene.TapAt(0, t, track);
        Assert.True(Engine.RunUntil(() => game.noteObjects != notes || notes.Count == 0 || !game.gameObject.activeSelf, 5f));   // the run ended
    }

    static int Strikes => GHUI_Manager.instance.Strikes.Count(s => s.activeSelf);

    [Fact]
    public void J52_BusStagesAt50_75_90PercentWithAStrikeToSpareWin()
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        Assert.Same(bus.interiorBus.transform, ctx.Player.transform.parent);
        Assert.Same(bus.interiorBus.transform, CameraRewrite.instance.transform.parent);
        ReadOn();

        Stage(bus.game, track, 0);
        Assert.Equal(1, Strikes);
        Stage(bus.game, track, 2);
        Assert.True(Engine.RunUntil(() => bus.exteriorBus.activeSelf, 1f));   // the bus is shown from outside between stages
        Stage(bus.game, track, 3);
        Stage(bus.game, track, 4);
        Assert.Equal(1, Strikes);

        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 30f));
        Assert.Equal(("WIN", 1, 0), (CenterText, ctx.CompletionCount, ctx.FailureCount));
        Assert.Null(ctx.Player.transform.parent);
        Assert.Null(CameraRewrite.instance.transform.parent);
        Assert.Equal(0, Strikes);
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(2, 2)]
    [InlineData(3, 3)]
    public void J52_AStageShortOfItsPercentageIsAStrikeAndReplays(int stage, int hits)
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        ReadOn();
        for (int s = 1; s < stage; s++) Stage(bus.game, track, 4);
        Stage(bus.game, track, hits);
        Assert.Equal(1, Strikes);
        Assert.IsType<InProgressState>(ctx.state);
        Assert.True(Engine.RunUntil(() => bus.game.playing && bus.game.noteObjects.Count > 0, 30f));
    }

    [Fact]
    public void J52_ThreeStrikesCrashTheBusAndLose()
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        ReadOn();
        for (int i = 0; i < 3; i++) Stage(bus.game, track, 1);
        Assert.True(Engine.RunUntil(() => !bus.exteriorBus.GetComponent<Rigidbody>().isKinematic, 5f));
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 10f));
        Assert.Equal(("LOSE", 1, 0), (CenterText, ctx.FailureCount, ctx.CompletionCount));
        Assert.Equal(0f, ctx.Player.Health.currentValue);
        Assert.Null(ctx.Player.transform.parent);
        Assert.Null(CameraRewrite.instance.transform.parent);
    }
}
