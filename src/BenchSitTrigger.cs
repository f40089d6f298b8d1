/*
 * Lets up to two NPCs that walk into the bench's trigger sit on it for a while. OnTriggerEnter
 * passes NPC entities to TryToSit, which rolls against SitChance and picks a free seat. Assign
 * saves the entity's current movement, sends it on a one-waypoint patrol to that seat, and on
 * arrival swaps in idle movement and starts the sitAnim coroutine. When sitting ends, the callback
 * restores the saved movement and clears that seat's flags. The taken, sitting and move arrays
 * hold this shared state, indexed 0 or 1 like seat0 and seat1.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Bench sit trigger. Bench has the ability to make exactly two npcs sit on the bench, for all kind of bench orientations
/// </summary>
[RequireComponent (typeof(Collider))]
public class BenchSitTrigger : MonoBehaviour {
    public Transform seat0;
    public Transform seat1;

    public float SitChance = 0.05f;
    public float TimeToSit = 30f;

    public float AdultSitHeight = 1f;
    public float ChildSitHeight = 1.375f;
    /// <summary>
    /// taken is set as soon as a seat is claimed in Assign; sitting is set only once the NPC has
    /// reached it. The sitAnim callback resets both.
    /// </summary>
    bool[] taken = new bool[2];
    bool[] sitting = new bool[2];
    [HideInInspector, SerializeField]
    MovementBase[] move = new MovementBase[2];

    public void TryToSit(Entity e) {
        if (!e.allowSpecialInteractions)
            return;

        // Randomize chance for an npc to sit
        float chance = Random.value;
        // With the default SitChance of 0.05, about one in twenty entries leads to sitting.
        if (chance >= SitChance) {
            return;
        }

        // Don't Sit if both seats are taken
        if (taken[0] && taken[1]) {
            return;
        }

        // Choose at Random
        if (!taken[0] && !taken[1]) {
            int i = (Random.value > 0.5f) ? 1 : 0;
            Assign(e, i);
        } else {
            // Choose the only one that isn't taken
            if (taken[0] && !taken[1]) {
                Assign(e, 1);
            }
            if (taken[1] && !taken[0]) {
                Assign(e, 0);
            }
        }
    }

    void Assign(Entity e, int i) {
        Transform[] seat = { seat0, seat1 };
        move[i] = e.movement;
        AI_PatrolMovement pm = MovementBase.CreatePatrol();
        pm.SetWaypoint(seat[i]);
        pm.deadzone = 1f;
        pm.horizontalOffset = 0f;

        System.Action act = () => {
            // This npc is already sitting
            if (sitting[i])
                return;

            // Gravity is off while seated, so the raised position set below is kept.
            AI_IdleMovement im = MovementBase.CreateIdle();
            im.gravity = false;
            e.SetMovement(im);
            Sit(e, seat[i], () => {
                e.SetMovement(move[i]);
                move[i] = null;
                taken[i] = false;
                sitting[i] = false;
            });
            // Sit runs sitAnim up to its first yield at once, which moves the entity onto the
            // seat. This height is therefore added on top of the seat position. Entity ID 21 gets
            // ChildSitHeight (1.375 by default); any other entity gets AdultSitHeight (1).
            if (e.GetEntityID() == 21)
                e.transform.position += Vector3.up * ChildSitHeight;
            else
                e.transform.position += Vector3.up * AdultSitHeight;
            sitting[i] = true;
        };

        pm.actionOnPoint.AddListener(new UnityEngine.Events.UnityAction(() => {
            act();
        }));
        e.SetMovement(pm);
        taken[i] = true;
    }

    void OnTriggerEnter(Collider other) {
        if (other.gameObject.layer == LayerMask.NameToLayer("NPCs")) {
            Entity e = other.GetComponent(typeof(Entity)) as Entity;
            if (e) {
                TryToSit(e);
            }
        }
    }

    void Sit(Entity e, Transform t, System.Action act) {
        StartCoroutine(sitAnim(e, t, act));
    }

    IEnumerator sitAnim(Entity e, Transform t, System.Action act) {
        e.transform.position = t.position;
        e.transform.rotation = t.rotation;
        e.anim.SetBool("OnBusPed", true);
        float timer = 0;
        // The loop ends after TimeToSit seconds, or earlier if the entity is deactivated. Either
        // way the callback still runs, which frees the seat.
        while (timer < TimeToSit) {
            timer += Time.deltaTime;
            // Cancel if Entity is no longer active
            if (!e.gameObject.activeSelf)
                break;
            yield return null;
        }
        e.anim.SetBool("OnBusPed", false);
        yield return null;
        act();
    }
}
