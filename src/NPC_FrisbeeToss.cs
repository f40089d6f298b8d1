/*
 * Loops frisbee throws between Opponent and Player. Init runs on Start and OnEnable; it stops any
 * running coroutines and starts the first throw after a random delay of up to 1.5 s. Each Attack
 * flips side, plays the throw and catch animations, and hides the hand-held frisbee. It then flies
 * the separate frisbee object along an arc with ArcProjectile and shows the catcher's hand-held
 * frisbee again on landing. After loopSpacing seconds it calls ThrowFrisbee again, so throwing
 * continues until the coroutines are stopped.
 */
using UnityEngine;
using System.Collections;

public class NPC_FrisbeeToss : MonoBehaviour {
    public Entity Opponent;
    public Entity Player;
    public GameObject frisbee;

    [Header("Frisbee Settings")]
    [Range(0f, 1f)]
    public int side;
    public float height = 2f;
    public float speed = 33f; //meter per second on average (True physics 0.8 * 33m/s)= 30m/s = 108 km/hr

    [Header("Loop Settings")]
    public float loopSpacing = 4f;

    void Start() { Init(); }
    void OnEnable() {
        Init();
    }

    void Init() {
        StopAllCoroutines();
        StartCoroutine(ThrowAfterDelay(Random.value * 1.5f));
    }

    IEnumerator ThrowAfterDelay(float delay) {
        yield return new WaitForSeconds(delay);
        ThrowFrisbee();
    }

    public void ThrowFrisbee() {
        StartCoroutine(Attack());
    }

    IEnumerator Attack() {
        // side alternates between 0 and 1. Starting from the default 0, the first throw has side
        // 1, with Player throwing to Opponent.
        side++;
        side %= 2;
        if (side == 0) {
            Opponent.anim.SetBool("ThrowFrisbee", true);
            Player.anim.SetBool("Tagging", true);
            Player.HandSocket.GetChild(0).gameObject.SetActive(false);
        } else {
            Player.anim.SetBool("ThrowFrisbee", true);
            Opponent.anim.SetBool("Tagging", true);
            Opponent.HandSocket.GetChild(0).gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(0.55f);
        frisbee.gameObject.SetActive(true);
        // Both hand-held frisbees are hidden so that only the flying object is visible.
        Opponent.HandSocket.GetChild(0).gameObject.SetActive(false);
        Player.HandSocket.GetChild(0).gameObject.SetActive(false);
        Opponent.anim.SetBool("ThrowFrisbee", false);
        Player.anim.SetBool("ThrowFrisbee", false);
        Vector3 start;
        Vector3 target;
        if (side == 0) {
            start = Opponent.HandSocket.position;
            target = Player.HandSocket.position;
        } else {
            target = Opponent.HandSocket.position;
            start = Player.HandSocket.position;
        }
        // A maxDistance of 9999 only shortens throws longer than 9999 units.
        StartCoroutine(ArcProjectile(
            frisbee,
            start,
            target,
            height, speed, 9999f, () => {
                frisbee.gameObject.SetActive(false);
                if (side == 0) {
                    Player.HandSocket.GetChild(0).gameObject.SetActive(true);
                    Player.anim.SetBool("Tagging", false);
                } else {
                    Opponent.HandSocket.GetChild(0).gameObject.SetActive(true);
                    Opponent.anim.SetBool("Tagging", false);
                }
            })
        );
        // The wait is timed from launch, not from landing.
        yield return new WaitForSeconds(loopSpacing);
        ThrowFrisbee();
    }

    /// <summary>
    /// Moves obj from A to B through paraB, the midpoint lifted by height, as two Catmull-Rom
    /// halves: A,A,paraB,B and then A,paraB,B,B, with t*2 and (t-0.5)*2 passed against a step count
    /// of 1. t grows by speed/distance per second, so the flight lasts distance/speed; for example,
    /// 16.5 units at 33 takes 0.5 s.
    /// </summary>
    IEnumerator ArcProjectile(GameObject obj, Vector3 A, Vector3 B, float height, float speed, float maxDistance, System.Action act) {
        if (obj) {
            float random = 0;
            Vector3 rot = Vector3.zero;
            for (int i = 0; i < 3; i++) {
                random = Random.value;
                rot[i] = random * 360;
            }
            Vector3 paraA = B - A;
            if (paraA.magnitude > maxDistance) {
                B = A + paraA.normalized * maxDistance;
            }
            paraA = B - A;
            Vector3 paraB = A + paraA / 2 + Vector3.up * height;
            float t = 0;
            while (t < 1) {
                t += Time.deltaTime * speed / (B - A).magnitude;
                Vector3 pos;
                if (t < 0.5) {
                    pos = Interpolate.CatmullRom(A, A, paraB, B, t * 2, 1);
                } else {
                    pos = Interpolate.CatmullRom(A, paraB, B, B, (t - 0.5f) * 2, 1);
                }
                if (obj) {
                    Vector3 dir = (pos - obj.transform.position).normalized;
                    Quaternion rotation;
                    // Faces the direction of travel. When the new position equals the current one,
                    // the direction is zero and the current forward is kept instead.
                    if (dir == Vector3.zero) {
                        rotation = Quaternion.LookRotation(obj.transform.forward);
                    } else {
                        rotation = Quaternion.LookRotation(dir);
                    }
                    obj.transform.rotation = rotation;
                    // 1440 degrees times t adds four full spins about the local up axis over the
                    // flight.
                    obj.transform.rotation *= Quaternion.AngleAxis(1440 * t, Vector3.up);
                    obj.transform.position = pos;
                }
                yield return null;
            }
        }
        
        // The callback runs one frame after arrival, even when obj is null.
        yield return null;
        act();
    }
}
