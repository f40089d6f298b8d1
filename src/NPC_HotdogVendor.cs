/*
 * Throws pooled hotdogs from VendorNPC toward the current character while canThrow is set;
 * NPC_HotdogVendorTrigger sets that flag. Update counts up to throwRate seconds between throws.
 * When the character's catchObject flag is set, it returns the flying hotdog to the pool, clears
 * the flag and invokes actionOnCatch, which by default adds catchValue to the score. throwHotdog
 * holds and turns the vendor, plays the underhand animation and starts ArcProjectile.
 * ArcProjectile moves a pooled object along the arc and returns it on arrival.
 */
using UnityEngine;
using System.Collections;

public class NPC_HotdogVendor : MonoBehaviour {
    public int poolSize = 4;
    ObjectPool hotdogPool;
    public float throwRate = 4f;
    public float throwHeight = 10f;
    public float throwSpeed = 1;
    float timer = 0f;

    public Entity VendorNPC;
    public Collider ThrowBoundary;
    public bool canThrow;

    public GameObject HotdogPrefab;

    GameObject currentHotdog;

    public int catchValue = 10;
    public delegate void Throw(Entity e, Entity v);

    /// <summary>
    /// While this is true, Update skips both throwing and catch handling.
    /// </summary>
    public bool alreadyCaught;

    public UnityEngine.Events.UnityAction actionOnCatch;

	// Use this for initialization
    void Awake() {
        // Throwing stays off until the trigger turns it on.
        canThrow = false;
        actionOnCatch += AddPointsAction;

        if (hotdogPool == null) {
            hotdogPool = new ObjectPool(poolSize, HotdogPrefab);
        }
    }

    void AddPointsAction() {
        GMRewrite.SetScore(GMRewrite.GetScore() + catchValue);
    }

    void Update() {
        if (!alreadyCaught) {
            if (canThrow) {
                timer += Time.deltaTime;
                // With throwRate 4, the first throw comes just after 4 s with canThrow set; timer
                // then restarts from 0.
                if (timer > throwRate) {
                    ThrowHotdog(VendorNPC, GMRewrite.currentCharacter);
                    timer = 0;
                }
                // Catches are checked every frame while throwing is enabled, separately from the
                // throw timer. currentHotdog is the object last taken from the pool.
                if (GMRewrite.currentCharacter.catchObject) {
                    if (currentHotdog) {
                        hotdogPool.Return(currentHotdog);
                    }
                    GMRewrite.currentCharacter.catchObject = false;
                    actionOnCatch();
                }
            }
        }
    }

    void ThrowHotdog(Entity thrower, Entity player) {
        StartCoroutine(throwHotdog(thrower, player));
    }

    IEnumerator throwHotdog(Entity e, Entity player) {
        e.canMove = false;
        Vector3 dir = player.transform.position - e.transform.position;
        dir.y = 0;
        e.transform.rotation = Quaternion.LookRotation(dir.normalized);
        e.anim.SetBool("ThrowUnderhand", true);
        yield return new WaitForSeconds(0.75f);
        e.anim.SetBool("ThrowUnderhand", false);
        Vector3 FaceOffset = CameraRewrite.instance.targetOffset;
        // The aim point is the character's position plus the camera target offset's z along its
        // forward and y along its up; x is not used.
        Vector3 Additional = player.transform.forward * FaceOffset.z + player.transform.up * FaceOffset.y;
        Vector3 target = player.transform.position + Additional;
        // maxDistance 10 pulls the landing point back to at most 10 units from the hand along the
        // same line. The vendor may move again 2 s after launch.
        StartCoroutine(ArcProjectile(hotdogPool, e.HandSocket.position, target, throwHeight, throwSpeed, 10f));
        yield return new WaitForSeconds(2f);
        e.canMove = true;
    }

    /// <summary>
    /// Takes the next pooled object, records it as currentHotdog for catch handling and gives it a
    /// random rotation. It then moves the object along two Catmull-Rom halves through paraB, the
    /// midpoint lifted by height. With throwSpeed 1, a 10-unit throw takes 10 s.
    /// </summary>
    IEnumerator ArcProjectile(ObjectPool pool, Vector3 A, Vector3 B, float height, float speed, float maxDistance) {
        GameObject obj = pool.GetNext();
        currentHotdog = obj;
        float random = 0;
        Vector3 rot = Vector3.zero;
        for (int i = 0; i < 3; i++) {
            random = Random.value;
            rot[i] = random * 360;
        }
        obj.transform.rotation = Quaternion.Euler(rot);
        //Target distance to launch
        Vector3 paraA = B - A;
        //if distance is too far...
        if (paraA.magnitude > maxDistance) {
            B = A + paraA.normalized * maxDistance;
        }
        paraA = B - A;
        Vector3 paraB = A + paraA / 2 + Vector3.up * height;

        Vector3 old = A;

        //Interpolation Stage:
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime * speed / (B - A).magnitude;
            // Each frame draws the whole arc as 26 debug lines, 13 per half, alternating white and
            // black. old carries the previous point so the segments join.
            for (int i = 0; i < 26; i++) {
                Vector3 point = Vector3.zero;
                if (i < 13) {
                    point = Interpolate.CatmullRom(A, A, paraB, B, i, 13);
                    Debug.DrawLine(old, point, (i % 2 == 0) ? Color.white : Color.black);
                } else {
                    point = Interpolate.CatmullRom(A, paraB, B, B, i - 13, 13);
                    Debug.DrawLine(old, point, (i % 2 == 0) ? Color.white : Color.black);
                }
                old = point;
            }
            if (t < 0.5) {
                Vector3 pos = Interpolate.CatmullRom(A, A, paraB, B, t * 2, 1);
                if (obj) { obj.transform.position = pos;}
            }
            else {
                Vector3 pos = Interpolate.CatmullRom(A, paraB, B, B, (t - 0.5f) * 2, 1);
                if (obj) { obj.transform.position = pos; }
            }
            yield return null;
        }
        // The object goes back to the pool only if it still exists when it arrives.
        if(obj) {
            pool.Return(obj);
        }
        yield return null;
    }
}
