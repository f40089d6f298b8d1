/*
 * Applies inverse kinematics from OnAnimatorIK. While ikActive, it points the head at lookObj and
 * pulls each hand to its target's position and rotation. Each of these happens only when the
 * target is set, and is scaled by its weight in 0..1. When ikActive is off, it sets the hand and
 * look-at weights to zero. Unity calls OnAnimatorIK only for layers with IK Pass enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class NPC_IKAddon : MonoBehaviour {

    protected Animator animator;

    public bool ikActive = false;
    public Transform rightHandObj = null;
    public Transform leftHandObj = null;
    public Transform lookObj = null;
    [Range(0f,1f)]
    public float headWeight = 0;
    [Range(0f, 1f)]
    public float rightWeight = 0;
    [Range(0f, 1f)]
    public float leftWeight = 0;
    /// <summary>
    /// animator stays null until Start runs, and OnAnimatorIK does nothing until then.
    /// </summary>
    void Start() {
        animator = GetComponent<Animator>();
    }

    void OnAnimatorIK() {
        if (animator) {
            if (ikActive) {
                if (lookObj != null) {
                    animator.SetLookAtWeight(headWeight);
                    animator.SetLookAtPosition(lookObj.position);
                }
                if (rightHandObj != null) {
                    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, rightWeight);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rightWeight);
                    animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandObj.position);
                    animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandObj.rotation);
                }
                if (leftHandObj != null) {
                    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftWeight);
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftWeight);
                    animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandObj.position);
                    animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandObj.rotation);
                }
            } else {
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
                animator.SetLookAtWeight(0);
            }
        }
    }
}
