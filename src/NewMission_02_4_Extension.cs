/*
 * A hotdog-catching mission step. The player stays frozen through the opening dialogue and then
 * walks through two dialogue boundaries, and the second of these turns on timed throws from the
 * opponent. Each throw flies along a curved path toward a point near the player's view. A catch
 * returns the latest hotdog, plays more dialogue and then reopens the finish line. Crossing the
 * finish line sets Win and exits. The pool is built in PreEntry and must exist before any throw,
 * and canThrow, timer and currentHotdog connect the update loop to the throw coroutines.
 */
using System.Collections;
using UnityEngine;

public class NewMission_02_4_Extension : MissionExtension
{
    public GameObject[] disableWhileLooking;
    public GameObject HotdogPrefab;
    public Collider finishLine;
    public Collider DialogBoundary01;
    public Collider DialogBoundary02;
    public Collider ThrowBoundary;
    /// <summary>
    /// Built on the first PreEntry and kept after that, so a poolSize changed after the first entry
    /// is not applied.
    /// </summary>
    ObjectPool hotdogPool;
    float timer;
    bool canThrow;
    /// <summary>
    /// Holds only the most recently launched hotdog, because each throw overwrites it.
    /// </summary>
    GameObject currentHotdog;
    public int poolSize = 4;
    public float throwRate = 4f;
    public float throwHeight = 10f;
    public  float throwSpeed = 1f;
    public NewMission_02_4_Extension(MissionState state) : this(state.context) { }
    public NewMission_02_4_Extension(MissionContext context)
    {
        this.context = context;
    }
    public override void PreEntry()
    {
        base.PreEntry();
        // Control and movement stay locked until the callback of the opening dialogue in Entry
        // releases them.
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        canThrow = false;

        if (hotdogPool == null)
        {
            hotdogPool = new ObjectPool(poolSize, HotdogPrefab);
        }
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;
        // The callback runs when dialogue 0 ends and gives control back, sets OpponentStart as the
        // sniff target and fades the music back in.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () =>
        {
            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;
            context.Player.GetComponent<PlayerController>().sniffTarget = context.OpponentStart;
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
            AudMgr.PlayBGM(context.MissionSong);
        });
    }

    public override void UpdateExtension()
    {
        if (DialogBoundary01.bounds.Contains(context.Player.transform.position))
        {
            DialogBoundary01.gameObject.SetActive(false);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 8, () =>
            {

            });
        }

        // Only this boundary's dialogue enables throwing, because canThrow is set in its callback.
        if (DialogBoundary02.bounds.Contains(context.Player.transform.position))
        {
            DialogBoundary02.gameObject.SetActive(false);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 12, () =>
            {
                canThrow = true;

            });
        }

        // The main button is set again on every frame: CATCH inside ThrowBoundary and JUMP
        // anywhere else.
        if (ThrowBoundary.bounds.Contains(context.Player.transform.position))
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.CATCH);
        } else
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        }

        if (canThrow)
        {
            // Throws come every throwRate seconds once canThrow is true, so with the default of 4
            // the first throw lands near the 4-second mark. Resetting to zero discards any
            // overshoot.
            timer += Time.deltaTime;
            if(timer > throwRate)
            {
                ThrowHotdog(context.Opponent, context.Player);
                timer = 0f;
            }

            // On a catch, only the latest hotdog goes back to the pool, and throwing stops while
            // dialogue 26 plays.
            if (context.Player.catchObject)
            {
                if (currentHotdog)
                {
                    hotdogPool.Return(currentHotdog);
                }
                context.Player.catchObject = false;
                context.Player.canMove = false;
                canThrow = false;


                DialogueComic.instance.DisplayDialogue(context.dialogue, 26, () =>
                {
                    StartCoroutine(ResolveCatch());
                });
            }
        }

        // Here the check uses Intersects against the player's ccont bounds, whereas the boundaries
        // above use Contains on the player's position.
        if (finishLine.bounds.Intersects(context.Player.ccont.bounds))
        {
            finishLine.gameObject.SetActive(false);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 37, 37,4, () =>
            {
                context.Win = true;
                Exit();
            });
        }
    }

    private void DelayExit()
    {
        context.StartCoroutine(delayExit());
    }

    private IEnumerator delayExit()
    {
        GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
        yield return new WaitForSeconds(0.5f);
        Exit();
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
    public override void ExitToState(MissionState state, bool fade)
    {

        // Teardown locks control, clears the sniff target, hides the finish line, restores the
        // JUMP button and fades the music out before the state switch.
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        context.Player.GetComponent<PlayerController>().sniffTarget = null;
        finishLine.gameObject.SetActive(false);
        InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
        context.state = state;
        // With a fade, the new state's Entry and the opponent's idle movement run only after the
        // one-second black fade finishes. Without a fade they run at once.
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1f, false, () =>
            {
                context.state.Entry();
                context.Opponent.SetMovement(MovementBase.CreateIdle());
            });
        }
        else
        {
            context.state.Entry();
            context.Opponent.SetMovement(MovementBase.CreateIdle());
        }
    }
    public override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);
    }

    public delegate void Throw(Entity e, Entity v);

    private void ThrowHotdog(Entity thrower, Entity player)
    {
        StartCoroutine(throwHotdog(thrower, player));
    }

    /// <summary>
    /// The thrower is frozen and turned to face the player, plays the underhand animation for 0.75s
    /// and then launches. It can move again 2s after the launch, whatever the flight time.
    /// </summary>
    IEnumerator throwHotdog(Entity e, Entity player)
    {
        e.canMove = false;
        Vector3 dir = player.transform.position - e.transform.position;
        e.transform.rotation = Quaternion.LookRotation(dir.normalized);
        e.anim.SetBool("ThrowUnderhand", true);
        yield return new WaitForSeconds(0.75f);

        e.anim.SetBool("ThrowUnderhand", false);
        Vector3 FaceOffset = CameraRewrite.instance.targetOffset;
        // The aim point is offset by the camera's targetOffset along the player's own axes. For
        // example, an offset of (0,2,3) aims 3 units ahead of the player and 2 units up.
        Vector3 Additional = player.transform.forward * FaceOffset.z + player.transform.up * FaceOffset.y;
        Vector3 predictTarget = player.transform.position + Additional;
        StartCoroutine(ArcProjectile(hotdogPool, e.HandSocket.position, predictTarget, throwHeight, throwSpeed, 10f));

        yield return new WaitForSeconds(2f);
        e.canMove = true;
    }

    /// <summary>
    /// A pooled object is launched with a random rotation along two joined Catmull-Rom segments.
    /// The first runs from A toward C and the second from C to B, and each uses half of the
    /// progress t.
    /// </summary>
    IEnumerator ArcProjectile(ObjectPool pool, Vector3 A, Vector3 B, float height, float speed, float maxDistance)
    {
        GameObject obj = pool.GetNext();
        currentHotdog = obj;

        float random = 0;
        Vector3 rot = Vector3.zero;
        // Each Euler axis gets Random.value times 360, giving an angle from 0 to 360 degrees.
        for (int k = 0; k < 3; k++)
        {
            random = Random.value;
            rot[k] = random * 360;
        }
        Quaternion rotation = Quaternion.Euler(rot);
        obj.transform.rotation = rotation;

        // The target is clamped to maxDistance. For example, with A at the origin and B 25 units
        // away, B moves to 10 units along the same direction.
        Vector3 C = B - A;
        ///if target is farther than max distance, clamp it
        if (C.magnitude > maxDistance)
        {
            B = A + (C.normalized * maxDistance);
        }
        C = B - A;

        // The control point is the midpoint raised by height. For example, A=(0,0,0), B=(10,0,0)
        // and height 10 give C=(5,10,0).
        C = A + C / 2 + Vector3.up * height;

        Vector3 old = A;

        float t = 0;
        while (t < 1)
        {
            // Progress grows by speed divided by distance each second, so the flight lasts
            // distance/speed seconds, e.g. 10 units at speed 1 takes 10s. If A equals B the
            // divisor is zero and t becomes infinite, so the loop ends on the first frame.
            t += Time.deltaTime * speed / (B - A).magnitude;

            //Visualization Fun
            for (int j = 0; j < 26; j++)
            {
                // Draws 26 debug segments, 13 for each half of the curve, and these appear only in
                // the Scene view.
                Vector3 point = Vector3.zero;
                if (j < 13)
                {
                    point = Interpolate.CatmullRom(A, A, C, B, j, 13);
                    Debug.DrawLine(old, point, j % 2 == 0 ? Color.white : Color.black);
                }

                else
                {
                    point = Interpolate.CatmullRom(A, C, B, B, j - 13, 13);
                    Debug.DrawLine(old, point, j % 2 == 0 ? Color.white : Color.black);
                }
                old = point;
            }

            //Actual Movement
            if (t < 0.5)
            {
                // t from 0 to 0.5 is doubled onto the first segment, so t=0.25 passes 0.5. The
                // second branch maps t=0.75 to 0.5 in the same way.
                Vector3 pos = Interpolate.CatmullRom(A, A, C, B, t * 2, 1);
                // The object is checked before each move in case it has been destroyed during the
                // flight.
                if (obj)
                {
                    obj.transform.position = pos;
                }
            }
            else
            {
                Vector3 pos = Interpolate.CatmullRom(A, C, B, B, (t - 0.5f) * 2, 1);
                if (obj)
                {
                    obj.transform.position = pos;
                }
            }
            yield return null;
        }
        if (obj)
            pool.Return(obj);
        yield return null;
    }

    /// <summary>
    /// After 0.2s this reveals the finish line, unfreezes the player and restores the previous
    /// control method.
    /// </summary>
    IEnumerator ResolveCatch()
    {
        yield return new WaitForSeconds(0.2f);
        finishLine.gameObject.SetActive(true);
        context.Player.canMove = true;
        GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
    }
}
