/*
 * Runs a rhythm game round: a track asset is picked, its notes are spawned as UI objects laid
 * along a scrolling rect, audio starts once the track's lead-in time has passed, and each frame
 * the lane buttons are judged against notes inside the track's margin of error. One scene instance
 * is reached through the static instance property, and most display goes through static calls on
 * GHUI_Manager. Progress-triggered actions are kept in a list, checked every playing frame against
 * either the hit ratio or elapsed time, and drawn as percentage ticks beside the note progress
 * slider. StartGame must run before Update does anything, and StopGame tears down notes, actions
 * and ticks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace GuitarHero {
    public class GH_Manager : MonoBehaviour {
        /// <summary>
        /// Track length in UI units per unit of track speed; a speed of 2 gives a scroll rect
        /// length of 1600.
        /// </summary>
        public const int TRACK_SIZE = 800;

        private static GH_Manager _instance;
        /// <summary>
        /// Falls back to a scene search if read before Awake has set it, or after the stored
        /// instance has been destroyed.
        /// </summary>
        public static GH_Manager instance { get { if (_instance == null) { _instance = FindObjectOfType<GH_Manager>(); } return _instance; } set { _instance = value; } }

        private AudioSource _source;
        public AudioSource source { get { if (_source == null) { _source = GetComponent<AudioSource>(); } return _source; } set { _source = value; } }

        public List<GH_Action> actions = new List<GH_Action>();
        public List<GH_TrackSO> AllTracks = new List<GH_TrackSO>();
        public List<GH_UI_Tick> tickObjects = new List<GH_UI_Tick>();
        /// <summary>
        /// One array per lane, built in the same order as that lane's note list, so a note's index
        /// in the list finds its UI object here.
        /// </summary>
        public List<GHUI_Note[]> noteObjects = new List<GHUI_Note[]>();

        KeyCode[] codes = new KeyCode[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };

        /// <summary>
        /// Song position as a fraction of track duration; negative during the lead-in, and passed
        /// to the scroll rect each frame.
        /// </summary>
        private float positionOverTime;

        public AudioClip clip;
        public bool playing;
        public GH_TrackSO currentTrack;
        public float delay { get; set; }
        float initialTime;
        float elapsedTime;

        int notesHit;
        int notesTotal;
        int notesMissed;

        /// <summary>
        /// Set by a strummed hit; it lets the next in-window hammer-on note count on a button press
        /// without a strum, and is cleared by holding a lane without strumming or by any missed
        /// note.
        /// </summary>
        bool canHammeron = false;

        private void Awake() {
            _instance = this;
            _source = GetComponent<AudioSource>();
        }

        private void Update() {
            if (currentTrack == null) {
                return;
            }

            if (playing) {
                // Track time in seconds, negative until startTime has passed; with startTime 2,
                // one second after the start it is -1.
                elapsedTime = Time.time - initialTime - currentTrack.startTime;

                // Audio starts on the first playing frame where track time reaches zero.
                if (!source.isPlaying && elapsedTime >= 0) {
                    if (clip) {
                        source.clip = clip;
                        source.Play();
                    }
                }
                if (source.isPlaying) {
                    if (elapsedTime >= clip.length) {
                        source.Stop();
                    }
                }

                // With duration 60 and elapsed 30 this is 0.5; it keeps growing past 1 after the
                // duration ends.
                positionOverTime = elapsedTime / currentTrack.duration;
                GHUI_Manager.SetSongProgress01(positionOverTime);
                // Walking a List with foreach throws InvalidOperationException if the list changes
                // during the walk, as StopGame or ClearActions do; the catch ends that frame's
                // checks instead of leaving Update.
                try {
                    CheckActions();
                }
                catch (System.InvalidOperationException) {

                }

            }
            // Runs whenever a track is set, even when not playing.
            UpdateGame();
        }

        private void OnDisable() {
            positionOverTime = 0;
            GHUI_Manager.SetSongProgress01(positionOverTime);
            playing = false;
        }

        public void StartGame() {
            if (AllTracks.Count <= 0) {
                return;
            }
            // Range with int arguments excludes the maximum, so any index from 0 to Count-1 can be
            // picked.
            int random = UnityEngine.Random.Range(0, AllTracks.Count);
            var track = AllTracks[random];
            StartGame(track);
        }

        public void StartGame(GH_TrackSO track) {
            StartCoroutine(StartGameIE(track));
        }

        IEnumerator StartGameIE(GH_TrackSO track) {
            currentTrack = track;
            clip = track.clip;
            initialTime = Time.time;
            elapsedTime = -track.startTime; // a run started from an action must not judge its notes by the last run's time

            var ScrollRectLength = currentTrack.speed * TRACK_SIZE;
            GHUI_Manager.SetScrollRectLength(ScrollRectLength);
            GHUI_Manager.SetMargins(currentTrack.marginOfError, currentTrack.duration);

            playing = true;
            notesHit = 0;

            int noteCount = 0;
            // Clears hit flags on the track asset's own note data, which keeps them from earlier
            // runs, and sums the note count across all lanes.
            for (int i = 0; i < currentTrack.lanes.Length; i++) {
                var lane = currentTrack.lanes[i];
                for (int j = 0; j < lane.notes.Count; j++) {
                    lane.notes[j].hit = false;
                }
                noteCount = noteCount + lane.notes.Count;
            }
            notesTotal = noteCount;

            GHUI_Manager.SetNotesHit(notesHit);
            GHUI_Manager.SetNoteTotal(notesTotal);
            GHUI_Manager.SetSongProgress01(0);
            GHUI_Manager.SetNoteProgress01(0);
            GHUI_Manager.SetScrollRectPosition(-1f);

            // The notes and ticks are built only after this frame ends, so they read the rect
            // sizes after the changes set above.
            yield return new WaitForEndOfFrame();
            CreateNotes(GHUI_Manager.instance.ScrollRect.rect);
            CreateTicks(GHUI_Manager.instance.NoteProgressSlider.transform as RectTransform);
        }

        void TestActions() {
            actions = new List<GH_Action>();
            for (int i = 1; i < 4; i++) {
                var act = new System.Action(() => { Debug.Log("Completed Action"); });
                var test_Action = new GH_Action(act, GH_Action.ActionType.PERCENTAGE, 0.25f * i);
                actions.Add(test_Action);
            }
        }

        public void CreateAction(float progress, System.Action act, GH_Action.ActionType type) {
            var action = new GH_Action(act, type, progress);
            actions.Add(action);
        }

        public void CheckActions() {
            // value lives outside the loop, so an action of any other type is checked with the
            // value left by the previous action, or 0 for the first.
            float value = 0;
            foreach (var action in actions) {
                switch (action.actionType) {
                    case GH_Action.ActionType.PERCENTAGE:
                        // Fraction of all notes hit; 30 of 120 gives 0.25.
                        value = (float)notesHit / (float)notesTotal;
                        break;
                    case GH_Action.ActionType.TIME:
                        // Elapsed time over duration plus end time, so it reaches 1 only after the
                        // trailing end time, not at the end of the notes.
                        value = elapsedTime / (currentTrack.duration + currentTrack.endTime);
                        break;
                    default:
                        break;
                }
                action.Check(value);
            }

        }

        /// <summary>
        /// Unlike ClearActions, this keeps the actions in the list.
        /// </summary>
        public void ResetActions() {
            foreach (var action in actions) {
                action.Reset();
            }
        }

        public void ClearActions() {
            actions.Clear();

        }

        /// <summary>
        /// Only PERCENTAGE actions get a tick; each sits at its value's share of the slider height,
        /// so 0.25 on a 200-high slider lands at y 50, labelled as a whole percentage.
        /// </summary>
        void CreateTicks(RectTransform parent) {
            tickObjects = new List<GH_UI_Tick>();
            for (int i = 0; i < actions.Count; i++) {
                var act = actions[i];
                switch (act.actionType) {
                    case GH_Action.ActionType.PERCENTAGE:
                        var t = Instantiate(GHUI_Manager.instance.TickPrefab).GetComponent<GH_UI_Tick>();
                        t.SetText(act.value.ToString("P0"));
                        var vec = new Vector2(0, parent.rect.height * act.value);
                        t.SetPosition(parent, vec);
                        tickObjects.Add(t);
                        break;
                    case GH_Action.ActionType.TIME:
                        break;
                    default:
                        break;
                }
            }
        }

        void DeleteTicks() {
            for (int i = tickObjects.Count - 1; i >= 0; i--) {
                Destroy(tickObjects[i].gameObject);
            }
            tickObjects.Clear();
        }

        /// <summary>
        /// Each note is placed at its time's share of the scroll rect height: time 30 of duration
        /// 60 in a 1600-high rect gives y 800. Lane index i also indexes the spawn lanes, colours,
        /// prefabs and sprites, which need at least as many entries as the track has lanes.
        /// </summary>
        void CreateNotes(Rect scrollRect) {
            noteObjects = new List<GHUI_Note[]>();
            for (int i = 0; i < currentTrack.lanes.Length; i++) {
                var lane = currentTrack.lanes[i];
                var array = new GHUI_Note[lane.notes.Count];
                noteObjects.Add(array);
                var laneParent = GHUI_Manager.instance.NoteSpawnLanes[i];
                var noteColor = GHUI_Manager.instance.noteColorsByLane[i];
                for (int j = 0; j < lane.notes.Count; j++) {
                    var note = lane.notes[j];
                    var time = note.time;
                    GHUI_Note noteObject = null;
                    // Hammer-on notes share one prefab tinted with the lane colour; other notes
                    // use the lane's own prefab and sprite.
                    if (note.hammeron) {
                        noteObject = Instantiate(GHUI_Manager.instance.HammeronPrefab).GetComponent<GHUI_Note>();
                        noteObject.SetImageColor(noteColor);
                    }
                    else {
                        noteObject = Instantiate(GHUI_Manager.instance.notesByLane[i]).GetComponent<GHUI_Note>();
                        noteObject.SetImage(GHUI_Manager.instance.spritesByLane[i]);
                    }
                    var vec = new Vector2(0, scrollRect.height * (time / currentTrack.duration));
                    noteObject.SetPosition(laneParent, vec);
                    noteObjects[i][j] = noteObject;
                }
            }
        }


        private void UpdateNotes() {
            // Only lanes whose notes are shown are judged, so a stopped song takes no presses.
            for (int i = 0; i < noteObjects.Count; i++) {
                var lane = currentTrack.lanes[i];

                // Find returns the first note in list order whose time lies strictly inside the
                // window; with margin 0.1 at elapsed 10, only times between 9.9 and 10.1 qualify.
                var nextNote = lane.notes.Find(x => elapsedTime - currentTrack.marginOfError < x.time && x.time < elapsedTime + currentTrack.marginOfError);
                var button = GHUI_Manager.instance.LaneButtons[i];
                if (nextNote != null) {
                    if (!nextNote.hit) {
                        // A hammer-on note counts on the button's enter alone, but only after a
                        // strummed hit has set canHammeron.
                        if (button.enter && nextNote.hammeron && canHammeron) {
                            nextNote.hit = true;
                            notesHit++;
                            GHUI_Manager.SetNotesHit(notesHit);
                            GHUI_Manager.SetNoteProgress01((float)notesHit / (float)notesTotal);

                            // IndexOf recovers the note's position so the matching UI object in
                            // noteObjects can be found.
                            var index = lane.notes.IndexOf(nextNote);
                            noteObjects[i][index].SetImageColor(Color.white);
                            ShowFlare(GHUI_Manager.instance.LaneGlows[i]);
                        }
                        else if (button.down) {
                            if (button.strum) {
                                nextNote.hit = true;
                                notesHit++;
                                GHUI_Manager.SetNotesHit(notesHit);
                                GHUI_Manager.SetNoteProgress01((float)notesHit / (float)notesTotal);

                                var index = lane.notes.IndexOf(nextNote);
                                // Hammer-on notes keep their image and are only whitened.
                                if (!nextNote.hammeron) {
                                    noteObjects[i][index].SetImage(GHUI_Manager.instance.hitSprite);

                                }
                                noteObjects[i][index].SetImageColor(Color.white);
                                ShowFlare(GHUI_Manager.instance.LaneGlows[i]);

                                canHammeron = true;
                            }
                            else {
                                // Holding a lane in the window without strumming breaks the
                                // hammer-on chain.
                                canHammeron = false;
                            }
                        }
                    }
                }
                // The predicate marks the note as it matches, so a missed note is counted once;
                // Find stops at the first match, so each lane flags at most one miss per frame.
                // With margin 0.1 at elapsed 10, a note at 9.8 is missed.
                var missed = lane.notes.Find(x => {
                    if (x.time + currentTrack.marginOfError < elapsedTime && x.hit == false) {
                        canHammeron = false;
                        notesMissed++;
                        x.hit = true;
                        return true;
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// Emptying the list afterwards leaves UpdateNotes with no lane to judge.
        /// </summary>
        void DeleteNotes() {
            for (int i = 0; i < noteObjects.Count; i++) {
                var arr = noteObjects[i];
                for (int j = arr.Length - 1; j >= 0; j--) {
                    Destroy(arr[j].gameObject);
                }
            }
            noteObjects.Clear();
        }

        public void StopGame() {
            playing = false;
            source.clip = clip = null;
            source.Stop();
            DeleteNotes();
            ClearActions();
            DeleteTicks();
        }

        public void ResetSong() {
            // StopGame clears the actions, so the restarted round shows ticks only for actions
            // added again before its first frame ends.
            StopGame();
            StartGame(currentTrack);
        }

        public void AddStrike() {
            GHUI_Manager.AddStrike();
        }
        /// <summary>
        /// True when every strike object is active; LINQ All also returns true when there are no
        /// strike objects.
        /// </summary>
        public bool ThreeStrikes() { return GHUI_Manager.instance.Strikes.All(x => x.activeSelf); }
        public void ResetStrikes() { GHUI_Manager.ResetStrikes(); }

        private void UpdateGame() {
            GHUI_Manager.SetScrollRectPosition(positionOverTime);
            UpdateNotes();
        }

        public float flashSpeed = 1;
        public AnimationCurve FlareCurve;
        public void ShowFlare(UI_ShopButtonMaterial sbm) {
            StartCoroutine(flashFlare(sbm));
        }

        /// <summary>
        /// Fades the glow's alpha along FlareCurve as t runs from 0 to 1; t grows by deltaTime
        /// times flashSpeed, so a flashSpeed of 2 takes about half a second, and alpha ends at 0
        /// whatever the curve's last value.
        /// </summary>
        IEnumerator flashFlare(UI_ShopButtonMaterial sbm) {
            sbm.MainColor.a = 0;
            float t = 0;
            while (t < 1) {
                t += (Time.deltaTime * flashSpeed);
                sbm.MainColor.a = FlareCurve.Evaluate(t);
                yield return null;
            }
            sbm.MainColor.a = 0;
        }

    }
}
