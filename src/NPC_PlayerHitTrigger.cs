/*
 * Knocks the current character over when it enters this trigger while vehicle's speed is above 1.
 * If shouldStop is set, the vehicle is also held for 5 s. OnTriggerEnter runs as a coroutine so it
 * can wait; triggered blocks re-entry during the wait, and runOnce allows only one hit.
 */
using UnityEngine;
using System.Collections;

public class NPC_PlayerHitTrigger : MonoBehaviour {

    public Entity vehicle;
    public bool runOnce;
    bool ran;

    bool triggered;
    public bool shouldStop = true;

    /// <summary>
    /// Trigger contacts need a Rigidbody on one side. Without one in the parents, a kinematic one
    /// is added and the object is moved to the Stop Triggers layer.
    /// </summary>
    void Awake() {
        Rigidbody rb = GetComponentInParent<Rigidbody>();
        if (!rb) {
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
            gameObject.layer = LayerMask.NameToLayer("Stop Triggers");
        }
    }

    IEnumerator OnTriggerEnter(Collider other) {
        if (!triggered && !ran && other != vehicle.ccont && vehicle.Speed.currentValue > 1f) {
            Entity cc = GMRewrite.currentCharacter;
            if (other == cc.ccont) {
                triggered = true;
                Vector3 AB = cc.transform.position - vehicle.transform.position;
                int dir = ((Vector3.Cross(AB.normalized, cc.transform.forward).y) > 0f) ? 1 : -1;
                (cc as PlayerController).FallOver(dir);

                // Stop the driver
                if (shouldStop) {
                    vehicle.canMove = false;
                    yield return new WaitForSeconds(5f);
                    vehicle.canMove = true;
                }
                triggered = false;
                if (runOnce)
                    ran = true;
            }
        }
    }
}
