/*
 * Tutorial takedown of an enemy. While the current character is in the trigger the main button
 * offers the attack, and once its catchBaddie flag is set the flag is consumed and a scripted
 * fight starts. The fight freezes both entities, plays the attack animations, moves the player
 * clear and facing the enemy, and after the enemy gets up sends it on a patrol back to origin.
 * canBeAttacked blocks another takedown until that patrol arrives.
 */
using UnityEngine;
using System.Collections;

public class TutorialTakedown : MonoBehaviour
{
    public Entity me;
    public Transform origin;
    private bool canBeAttacked = true;
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.LANRILOR);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject == GMRewrite.currentCharacter.gameObject && GMRewrite.currentCharacter.catchBaddie)
        {
            // The flag is cleared at once, so one press leads to at most one attack check.
            GMRewrite.currentCharacter.catchBaddie = false;
            AttackThief(me, GMRewrite.currentCharacter);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        }
    }


    protected void AttackThief(Entity Opponent, Entity Player)
    {
        if (canBeAttacked)
        {
            Player.canMove = false;
            Opponent.canMove = false;
            StartCoroutine(Attack(Opponent, Player));
            // Closed here and reopened only by the patrol's arrival callback.
            canBeAttacked = false;
        }
    }

    IEnumerator Attack(Entity Opponent, Entity Player)
    {
        //setup opponent
        Opponent.transform.position = Player.transform.position;
        Opponent.transform.rotation = Player.transform.rotation;
        yield return null;
        // The enemy ends 23 units ahead of the player and 1 unit to its right.
        Opponent.transform.position += Player.transform.forward * 23f + Player.transform.right * 1;
        //////////////
        Opponent.anim.SetBool("TakeDownLeg", true);
        Player.anim.SetBool("AttackLeg", true);
        yield return new WaitForSeconds(2.3f);
        Opponent.anim.SetBool("TakeDownLeg", false);
        Player.anim.SetBool("AttackLeg", false);
        yield return new WaitForSeconds(0.125f);
        Player.anim.SetTrigger("ResetAnimations");
        // The player moves 16 units ahead; if neither moved during the animations the enemy is
        // then 7 ahead and 1 right, so the player turns about 8 degrees right to face it.
        Vector3 newPos = Player.transform.position + Player.transform.forward * 16f;
        Player.transform.position = newPos;
        Vector3 AB = Opponent.transform.position - Player.transform.position;
        Player.transform.rotation = Quaternion.LookRotation(AB.normalized);
        Player.canMove = true;
        StartCoroutine(GetUpEventually(Opponent));
    }

    IEnumerator GetUpEventually(Entity Opponent)
    {
        yield return new WaitForSeconds(5.0f);
        // Plays 5 seconds after the takedown animations end, then waits one more second before the
        // patrol starts.
        Opponent.anim.Play("knockdown Stand", Opponent.anim.GetLayerIndex("Base Layer"));
        yield return new WaitForSeconds(1f);
        //enable enemy movement
        SetPatrol();
    }

    public void SetPatrol()
    {
        // A one-way patrol to origin; on arrival the enemy idles and can be taken down again.
        AI_PatrolMovement pm = MovementBase.CreatePatrol();
        pm.looping = false;
        pm.direction = true;
        pm.runDistanceThreshold = 500f;
        pm.slowDownClose = false;
        pm.slowDownThreshold = 5f;
        pm.deadzone = 1f;
        pm.slowDownTurn = true;
        pm.SetWaypoint(origin);
        pm.actionOnPoint.AddListener(() =>
        {
            canBeAttacked = true;
            AI_IdleMovement idle = MovementBase.CreateIdle(true);
            me.SetMovement(idle);
        });
        me.SetMovement(pm);
    }
}
