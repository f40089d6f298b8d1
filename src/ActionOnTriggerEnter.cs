/*
 * Invokes DetectedEvent when a collider with the configured tag enters the trigger. It also offers
 * SweepAttack as an event target: the attacking entity turns flat toward the current character,
 * knocks it over to one side and holds the SweepAttack animator bool for five seconds. While that
 * coroutine runs, canDetect is false, so further entries fire nothing until the bool is cleared.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class ActionOnTriggerEnter : MonoBehaviour
{
    public string TagToDetect;
    public UnityEvent DetectedEvent;

    bool canDetect = true;

    void OnTriggerEnter(Collider other)
    {
        if (!canDetect) { return; }

        if(other.tag == TagToDetect)
        {
            if(DetectedEvent != null)
            {
                DetectedEvent.Invoke();
            }
        }
    }
    

    #region Unity Event Functions
    public void SweepAttack(Entity self)
    {
        Entity target = GMRewrite.currentCharacter;

        Vector3 targetPos = target.transform.position;
        Vector3 selfPos = self.transform.position;
        // Zeroing both heights keeps the look direction horizontal, so the attacker only yaws.
        targetPos.y = selfPos.y = 0;

        Vector3 lookAtDirection = targetPos - selfPos;

        self.transform.rotation = Quaternion.LookRotation(lookAtDirection.normalized);

        // The sign of the cross product's y tells which side of the target's facing the attacker
        // stands on: positive gives 1, zero or negative gives -1.
        int fallSide = Vector3.Cross(target.transform.forward, lookAtDirection.normalized).y > 0 ? 1 : -1;
        (target as PlayerController).FallOver(fallSide);

        ToggleAnimation(self, "SweepAttack", 5f);
    }
    #endregion

    void ToggleAnimation(Entity e, string anim, float time)
    {
        StartCoroutine(toggleAnim(e, anim, time));
    }

    System.Collections.IEnumerator toggleAnim(Entity e, string anim, float time)
    {
        canDetect = false;
        e.anim.SetBool(anim, true);
        yield return new WaitForSeconds(time);
        e.anim.SetBool(anim, false);
        canDetect = true;
    }
}
