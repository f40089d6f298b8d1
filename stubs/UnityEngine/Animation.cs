// Stand-in for the Unity engine: Animator parameters and the states asked for, curves and
// state-machine behaviours.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour { }
    public struct AnimatorStateInfo { }
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
    public class AnimationCurve { }
}
