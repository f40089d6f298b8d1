/*
 * Runs a gauntlet in which opponents harass the player on the way to a finish line. After the
 * opening dialogue, each opponent's start pose is recorded and it randomly becomes one of two
 * types. A wanderer throws arcs of pooled rocks when the player is near. A patroller walks to the
 * player and punches. Rock flights are coroutines on this component and are tracked in
 * poolObjects, so exit can return any rock still in the air. Exit stops all coroutines, returns
 * the rocks and, behind a fade, puts the opponents back at their start in an idle state before the
 * next state's Entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class NewMission_02_1_Extension : MissionExtension
{
    /// <summary>
    /// Number of rocks the pool is built with. The pool is created only once.
    /// </summary>
    public int poolSize = 10;
    public GameObject rockPrefab;
    /// <summary>
    /// Built lazily in PreEntry and reused when the mission is replayed.
    /// </summary>
    private ObjectPool rockPool;
    public float throwMoveSpeed;
    public float punchMoveSpeed;
    /// <summary>
    /// Chance that an opponent becomes a rock thrower rather than a puncher.
    /// </summary>
    public float throwPunchRatio = 0.75f;
    /// <summary>
    /// Maximum distance to the player at which a wanderer will throw.
    /// </summary>
    private float throwThreshold = 350;

    public int rocksToThrow = 5;
    /// <summary>
    /// Maximum random offset added per rock around the predicted landing point.
    /// </summary>
    public float rockSpread = 5;
    /// <summary>
    /// Farthest a rock may fly; longer throws are shortened along the same line.
    /// </summary>
    public float rockThrowDistance = 75;

    public float punchDistance = 4;

    public Vector3 FaceOffset;

    public Entity[] AllOpponents;
    public Collider FinishLine;

    /// <summary>
    /// Indexed in step with AllOpponents. DeSetupEnemies reads it by index, so SetupEnemies must
    /// have filled it for the current run.
    /// </summary>
    private List<Initial> initialPositions = new List<Initial>();

    /// <summary>
    /// Rocks currently in flight. ArcProjectile removes each one when it lands, and ExitToState
    /// returns any that remain.
    /// </summary>
    private List<GameObject> poolObjects = new List<GameObject>();

    public override void PreEntry()
    {
        base.PreEntry();

        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        if (rockPool == null)
        {
            rockPool = new ObjectPool(poolSize, rockPrefab);
        }

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;

        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () => {
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
            AudMgr.PlayBGM(context.MissionSong);

            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;

            // Opponents get their attack movement only after the dialogue closes.
            SetupEnemies();
        });

    }

    private void SetupEnemies()
    {
        // Cleared so that indices stay aligned with AllOpponents when the mission is replayed.
        initialPositions.Clear();
        for (int i = 0; i < AllOpponents.Length; i++)
        {
            Entity e = AllOpponents[i];
            initialPositions.Add(new Initial(e.transform));
            RandomMovement(e);
        }
    }

    private void RandomMovement(Entity e)
    {
        // With a ratio of 0.75, a draw of 0.6 makes a thrower and a draw of 0.8 makes a puncher.
        bool RockThrow = Random.value < throwPunchRatio;
        MovementBase move;

        if (RockThrow)
        {
            move = GetWander(e);
            e.Speed.SetBaseValue(throwMoveSpeed);
        }
        else
        {
            move = GetPatrol(e);
            e.Speed.SetBaseValue(punchMoveSpeed);
        }

        e.SetMovement(move);
    }

    private MovementBase GetWander(Entity e)
    {
        AI_WanderMovement wander = MovementBase.CreateWander();

        // Runs each time the wanderer reaches a point. It throws only while the player is alive
        // and closer than throwThreshold.
        wander.actionOnPoint.AddListener(() => {
            var dist = (context.Player.transform.position - e.transform.position).magnitude;
            if (context.Player.Health.currentValue > 0 && dist < throwThreshold)
            {
                ThrowRock(e, context.Player);
            }
        });
        wander.stuckTimeOut = 0.5f;
        wander.baseWaitTime = 2.5f;
        wander.additionalRandomWaitTime = 2.5f;
        wander.deadzone = 2.5f;
        wander.radius = 20;
        wander.runDistanceThreshold = 0;
        wander.slowDownThreshold = 10;
        // The wander waypoint is the opponent's own transform, used with a radius of 20.
        wander.SetWaypoint(e.transform);
        return wander;
    }

    private MovementBase GetPatrol(Entity e)
    {
        AI_PatrolMovement patrol = MovementBase.CreatePatrol();
        patrol.actionOnPoint.AddListener(() => {
            if (context.Player.Health.currentValue > 0)
            {
                SuckerPunch(e, context.Player);
            }
        });
        patrol.direction = true;
        patrol.looping = true;
        patrol.slowDownClose = false;
        patrol.slowDownTurn = false;
        patrol.baseWaitTime = 2;
        patrol.deadzone = 3;
        patrol.horizontalOffset = 0;
        patrol.runDistanceThreshold = 0;
        patrol.slowDownThreshold = 0;
        // The waypoint is the player's transform, so the patrol keeps heading for the player and
        // punches on arrival.
        patrol.SetWaypoint(context.Player.transform);
        return patrol;
    }

    private void DeSetupEnemies()
    {
        // Stops any throw, punch or rock flight started on this component. The per-entity loop
        // then stops coroutines that run on the opponents themselves.
        StopAllCoroutines();
        for (int i = 0; i < AllOpponents.Length; i++)
        {
            Entity e = AllOpponents[i];
            e.StopAllCoroutines();
            var init = initialPositions[i];
            e.transform.position = init.pos;
            e.transform.rotation = init.rot;
            var idle = MovementBase.CreateIdle();
            e.SetMovement(idle);
            // A throw or punch stopped midway never got to free the opponent again.
            e.canMove = true;
        }
    }
    
    /// <summary>
    /// Value snapshot of a pose. Because it is a struct, later movement of the transform does not
    /// change it.
    /// </summary>
    struct Initial
    {
        public Vector3 pos;
        public Quaternion rot;

        public Initial(Vector3 v, Quaternion q)
        {
            this.pos = v;
            this.rot = q;
        }

        public Initial(Transform t) : this(t.position, t.rotation)
        { }
    }

    private void ThrowRock(Entity thrower, Entity player)
    {
        StartCoroutine(throwRock(thrower, player));
    }

    /// <summary>
    /// Keeps the thrower still for about 4.35 seconds: 1.5 seconds to pick up, 0.1 seconds pause,
    /// 0.75 seconds to throw and 2 seconds to recover.
    /// </summary>
    IEnumerator throwRock(Entity e, Entity player)
    {
        e.canMove = false;

        e.anim.SetBool("PickUp", true);
        yield return new WaitForSeconds(1.5f);
        e.anim.SetBool("PickUp", false);
        yield return new WaitForSeconds(0.1f);

        Vector3 dir = player.transform.position - e.transform.position;
        // The height difference is zeroed so the thrower turns only around the vertical axis.
        dir.y = 0;
        e.transform.rotation = Quaternion.LookRotation(dir.normalized);
        e.anim.SetBool("ThrowOverhand", true);
        yield return new WaitForSeconds(0.75f);
        e.anim.SetBool("ThrowOverhand", false);

        // Leads the player by forward times current speed. For example, a speed of 10 aims 10
        // units ahead.
        var BySpeed = player.transform.forward * player.Speed.currentValue;
        var predictTarget = player.transform.position + BySpeed;
        for (int i = 0; i < rocksToThrow; i++)
        {
            float angle = Random.value * 360;
            Vector3 randomDir = eMath.DirectionFromAngle(angle * Mathf.Deg2Rad);
            float rand = Random.value;
            randomDir = randomDir * rand * rockSpread;

            // Offsets add up on the shared target, so with 5 rocks and a spread of 5 the last rock
            // can land up to 25 units from the prediction.
            predictTarget += randomDir;

            // Every rock starts at the hand socket with an arc height of 5 and a speed of 50.
            StartCoroutine(ArcProjectile(rockPool, e.HandSocket.position, predictTarget, 5, 50, rockThrowDistance));
        }
        yield return new WaitForSeconds(2);
        e.canMove = true;
    }

    IEnumerator ArcProjectile(ObjectPool pool, Vector3 A, Vector3 B, float height, float speed, float maxDistance)
    {
        GameObject obj = pool.GetNext();
        // If the pool hands back nothing, this rock is skipped.
        if (obj)
        {
            poolObjects.Add(obj);
            float random = 0;
            Vector3 rot = Vector3.zero;
            // Random Euler angle from 0 to 360 on each axis, so each rock tumbles differently.
            for (int i = 0; i < 3; i++)
            {
                random = Random.value;
                rot[i] = random * 360;
            }

            var rotation = Quaternion.Euler(rot);
            obj.transform.rotation = rotation;
			Vector3 C = B - A;
            // Example: a target 100 units away with a maximum of 75 moves B to 75 units along the
            // same direction.
            if (C.magnitude > maxDistance)
            {
                B = A + C.normalized * maxDistance;
            }
            C = B - A;
            // The control point is the midpoint of A and B raised by height, which forms the top
            // of the arc.
            C = A + C / 2 + Vector3.up * height;

            Vector3 old = A;
            float t = 0;
            while (t < 1)
            {
                // Progress is measured against the straight-line length, so a 75-unit throw at
                // speed 50 takes about 1.5 seconds.
                t += (Time.deltaTime * speed) / (B - A).magnitude;
                // Draws the whole arc for debugging as 26 segments, 13 for each half.
                for (int i = 0; i < 26; i++)
                {
                    Vector3 p = Vector3.zero;
                    if (i < 13)
                    {
                        p = Interpolate.CatmullRom(A, A, C, B, i, 13);
                        Debug.DrawLine(old, p, i % 2 == 0 ? Color.white : Color.black);
                    }
                    else
                    {
                        p = Interpolate.CatmullRom(A, C, B, B, i - 13, 13);
                        Debug.DrawLine(old, p, i % 2 == 0 ? Color.white : Color.black);
                    }
                    old = p;
                }

                // The first half of t runs A to C and the second half runs C to B. Each half is
                // rescaled to 0..1 and repeats the end point as an extra control point.
                if (t < 0.5)
                {
                    var pos = Interpolate.CatmullRom(A, A, C, B, t * 2, 1);
                    if (obj) { obj.transform.position = pos; }
                }
                else
                {
                    var pos = Interpolate.CatmullRom(A, C, B, B, (t - 0.5f) * 2, 1);
                    if (obj) { obj.transform.position = pos; }
                }

                yield return null;
            }
            // A rock interrupted by StopAllCoroutines never reaches this line; ExitToState returns
            // such rocks through poolObjects instead.
            pool.Return(obj);
            poolObjects.Remove(obj);
        }
        yield return null;
    }

    public void SuckerPunch(Entity e, Entity player)
    {
        StartCoroutine(Punch(e, player));
    }

    /// <summary>
    /// The hit is checked only after the 0.75-second wind-up, against the player's position at that
    /// moment.
    /// </summary>
    IEnumerator Punch(Entity e, Entity player)
    {
        e.canMove = false;
        e.anim.SetBool("ThrowOverhand", true);
        yield return null;
        e.anim.SetBool("ThrowOverhand", false);
        yield return new WaitForSeconds(0.75f);
        var dir = player.transform.position - e.transform.position;
        var dist = dir.magnitude;
        if (dist < punchDistance)
        {
            // Example: the player faces +z and the opponent stands at x = -2. Then dir = (2,0,0),
            // the cross product's y is 1 and side is 1.
            var angleCheck = Vector3.Cross(player.transform.forward, dir);
            int side = ((angleCheck.y > 0) ? 1 : -1);
            (player as PlayerController).FallOver(side);
        }
        e.canMove = true;
    }

    public override void UpdateExtension()
    {
        // The finish is checked by overlap of bounds with the player's Collider. A win exits at
        // once.
        if (FinishLine.bounds.Intersects(context.Player.GetComponent<Collider>().bounds))
        {
            context.Win = true;
            Exit();
        }
    }

    public override void Exit()
    {
        Exit(true);
    }

    public override void Exit(bool fade)
    {
        if (!exited)
        {
            print("Exiting");
            base.ExitToState(context.state, fade);
        }
    }
    
    /// <summary>
    /// Coroutines are stopped before rocks are returned, so no flight can still be moving a rock
    /// that has gone back to the pool.
    /// </summary>
    public override void ExitToState(MissionState state, bool fade)
    {
        StopAllCoroutines();
        for (int i = 0; i < AllOpponents.Length; i++)
        {
            AllOpponents[i].StopAllCoroutines();
        }

        for (int i = 0; i < poolObjects.Count; i++)
        {
            rockPool.Return(poolObjects[i]);
        }
        poolObjects.Clear();

        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        context.state = state;

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);

        // A win always fades after the win dialogue. A loss fades only when fade is true.
        if (context.Win)
        {
            context.PlayerEnd = context.OpponentStart;
            DialogueComic.instance.DisplayDialogue(context.dialogue, 5, 10, 1, () => {
                Fader.instance.Fade(Color.black, 1f, false, () => {
                    // Opponents are reset inside the fade callback, so the reset happens behind
                    // the black screen and before the next state's Entry.
                    DeSetupEnemies();
                    context.state.Entry();
                });
            });
        }
        else
        {
            context.PlayerEnd = context.OpponentEnd;
            if (fade)
            {
                Fader.instance.Fade(Color.black, 1f, false, () => {
                    DeSetupEnemies();
                    context.state.Entry();
                });
            }
            else
            {
                DeSetupEnemies();
                context.state.Entry();
            }

        }
    }
    
    public override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col); 
    }

}
