/*
 * Runs a six-column depot sequence. Entry scatters nine NPCs over column 0 at random, and
 * UpdateExtension then watches the active column's detectors every frame. A hit counts only at
 * people[0]'s bus + 2 or bus - 1. A correct hit swaps the viewpoint set, reshuffles every NPC into
 * the next column by a per-column grouping rule, advances columnIndex and arms that column's
 * detectors; a wrong one sets Win false and exits. In the last column the rule becomes bus + 1, a
 * win routes NPCs onto patrol paths, and touching the escape bus ends the mission. ExitToState
 * resets columnIndex and stancePool so the next Entry starts again at column 0.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class Mission07Extension : MissionExtension {

    /// <summary>
    /// One slot in a depot column: realPosition is where an NPC is placed, and bus and place are
    /// the slot's grid coordinates, copied onto the NPC that takes it. Shuffles only pick up
    /// standpoints whose bus is 0, 1 or 2.
    /// </summary>
    [System.Serializable]
    public class DepotStandpoint
    {
        public Transform realPosition;
        public int bus;
        public int place;
    }

    /// <summary>
    /// Entry and every shuffle read position[0..8], so each column needs at least nine standpoints.
    /// </summary>
    [System.Serializable]
    public class DepotColumn
    {
        public DepotStandpoint[] position;
    }

    /// <summary>
    /// Per-NPC state: column is the depot column the NPC stands in, and bus and place mirror its
    /// current standpoint. people[0]'s bus decides which checkpoint is correct.
    /// </summary>
    [System.Serializable]
    public class DepotPerson
    {
        public GameObject body;
        public int column;
        public int bus;
        public int place;
        /// <summary>
        /// Normally 0..8 and turned into a yaw of stance * 40 degrees (0 to 320). Between the
        /// column 2 and column 3 shuffles it instead holds a 0..2 group.
        /// </summary>
        public int stance;
    }

    /// <summary>
    /// A set of player detectors. The detected flag is only used on warningDetectors, where it
    /// records whether the warning panel is showing.
    /// </summary>
    [System.Serializable]
    public class DetectorColumn
    {
        public PlayerDetector[] detectors;
        public bool detected;
    }


    /// <summary>
    /// Index, within the active column, of the last detector that fired. Endgame also reads it.
    /// </summary>
    private int triggeredCheckpoint;
    /// <summary>
    /// Shown in the race-timer text every frame; Entry sets it back to 6.
    /// </summary>
    public int tries = 6;
    /// <summary>
    /// Active depot column, 0..5. It picks the switch case in UpdateExtension and indexes
    /// detectorGrid and viewpointColumns, so both need at least six entries.
    /// </summary>
    private int columnIndex;

    public DepotPerson[] people;
    public DepotColumn[] depotGrid;
    /// <summary>
    /// Standpoints not yet claimed by the shuffle in progress. Each draw removes its standpoint, so
    /// no two NPCs share one.
    /// </summary>
    public List<DepotStandpoint> placementPool = new List<DepotStandpoint>();
    /// <summary>
    /// Stances 0..8, drawn without repeats in the column 2 to 3 shuffle. ExitToState empties it and
    /// Entry refills it.
    /// </summary>
    public List<int> stancePool = new List<int>();

    /// <summary>
    /// Read at people[0].bus + 6 in the endgame checks.
    /// </summary>
    public PlayerDetector[] checkpoints;
    public DetectorColumn warningDetectors;
    public DetectorColumn[] detectorGrid;
    public List<PlayerDetector> detectorPool = new List<PlayerDetector>();

    public GameObject[] viewpointColumns;

    public Transform fallbackPosition;

    /// <summary>
    /// Offset of a fired warning detector from people[0].bus; 5 means none qualifies.
    /// </summary>
    public int warningIndex = 5;

    public Transform endgameContainer, escapeContainer, snipingContainer, sniperStartPosition;
    public GameObject escapeBus, sniperBus;

    /// <summary>
    /// Forwards to the context overload using the state's context.
    /// </summary>
    public Mission07Extension(MissionState state) : this(state.context) { }
    public Mission07Extension(MissionContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// Fades the music mixer down to its minimum before the mission starts; ExitToState repeats the
    /// same fade.
    /// </summary>
    public override void PreEntry()
    {
        base.PreEntry();
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1.0f);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;

        // Column 0's nine standpoints go into the pool. The placement loop below takes all nine
        // back out, leaving the pool empty as long as it started empty.
        for (int i = 0; i < 9; i++)
        {
            placementPool.Add(depotGrid[0].position[i]);
            stancePool.Add(i);
        }

        // Assigning depot NPCs to their first positions
        tries = 6;

        // Each of the nine NPCs draws a random remaining standpoint, so every column-0 slot ends
        // up with exactly one NPC. Example: with 4 left, Random.Range(0, 4) returns 0..3, and that
        // standpoint is then removed.
        for (int i = 0; i < 9; i++)
        {
            people[i].column = 0;
            DepotStandpoint stand = placementPool[Random.Range(0, placementPool.Count)];
            placementPool.Remove(stand);
            people[i].bus = stand.bus;
            people[i].place = stand.place;
            people[i].body.transform.position = stand.realPosition.position;
            // Stance is any of 0..8 here, and repeats are allowed. The yaw below is stance * 40
            // and keeps the body's x and z angles, so stance 3 faces 120 degrees.
            people[i].stance = Random.Range(0, 9);
            people[i].body.transform.localEulerAngles = new Vector3(people[i].body.transform.localEulerAngles.x,
                                                                    people[i].stance * 40,
                                                                    people[i].body.transform.localEulerAngles.z);
        }

        // Activate proper detectors and NPC viewpoints
        viewpointColumns[columnIndex].SetActive(true);
        // Arms column 0's detectors and all warning detectors. The escape bus collider is
        // re-enabled because reaching the bus in the last column turns it off.
        foreach (PlayerDetector box in detectorGrid[0].detectors)
        {
            box.gameObject.SetActive(true);
        }
        for (int i = 0; i < warningDetectors.detectors.Length; i++)
            warningDetectors.detectors[i].gameObject.SetActive(true);
        escapeBus.GetComponent<BoxCollider>().enabled = true;

        // Sniper bus goes back to its start position
        sniperBus.transform.position = sniperStartPosition.transform.position;
        // Position and rotation both come from the start marker, undoing any movement the death
        // path gave the sniper bus in an earlier attempt.
        sniperBus.transform.rotation = sniperStartPosition.transform.rotation;

        // Player movement, control switching and the mission music start only after opening
        // dialogue 0 finishes. Until then the warning logic, which needs canMove, stays idle.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, delegate {
            GMRewrite.currentCharacter.canMove = true;
            GMRewrite.canChangeControl = true;

            // Fades music up to the music level and starts the mission song, the reverse of
            // PreEntry's fade.
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);
            AudMgr.PlayBGM(context.MissionSong);
        } );
    }

    /// <summary>
    /// Runs every frame, and only the branch for the current columnIndex executes. A branch that
    /// advances columnIndex hands the next frame to the following case.
    /// </summary>
    public override void UpdateExtension()
    {
        InputController.instance.RaceTimer.text = "TRIES: " + tries;
        // Keeps people[0] faster than the player: player speed + 6 while sprinting, + 2 otherwise.
        // Example: a player speed of 10 gives 16 or 12.
        people[0].body.GetComponent<NPCController>().Speed.stat = GMRewrite.currentCharacter.Speed.stat + (GMRewrite.currentCharacter.sprinting ? 6 : 2);

        switch (columnIndex)
        {
            case 0:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        // Columns 0 to 4 share one rule: the hit is correct only at people[0].bus
                        // + 2 or bus - 1. Example: bus 1 accepts detectors 3 and 0, while bus 0
                        // accepts only 2, since -1 matches no index.
                        triggeredCheckpoint = i;
                        // The flag is cleared and the whole column disarmed before judging, so one
                        // entry into a detector is handled once, whichever way it goes.
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Warning detectors are disarmed at the first checkpoint hit, so the
                        // warning panel only works while in column 0.
                        foreach (PlayerDetector warn in warningDetectors.detectors)
                        {
                            warn.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if (triggeredCheckpoint == people[0].bus + 2 || triggeredCheckpoint == people[0].bus - 1)
                        {
                            // CHANGE viewpoints
                            viewpointColumns[columnIndex].SetActive(false);
                            viewpointColumns[columnIndex + 1].SetActive(true);

                            // SIMULATION!!!
                            for (int group = 0; group < 3; group++)
                            {
                                // Shuffle into column 1 handles groups in order group = 0..2.
                                // Before each group, the pool gains column 1's standpoints on bus
                                // group, so that group draws from those plus any left over by
                                // earlier groups.
                                for (int spot = 0; spot < 9; spot++)
                                {
                                    if (depotGrid[1].position[spot].bus == group)
                                        placementPool.Add(depotGrid[1].position[spot]);
                                }
                                for (int p = 0; p < 9; p++)
                                {
                                    // Column 0 to 1 groups NPCs by their current bus. Setting
                                    // column to 1 keeps an NPC from being moved twice in this
                                    // shuffle. A group takes its own bus's new slots first, and
                                    // any slots it leaves stay in the pool for later groups.
                                    if (people[p].column == 0 && people[p].bus == group)
                                    {
                                        people[p].column = 1;
                                        DepotStandpoint stand = placementPool[Random.Range(0, placementPool.Count)];
                                        placementPool.Remove(stand);
                                        people[p].bus = stand.bus;
                                        people[p].place = stand.place;
                                        people[p].body.transform.position = stand.realPosition.position;
                                        people[p].stance = Random.Range(0, 9);
                                        people[p].body.transform.localEulerAngles = new Vector3(people[p].body.transform.localEulerAngles.x,
                                                                                                people[p].stance * 40,
                                                                                                people[p].body.transform.localEulerAngles.z);
                                    }
                                }
                            }
                            // ACTIVATE next position viewpoints
                            columnIndex++;
                            // The enclosing for loop's bound reads detectorGrid[columnIndex], so
                            // after this increment the same loop goes on over the new column's
                            // detectors.
                            foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                            {
                                detector.gameObject.SetActive(true);
                            }
                        }
                        // BUT if NOT
                        else
                        {
                            // A wrong checkpoint ends the attempt as a loss. Exit hands
                            // context.state over as the target state.
                            context.Win = false;
                            Exit();
                        }
                    }
                }
                // Detector ALERT behaviour
                if (GMRewrite.currentCharacter.canMove)
                {
                    // Recomputed every frame while the player can move. The last fired warning
                    // detector sets warningIndex, and the flag then drives the upper-right panel.
                    warningDetectors.detected = false;
                    warningIndex = 5;
                    for (int i = 0; i < warningDetectors.detectors.Length; i++)
                    {
                        if (warningDetectors.detectors[i].detected)
                            warningIndex = i - people[0].bus;
                    }
                    if (warningIndex == 0 || warningIndex == 1)
                    {
                        DialogueComic.instance.headUpperRight.GetComponent<Image>().sprite = DialogueComic.instance.headshots[(int)context.dialogue[5].speaker];
                        DialogueComic.instance.textUpperRight.GetComponent<Text>().text = context.dialogue[5].line;
                        warningDetectors.detected = true;
                    }
                    else if (warningIndex == -2 || warningIndex == 3)
                    {
                        DialogueComic.instance.headUpperRight.GetComponent<Image>().sprite = DialogueComic.instance.headshots[(int)context.dialogue[11].speaker];
                        DialogueComic.instance.textUpperRight.GetComponent<Text>().text = context.dialogue[11].line;
                        warningDetectors.detected = true;
                    }

                    // Panel visibility follows the flag, so the panel hides whenever no fired
                    // detector gives a qualifying offset.
                    DialogueComic.instance.headUpperRight.SetActive(warningDetectors.detected);
                    DialogueComic.instance.textUpperRight.transform.parent.gameObject.SetActive(warningDetectors.detected);
                }
                break;
            case 1:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        triggeredCheckpoint = i;
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if (triggeredCheckpoint == people[0].bus + 2 || triggeredCheckpoint == people[0].bus - 1)
                        {
                            // CHANGE viewpoints
                            viewpointColumns[columnIndex].SetActive(false);
                            viewpointColumns[columnIndex + 1].SetActive(true);

                            // SIMULATION!!!
                            for (int group = 0; group < 3; group++)
                            {
                                for (int spot = 0; spot < 9; spot++)
                                {
                                    if (depotGrid[2].position[spot].bus == group)
                                        placementPool.Add(depotGrid[2].position[spot]);
                                }
                                for (int p = 0; p < 9; p++)
                                {
                                    // Column 1 to 2 groups NPCs by place rather than bus, while
                                    // the pool is still filled by bus. An NPC with place 0
                                    // therefore draws from column 2's bus-0 slots.
                                    if (people[p].column == 1 && people[p].place == group)
                                    {
                                        people[p].column = 2;
                                        int index = Random.Range(0, placementPool.Count);
                                        if (index == placementPool.Count)
                                            index = placementPool.Count - 1;
                                        DepotStandpoint stand = placementPool[index];
                                        placementPool.Remove(stand);
                                        people[p].bus = stand.bus;
                                        people[p].place = stand.place;
                                        people[p].body.transform.position = stand.realPosition.position;
                                        people[p].stance = Random.Range(0, 9);
                                        people[p].body.transform.localEulerAngles = new Vector3(people[p].body.transform.localEulerAngles.x,
                                                                                                people[p].stance * 40,
                                                                                                people[p].body.transform.localEulerAngles.z);
                                    }
                                }
                            }
                            // ACTIVATE next position viewpoints
                            columnIndex++;
                            foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                            {
                                detector.gameObject.SetActive(true);
                            }
                        }
                        // BUT if NOT
                        else
                        {
                            context.Win = false;
                            Exit();
                        }
                    }
                }
                break;
            case 2:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        triggeredCheckpoint = i;
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if (triggeredCheckpoint == people[0].bus + 2 || triggeredCheckpoint == people[0].bus - 1)
                        {
                            // CHANGE viewpoints
                            viewpointColumns[columnIndex].SetActive(false);
                            viewpointColumns[columnIndex + 1].SetActive(true);

                            // SIMULATION!!!
                            for (int group = 0; group < 3; group++)
                            {
                                for (int spot = 0; spot < 9; spot++)
                                {
                                    if (depotGrid[3].position[spot].bus == group)
                                        placementPool.Add(depotGrid[3].position[spot]);
                                }
                                for (int p = 0; p < 9; p++)
                                {
                                    // Column 2 to 3 groups by bus shifted down one with
                                    // wrap-around: bus 1 goes to group 0, bus 2 to group 1, and
                                    // bus 0 to group 2.
                                    int personGroup = people[p].bus - 1;
                                    if (personGroup == -1)
                                        personGroup = 2;
                                    if (people[p].column == 2 && personGroup == group)
                                    {
                                        people[p].column = 3;
                                        DepotStandpoint stand = placementPool[Random.Range(0, placementPool.Count)];
                                        placementPool.Remove(stand);
                                        people[p].bus = stand.bus;
                                        people[p].place = stand.place;
                                        people[p].body.transform.position = stand.realPosition.position;
                                        // Stances here come from stancePool without repeats, so
                                        // the nine NPCs end up with nine different headings 40
                                        // degrees apart. Remove(int) drops the drawn value from
                                        // the pool.
                                        people[p].stance = stancePool[Random.Range(0, stancePool.Count)];
                                        stancePool.Remove(people[p].stance);
                                        people[p].body.transform.localEulerAngles = new Vector3(people[p].body.transform.localEulerAngles.x,
                                                                                                people[p].stance * 40,
                                                                                                people[p].body.transform.localEulerAngles.z);
                                        // Once the yaw is set, stance is folded into a 0..2 group
                                        // for the column 3 to 4 shuffle: 1-3 become 2, 6-8 become
                                        // 0, and 0, 4 and 5 become 1. Example: stance 7 faces 280
                                        // degrees and is stored as 0.
                                        if (people[p].stance > 0 && people[p].stance < 4)
                                            people[p].stance = 2;
                                        else if (people[p].stance > 5 && people[p].stance < 10)
                                            people[p].stance = 0;
                                        else
                                            people[p].stance = 1;
                                    }
                                }
                            }
                            // ACTIVATE next position viewpoints
                            columnIndex++;
                            foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                            {
                                detector.gameObject.SetActive(true);
                            }
                        }
                        // BUT if NOT
                        else
                        {
                            context.Win = false;
                            Exit();
                        }
                    }
                }
                break;
            case 3:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        triggeredCheckpoint = i;
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if (triggeredCheckpoint == people[0].bus + 2 || triggeredCheckpoint == people[0].bus - 1)
                        {
                            // CHANGE viewpoints
                            viewpointColumns[columnIndex].SetActive(false);
                            viewpointColumns[columnIndex + 1].SetActive(true);

                            // SIMULATION!!!
                            for (int group = 0; group < 3; group++)
                            {
                                for (int spot = 0; spot < 9; spot++)
                                {
                                    if (depotGrid[4].position[spot].bus == group)
                                        placementPool.Add(depotGrid[4].position[spot]);
                                }
                                for (int p = 0; p < 9; p++)
                                {
                                    // Column 3 to 4 groups by that folded stance. A fresh 0..8
                                    // stance is then drawn, with repeats allowed.
                                    if (people[p].column == 3 && people[p].stance == group)
                                    {
                                        people[p].column = 4;
                                        int index = Random.Range(0, placementPool.Count);
                                        print(index);
                                        DepotStandpoint stand = placementPool[index];
                                        placementPool.Remove(stand);
                                        people[p].bus = stand.bus;
                                        people[p].place = stand.place;
                                        people[p].body.transform.position = stand.realPosition.position;
                                        people[p].stance = Random.Range(0, 9);
                                        people[p].body.transform.localEulerAngles = new Vector3(people[p].body.transform.localEulerAngles.x,
                                                                                                people[p].stance * 40,
                                                                                                people[p].body.transform.localEulerAngles.z);
                                    }
                                }
                            }
                            // ACTIVATE next position viewpoints
                            columnIndex++;
                            foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                            {
                                detector.gameObject.SetActive(true);
                            }
                        }
                        // BUT if NOT
                        else
                        {
                            context.Win = false;
                            Exit();
                        }
                    }
                }
                break;
            case 4:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        // A dialogue plays before the next part
                        triggeredCheckpoint = i;
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if (triggeredCheckpoint == people[0].bus + 2 || triggeredCheckpoint == people[0].bus - 1)
                        {
                            // Column 4 plays dialogue 7 first and runs the shuffle in its
                            // callback. Until then columnIndex stays 4 with this column's
                            // detectors already disarmed, so nothing more fires.
                            DialogueComic.instance.DisplayDialogue(context.dialogue, 7, delegate
                            {
                                // CHANGE viewpoints
                                viewpointColumns[columnIndex].SetActive(false);
                                viewpointColumns[columnIndex + 1].SetActive(true);

                                // SIMULATION!!!
                                for (int group = 0; group < 3; group++)
                                {
                                    for (int spot = 0; spot < 9; spot++)
                                    {
                                        if (depotGrid[5].position[spot].bus == group)
                                            placementPool.Add(depotGrid[5].position[spot]);
                                    }
                                    for (int p = 0; p < 9; p++)
                                    {
                                        // Column 4 to 5 groups by place shifted up one with
                                        // wrap-around: place 0 goes to group 1, 1 to 2, and 2 to
                                        // 0.
                                        int personGroup = people[p].place + 1;
                                        if (personGroup == 3)
                                            personGroup = 0;
                                        if (people[p].column == 4 && personGroup == group)
                                        {
                                            people[p].column = 5;
                                            DepotStandpoint stand = placementPool[Random.Range(0, placementPool.Count)];
                                            placementPool.Remove(stand);
                                            people[p].bus = stand.bus;
                                            people[p].place = stand.place;
                                            people[p].body.transform.position = stand.realPosition.position;
                                            people[p].stance = Random.Range(0, 9);
                                            people[p].body.transform.localEulerAngles = new Vector3(people[p].body.transform.localEulerAngles.x,
                                                                                                    people[p].stance * 40,
                                                                                                    people[p].body.transform.localEulerAngles.z);
                                        }
                                    }
                                }
                                // ACTIVATE next position viewpoints
                                columnIndex++;
                                foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                                {
                                    detector.gameObject.SetActive(true);
                                }
                            } );

                        }
                        // BUT if NOT
                        else
                        {
                            context.Win = false;
                            Exit();
                        }
                    }
                }
                break;
            case 5:
                for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
                {
                    if (detectorGrid[columnIndex].detectors[i].detected)
                    {
                        triggeredCheckpoint = i;
                        detectorGrid[columnIndex].detectors[i].detected = false;
                        // DEACTIVATE old position viewpoints
                        foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                        {
                            detector.gameObject.SetActive(false);
                        }
                        // Check if accomplished
                        if(triggeredCheckpoint == 0 || triggeredCheckpoint == 4)
                        {
                            // In the last column, detectors 0 and 4 always lose; for 1 to 3 the
                            // win test below applies.
                            context.Win = false;
                            Exit();
                        }
                        else
                        {
                            viewpointColumns[columnIndex].SetActive(false);
                            // The last column wins only at people[0].bus + 1: bus 0 needs detector
                            // 1, bus 1 detector 2, bus 2 detector 3. A wrong hit in 1 to 3 stores
                            // false, and the else branch exits.
                            context.Win = people[0].bus + 1 == triggeredCheckpoint;

                            // ENDGAME SCRIPTING
                            if (context.Win)
                            {
                                // Endgame movement
                                AI_PatrolMovement endgamePath = MovementBase.CreatePatrol();
                                // Every NPC but people[0] shares one looping path through
                                // endgameContainer's waypoints. Its runDistanceThreshold is 1000,
                                // against 0 on the escape path.
                                endgamePath.deadzone = 20;
                                endgamePath.horizontalOffset = 0;
                                endgamePath.runDistanceThreshold = 1000;
                                endgamePath.direction = true;
                                endgamePath.looping = true;
                                endgamePath.SetWaypoints(endgameContainer);

                                // Escape movement
                                AI_PatrolMovement escapePath = MovementBase.CreatePatrol();
                                // people[0] alone gets a one-pass path through escapeContainer.
                                escapePath.deadzone = 10;
                                escapePath.horizontalOffset = 0;
                                escapePath.runDistanceThreshold = 0;
                                escapePath.direction = true;
                                escapePath.looping = false;
                                escapePath.SetWaypoints(escapeContainer);
                                
                                // Win stays true and no Exit is called here; the mission ends when
                                // the escape bus reports contact below.
                                for (int p = 0; p < people.Length; p++)
                                {
                                    people[p].body.GetComponent<NPCController>().SetMovement(p == 0 ? escapePath : endgamePath);
                                }

                                if (checkpoints[people[0].bus + 6].detected && DialogueComic.instance.feedbackInt == 0)
                                {
                                }
                                // END SEQUENCE
                            }
                            // OR FAIL TRIP
                            else
                            {
                                Exit();
                            }
                        }
                    }
                }

                // Runs only while the sniper bus has no movement, so a path it is already
                // following is not replaced. This check runs every frame in column 5, whether or
                // not the player has won.
                if (sniperBus.GetComponent<TagDetector>().detected && sniperBus.GetComponent<NPCController>().movement == null)
                {
                    print("sniper active");
                    AI_PatrolMovement deathPath = MovementBase.CreatePatrol();
                    deathPath.deadzone = 10;
                    deathPath.horizontalOffset = 0;
                    deathPath.runDistanceThreshold = 0;
                    deathPath.direction = true;
                    deathPath.looping = false;
                    deathPath.SetWaypoints(snipingContainer);

                    sniperBus.GetComponent<NPCController>().SetMovement(deathPath);
                }

                // Touching the escape bus ends the mission with Win as it stands. The collider and
                // flag are reset first, and Entry re-enables the collider.
                if (escapeBus.GetComponent<TagDetector>().detected)
                {
                    escapeBus.GetComponent<BoxCollider>().enabled = false;
                    escapeBus.GetComponent<TagDetector>().detected = false;

                    Exit();
                }
                break;
        }
    }

    /// <summary>
    /// Alternate checkpoint rule: a hit at people[0].bus or bus + 1 loses, and any other index
    /// swaps to the next viewpoint set. Unlike UpdateExtension, it neither reshuffles NPCs nor
    /// advances columnIndex.
    /// </summary>
    public void DetectorProcessing()
    {
        for (int i = 0; i < detectorGrid[columnIndex].detectors.Length; i++)
        {
            if (detectorGrid[columnIndex].detectors[i].detected)
            {
                triggeredCheckpoint = i;
                detectorGrid[columnIndex].detectors[i].detected = false;
                if (triggeredCheckpoint == people[0].bus || triggeredCheckpoint == people[0].bus + 1)
                {
                    context.Win = false;
                    Exit();
                }
                else
                {
                    // DEACTIVATE old position viewpoints
                    foreach (PlayerDetector detector in detectorGrid[columnIndex].detectors)
                    {
                        detector.gameObject.SetActive(false);
                    }
                    viewpointColumns[columnIndex].SetActive(false);
                    viewpointColumns[columnIndex + 1].SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Builds the same two paths as the column 5 win branch but assigns them only to NPCs whose bus
    /// equals triggeredCheckpoint - 1, with people[0] taking the escape path. It then waits 60
    /// seconds before the coroutine ends.
    /// </summary>
    IEnumerator Endgame()
    {
        AI_PatrolMovement endgamePath = MovementBase.CreatePatrol();
        endgamePath.deadzone = 20;
        endgamePath.horizontalOffset = 0;
        endgamePath.runDistanceThreshold = 1000;
        endgamePath.direction = true;
        endgamePath.looping = true;
        endgamePath.SetWaypoints(endgameContainer);

        AI_PatrolMovement escapePath = MovementBase.CreatePatrol();
        escapePath.deadzone = 10;
        escapePath.horizontalOffset = 0;
        escapePath.runDistanceThreshold = 0;
        escapePath.direction = true;
        escapePath.looping = false;
        escapePath.SetWaypoints(escapeContainer);

        for (int i = 0; i < people.Length; i++)
        {
            if (people[i].bus == triggeredCheckpoint - 1)
            {
                people[i].body.GetComponent<NPCController>().SetMovement(i == 0 ? escapePath : endgamePath);
            }
        }

        if (checkpoints[people[0].bus + 6].detected && DialogueComic.instance.feedbackInt == 0)
        {
        }

        yield return new WaitForSeconds(60);
    }

    /// <summary>
    /// Defaults to fading out.
    /// </summary>
    public override void Exit()
    {
        Exit(true);
    }

    public override void Exit(bool fade)
    {
        // Does nothing once exited is set. base.ExitToState is a non-virtual call, so it runs
        // MissionExtension's version rather than the override below, with context.state as the
        // target.
        if (!exited)
        {
            print("Exiting");
            base.ExitToState(context.state, fade);
        }
    }

    /// <summary>
    /// Tears down the mission's player, UI, warning and music state, then re-enters the given
    /// state, after dialogue 9 on a win.
    /// </summary>
    public override void ExitToState(MissionState state, bool fade)
    {
        context.Player.canMove = false;
        GMRewrite.canChangeControl = false;

        InputController.instance.RaceTimer.text = string.Empty;
        context.Player.anim.SetBool("Sniff", false);
        (context.Player as PlayerController).sniffZone = null;

        // Emptied so that Entry's refill of nine stances starts from nothing.
        stancePool.Clear();
        // The current column's viewpoints must be hidden before columnIndex is reset to 0 below.
        viewpointColumns[columnIndex].SetActive(false);

        DialogueComic.instance.feedbackInt = -1;
        warningDetectors.detected = false;
        // Assumes at least four warning detectors. Their objects and flags are both cleared so the
        // panel does not reappear in the next attempt.
        for (int i = 0; i < 4; i++)
        {
            warningDetectors.detectors[i].gameObject.SetActive(false);
            warningDetectors.detectors[i].detected = false;
        }
        warningIndex = 5;
        DialogueComic.instance.headUpperRight.SetActive(warningDetectors.detected);
        DialogueComic.instance.textUpperRight.transform.parent.gameObject.SetActive(warningDetectors.detected);

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1.0f);

        // A win plays dialogue 9 first, then runs the same reset and fade as a faded loss.
        if (context.Win)
        {
            DialogueComic.instance.DisplayDialogue(context.dialogue, 9, delegate
            {
                InputController.instance.RaceTimer.text = string.Empty;
                // columnIndex must be 0 before state.Entry(), since Entry activates
                // viewpointColumns[columnIndex].
                columnIndex = 0;
                context.state = state;
                Fader.instance.Fade(Color.black, 1.0f, false, delegate
                {
                    // NPCs are set idle under the black fade, replacing the escape and endgame
                    // paths before re-entry.
                    for (int i = 0; i < people.Length; i++)
                        people[i].body.GetComponent<NPCController>().SetMovement(MovementBase.CreateIdle());
                    context.state.Entry();
                } );
            } );
        }
        else
        {
            InputController.instance.RaceTimer.text = string.Empty;
            columnIndex = 0;
            context.state = state;
            // Without fade, the reset and re-entry happen immediately within this call.
            if (fade)
            {
                Fader.instance.Fade(Color.black, 1.0f, false, delegate
                {
                    for (int i = 0; i < people.Length; i++)
                        people[i].body.GetComponent<NPCController>().SetMovement(MovementBase.CreateIdle());
                    context.state.Entry(); 
                });
            }
            else
            {
                for (int i = 0; i < people.Length; i++)
                    people[i].body.GetComponent<NPCController>().SetMovement(MovementBase.CreateIdle());
                context.state.Entry();
            }
        }
    }

    /// <summary>
    /// Trigger entries are ignored; detection comes through the PlayerDetector and TagDetector
    /// flags polled in UpdateExtension.
    /// </summary>
    public override void OnTriggerEnter(Collider col) { }

}
