/*
 * Builds the rhythm game's canvas and manager from bare GameObjects, then plays it by tapping lane
 * buttons at moments read off the song progress slider. RhythmScene.Build must run before any tap,
 * since Tap and TapAt reach the UI through GHUI_Manager.instance. The song must already be
 * playing, through AutoPlay or StartGame, or the assert on TapAt's wait fails after 30 seconds.
 * The tests check note layout, counted hits, the timing margin, hammer-ons and timed actions.
 */
using System;
using System.Linq;
using GuitarHero;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;

/// <summary>The rhythm game as its canvas holds it: GHUI_Manager (rects, sliders, counters, three
/// strike marks, five lanes with their buttons, glows and note prefabs) and GH_Manager with its
/// source and tracks. Tracks are made with Track(duration, notes per lane).</summary>
public static class RhythmScene
{
    /// <summary>
    /// GHUI_Manager is made first and GH_Manager second, each through Make with a setup callback
    /// that fills its public fields.
    /// </summary>
    public static GH_Manager Build(params GH_TrackSO[] tracks)
    {
        GHUI_Manager ui = Make<GHUI_Manager>("GHUI", u =>
        {
            u.gameObject.AddComponent<RectTransform>();
            u.GameRect = Rect("GameRect", u.transform, 400);
            // Lanes and the scroll rect start at height 800; the first test expects the scroll
            // rect at 1600 once a 4-second track is running.
            u.ScrollRect = Rect("ScrollRect", u.GameRect, 800);
            u.NoteSpawnLanes = Enumerable.Range(0, 5).Select(i => Rect("Lane" + i, u.ScrollRect, 800)).ToArray();
            u.SongProgressSlider = Rect("SongProgress", u.transform, 400).gameObject.AddComponent<Slider>();
            u.NoteProgressSlider = Rect("NoteProgress", u.transform, 400).gameObject.AddComponent<Slider>();
            u.notesHit = Rect("Hit", u.transform, 20).gameObject.AddComponent<Text>();
            u.notesTotal = Rect("Total", u.transform, 20).gameObject.AddComponent<Text>();
            // The three strike marks begin hidden.
            u.Strikes = Enumerable.Range(0, 3).Select(i => { var s = Rect("Strike" + i, u.transform, 20).gameObject; s.SetActive(false); return s; }).ToArray();
            u.strumBar = Rect("StrumBar", u.GameRect, 10);
            u.positiveMargin = Rect("PlusMargin", u.strumBar, 10);
            u.negativeMargin = Rect("MinusMargin", u.strumBar, 10);
            // Each hollow note gets its Image after its GHUI_Note, on the same object.
            u.HollowNotes = Enumerable.Range(0, 5).Select(i => Rect("Hollow" + i, u.strumBar, 10).gameObject.AddComponent<GHUI_Note>()).ToArray();
            foreach (var h in u.HollowNotes) h.gameObject.AddComponent<Image>();
            // Note, hammer-on and tick prefabs come from Prefab, so they are inactive templates.
            u.HammeronPrefab = Prefab<GHUI_Note>("Hammeron").gameObject;
            var tick = Prefab<GH_UI_Tick>("Tick");
            tick.text = tick.gameObject.AddComponent<Text>();
            u.TickPrefab = tick.gameObject;
            u.notesByLane = Enumerable.Range(0, 5).Select(i => Prefab<GHUI_Note>("Note" + i).gameObject).ToArray();
            // Sprites load from Resources by name: one per lane, plus the hit sprite that hit
            // notes are expected to show.
            u.spritesByLane = Enumerable.Range(0, 5).Select(i => Resources.Load<Sprite>("Note" + i)).ToArray();
            u.hitSprite = Resources.Load<Sprite>("NoteHit");
            u.LaneButtons = Enumerable.Range(0, 5).Select(i => Rect("Button" + i, u.transform, 50).gameObject.AddComponent<GHUI_Button>()).ToArray();
            u.LaneGlows = Enumerable.Range(0, 5).Select(i =>
            {
                var g = Rect("Glow" + i, u.transform, 50);
                g.gameObject.AddComponent<Image>();
                var m = g.gameObject.AddComponent<UI_ShopButtonMaterial>();
                // Each glow gets its own material on the UI/Glow shader.
                m.initialMaterial = new Material(Shader.Find("UI/Glow"));
                return m;
            }).ToArray();
        });
        return Make<GH_Manager>("GHManager", g =>
        {
            g.gameObject.AddComponent<AudioSource>();
            g.AllTracks = tracks.ToList();
            // FlareCurve falls linearly from 1 at time 0 to 0 at time 1.
            g.FlareCurve = AnimationCurve.Linear(0, 1, 1, 0);
        });
    }

    /// <summary>A track of the given length (lead-in and tail 0.5 s) with notes at the given times per lane.</summary>
    public static GH_TrackSO Track(float duration, params float[][] lanes)
    {
        var t = ScriptableObject.CreateInstance<GH_TrackSO>();
        t.duration = duration;
        // Lead-in and tail are both 0.5 s, and speed is 2, for every track made here.
        t.startTime = t.endTime = 0.5f;
        t.speed = 2;
        t.clip = Resources.Load<AudioClip>("Song");
        // Only the first lanes.Length lanes are filled; each time becomes one GH_Note, in the
        // order given.
        for (int i = 0; i < lanes.Length; i++) t.lanes[i].notes = lanes[i].Select(x => new GH_Note(x)).ToList();
        return t;
    }

    /// <summary>The player taps a lane button (down, a frame, up).</summary>
    public static void Tap(int lane)
    {
        GHUI_Button b = GHUI_Manager.instance.LaneButtons[lane];
        // The press lasts exactly one frame; no frame is run after the release.
        b.OnPointerDown(new PointerEventData(null));
        Engine.Frame();
        b.OnPointerUp(new PointerEventData(null));
    }

    /// <summary>Waits until the song bar shows the note's time, then taps its lane.</summary>
    public static void TapAt(int lane, float time, GH_TrackSO track)
    {
        // The slider holds the fraction of the song played, so a note at 2 s on a 4 s track waits
        // for 0.5; the wait fails the test after 30 s.
        Assert.True(Engine.RunUntil(() => GHUI_Manager.instance.SongProgressSlider.value >= time / track.duration, 30f));
        Tap(lane);
    }

    /// <summary>
    /// Width is fixed at 100; SetParent with false keeps the new object's local values under its
    /// parent.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, float height)
    {
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(100, height);
        return rt;
    }

    /// <summary>
    /// The object is deactivated before T is added, so T's Awake and OnEnable do not run on this
    /// template.
    /// </summary>
    static T Prefab<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.AddComponent<Image>();
        go.SetActive(false);
        T c = go.AddComponent<T>();
        return c;
    }
}

public class RhythmGameTests : World
{
    static GHUI_Manager UI => GHUI_Manager.instance;

    [Fact]
    public void J58_NotesScrollPressesCountHitsActionsFireOnceAndProgressShows()
    {
        // A 4 s track with two notes in lane 0, one each in lanes 1 and 3, and none in lanes 2 and
        // 4: four notes in all.
        GH_TrackSO track = RhythmScene.Track(4f, new[] { 1f, 2f }, new[] { 1.5f }, new float[0], new[] { 3f });
        GH_Manager game = RhythmScene.Build(track);
        int half = 0, end = 0;
        // half fires at 50% of the song; end, a TIME action at 1, is still 0 at 2 s and is
        // expected once the slider reaches 1.
        game.CreateAction(0.5f, () => half++, GH_Action.ActionType.PERCENTAGE);
        game.CreateAction(1f, () => end++, GH_Action.ActionType.TIME);
        // AutoPlay starts the game; two frames let the notes and the tick be laid out before they
        // are checked.
        Make<AutoPlay>("AutoPlay", a => a.game = game);
        Engine.Frame();
        Engine.Frame();

        Assert.Equal(("0", "4"), (UI.notesHit.text, UI.notesTotal.text));
        // The scroll rect has grown from its built 800 to 1600.
        Assert.Equal(1600f, UI.ScrollRect.sizeDelta.y);
        // One child per note, counted lane by lane.
        Assert.Equal(new[] { 2, 1, 0, 1, 0 }, UI.NoteSpawnLanes.Select(l => l.childCount).ToArray());
        Assert.Equal(800f, UI.NoteSpawnLanes[0].GetChild(1).localPosition.y);   // time 2 of 4 on a 1600 track
        GH_UI_Tick tick = Assert.Single(game.tickObjects);
        Assert.Equal(200f, tick.rt.anchoredPosition.y);                        // 50% of the 400 note bar
        float scrollBefore = UI.ScrollRect.localPosition.y;

        RhythmScene.TapAt(0, 1f, track);
        // Playing moves the scroll rect down from where it started.
        Assert.True(UI.ScrollRect.localPosition.y < scrollBefore);             // the notes scroll down
        Assert.Same(track.clip, game.source.clip);
        RhythmScene.TapAt(4, 1.5f, track);                                     // wrong lane: no hit
        RhythmScene.TapAt(0, 2f, track);
        Engine.Frame();
        // Lane 0's two notes are hit and the lane 4 tap misses: 2 hits, note progress 2/4 = 0.5,
        // half fired once, end not yet.
        Assert.Equal(("2", 0.5f, 1, 0), (UI.notesHit.text, UI.NoteProgressSlider.value, half, end));
        // The hit note takes the hit sprite; lane 1's unplayed note keeps its own.
        Assert.Same(UI.hitSprite, UI.NoteSpawnLanes[0].GetChild(1).GetComponent<Image>().sprite);
        Assert.NotSame(UI.hitSprite, UI.NoteSpawnLanes[1].GetChild(0).GetComponent<Image>().sprite);
        RhythmScene.TapAt(3, 3f, track);
        // The lane 3 note makes 3 of 4, so 0.75; half has not fired again.
        Assert.Equal(("3", 0.75f, 1), (UI.notesHit.text, UI.NoteProgressSlider.value, half));

        Assert.True(Engine.RunUntil(() => end == 1, 3f));
        Assert.Equal(1f, UI.SongProgressSlider.value);
        // A further second must not fire either action again.
        Engine.Run(1f);
        Assert.Equal((1, 1), (half, end));
    }

    /// <summary>
    /// Presses 0.1 s either side of the note count; presses 0.2 s either side do not.
    /// </summary>
    [Theory]
    [InlineData(0f, true)]
    [InlineData(0.1f, true)]
    [InlineData(-0.1f, true)]
    [InlineData(0.2f, false)]
    [InlineData(-0.2f, false)]
    public void J58_APressCountsOnlyWithinTheMarginOfItsNote(float offset, bool hit)
    {
        GH_TrackSO track = RhythmScene.Track(4f, new[] { 2f });
        GH_Manager game = RhythmScene.Build(track);
        game.StartGame(track);
        // The target is moved one sixtieth of a second earlier to take off the frame Tap spends
        // held; for offset 0.1 it waits for 2.0833 s, a slider value of 0.5208.
        RhythmScene.TapAt(0, 2f + offset - 1f / 60f, track);
        Engine.Run(0.5f);
        // A second tap half a second later is past the note, so a miss still reads 0 and a hit
        // does not reach 2.
        RhythmScene.Tap(0);
        Assert.Equal(hit ? "1" : "0", UI.notesHit.text);
    }

    [Fact]
    public void J58_AHammeronTouchedAfterAStrummedHitCountsOnce()
    {
        GH_TrackSO track = RhythmScene.Track(4f, new[] { 1f }, new[] { 2f });
        // The lane 1 note at 2 s becomes a hammer-on.
        track.lanes[1].notes[0].hammeron = true;
        GH_Manager game = RhythmScene.Build(track);
        game.StartGame(track);
        RhythmScene.TapAt(0, 1f, track);
        Assert.True(Engine.RunUntil(() => UI.SongProgressSlider.value >= 2f / 4f, 30f));
        UI.LaneButtons[1].OnPointerEnter(new PointerEventData(null));   // a touch enters the lane as it presses
        RhythmScene.Tap(1);
        // Two hits: the strummed note at 1 s and the hammer-on counted once, although it was both
        // entered and tapped.
        Assert.Equal("2", UI.notesHit.text);
    }
}
