/*
 * MonoBehaviour that holds one mission's settings and its current MissionState. Unity's Update and
 * trigger callbacks go to that state, which Awake starts as an OutsideMissionState. Restart and
 * freeroam calls switch or exit the state. Completion hooks run once per instance. position
 * reports the spawn point captured in Awake rather than the live transform.
 */
using UnityEngine;
using UnityEngine.Events;

public class MissionContext : MissionBase {
    public float MissionDifficultyRate = 0.15f;
    public float MissionDifficultyCap = 2.0f;
    /// <summary>
    /// Difficulty rises by MissionDifficultyRate for every two completions and is clamped to the
    /// cap. For example, 5 completions give floor(5/2)=2 and 2*0.15=0.3, while 28 give 14*0.15=2.1,
    /// which is clamped to 2.0.
    /// </summary>
    public float MissionDifficultyMultiplier { get {
            return Mathf.Clamp(Mathf.FloorToInt(CompletionCount / 2) * MissionDifficultyRate, 0, MissionDifficultyCap);
        } }

    public bool seenIntro { get; set; }
    public bool seenOutro { get; set; }

    public MissionState state;

    [Header("Mission Type")]
    public MissionExtension missionExtension;
    public UnityEvent OnMissionCompleted;
    protected bool m_CompleteRunOnce = false;

    public AudioClip MissionSong;

    public string WinMessage;
    public string LoseMessage;
    public bool Daytime;

    [Header("Entities")]
    public Entity Player;
    public Entity Opponent;

    public Transform PlayerStart;
    public Transform OpponentStart;

    public Transform PlayerEnd;
    public Transform OpponentEnd;

    [Header("Mission Items")]
    public int BonesReward;
    public int BonesRepeatReward;
    public GameObject RaceRing;
    public GameObject StolenItem;

    public GameObject[] EnableThese;
    public GameObject[] DisableThese;

    [Header("Requirements")]
    public bool requiresHealth = true;

    public float MissionTime;

    public bool Win;

    public bool restarting;
    public bool freeroaming;
    public bool delayFadeIn;
    public bool DisableTraffic;

    [Header("Comic Cutscene")]
    public bool playCutsceneIntro;
    public int[] introToPlay;
    public bool playCutsceneOutro;
    public int[] outroToPlay;

    [Header("Dialogue")]
    [Header("Intro")]
    public ComicLine[] dialogue;

    [Header("Outro")]
    public int outroIndex = -1;
    public ComicLine[] outroDialog;

    public string gpsAchievement;

    private MovementBase _playerMove;

    [Space]
    public Color gizmoColor;
    public bool drawGizmos;

    private Vector3 initialPosition = Vector3.zero;

    public void Awake() {
        // Created in Awake so that state is set before Update or any trigger callback dispatches
        // to it.
        state = new OutsideMissionState(this);
        state.Entry();
        initialPosition = transform.position;
    }

    /// <summary>
    /// A NullReferenceException thrown from the state is logged instead of escaping the component
    /// each frame. Other exception types are not caught.
    /// </summary>
    void Update() {
        try {
            state.Update();
        }
        catch (System.NullReferenceException e) {
            Debug.LogError(e.StackTrace);
        }
    }
    
    public void OnTriggerEnter(Collider col) {
        try {
            state.OnTriggerEnter(col);
        }
        catch(System.NullReferenceException e) {
            Debug.LogError(e.Message);
        }
    }

    public void OnTriggerExit(Collider col) {
        try {
            state.OnTriggerExit(col);
        }
        catch (System.NullReferenceException e) {
            Debug.LogError(e.Message);
        }
    }

    public override Vector3 position {
        get {
            return initialPosition;
        }
    }

    /// <summary>
    /// The body runs at most once per instance, and only after missionCompleted is true. It marks
    /// intro and outro as seen, grants the achievement when its name is non-empty, then raises
    /// OnMissionCompleted.
    /// </summary>
    public void MissionCompleteRunOnce() {
        if (missionCompleted && !m_CompleteRunOnce) {
            seenIntro = seenOutro = true;

            if (gpsAchievement != null && !gpsAchievement.Equals(string.Empty)) {
                SocialWrapper.instance.GrantAchievement(gpsAchievement);
            }

            if (OnMissionCompleted != null) {
                OnMissionCompleted.Invoke();
            }

            m_CompleteRunOnce = true;
        }
    }

    public void RestartMission() {
        Win = false;
        restarting = true;
        // Win and restarting are set before leaving the current state. The new SetupMissionState
        // is built from the current state, with no fade.
        state.ExitToState(new SetupMissionState(state), false);
    }

    public void ExitToFreeroam() {
        ExitToFreeroam(true, true);
    }

    public void ExitToFreeroam(bool fade, bool freeroaming) {
        Win = false;
        this.freeroaming = freeroaming;
        state.Exit(fade);
    }

    public MissionExtension GetMissionParameters() {
        // The extension is pointed back at this context before it is handed out.
        missionExtension.context = this;
        return missionExtension;
    }

    public void UnlockNextLevel(GameObject obj) {
        obj.SetActive(true);
        Minimap2ElectricBoogaloo.instance.GenerateIcons();
    }

    public void StoreMovement(MovementBase player) { _playerMove = player; }

    public MovementBase RestoreMovement() { return _playerMove; }

    private void OnDrawGizmos() {
        Gizmos.color = gizmoColor;
        if (drawGizmos) {
            Gizmos.DrawSphere(transform.position, 10.0f);
        }
    }
}
