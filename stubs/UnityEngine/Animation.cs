// Stand-in for the Unity engine: Animator parameters and the states asked for, curves and
// state-machine behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    // No controller asset exists here: every parameter name is accepted, the only layer is the
    // base layer, and a state is whatever Play last asked for on that layer.
    public class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer";
        // Triggers are bool parameters that stay set until ResetTrigger (no transitions use them).
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<int, string> states = new Dictionary<int, string>();
        Dictionary<AvatarIKGoal, (Vector3 position, float positionWeight, Quaternion rotation, float rotationWeight)> ik =
            new Dictionary<AvatarIKGoal, (Vector3, float, Quaternion, float)>();
        float lookAtWeight;
        Vector3 lookAtPosition;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool logWarnings { get; set; } = true;
        public AnimatorCullingMode cullingMode { get; set; }

        internal override void ResetState()
        {
            base.ResetState();
            bools = new Dictionary<string, bool>();
            floats = new Dictionary<string, float>();
            states = new Dictionary<int, string>();
            ik = new Dictionary<AvatarIKGoal, (Vector3, float, Quaternion, float)>();
        }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public int GetLayerIndex(string layerName) => layerName == BaseLayer ? 0 : -1;
        // Layer -1 means "the first layer holding that state", which is the base layer here.
        public void Play(string stateName, int layer) => states[layer < 0 ? 0 : layer] = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out string state);
            // The length is always 1 s here, whatever the state, whereas Unity reports the playing
            // clip's length in seconds. A layer other than 0 gets no layer name, so IsName matches
            // only its bare state name.
            return new AnimatorStateInfo(state, layerIndex == 0 ? BaseLayer : null, 1f);
        }

        /// <summary>
        /// Look-at and IK goals are only stored and read back, so no bone moves, unlike Unity,
        /// which poses the avatar with them during its IK pass.
        /// </summary>
        public void SetLookAtWeight(float weight) => lookAtWeight = weight;
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var g = Goal(goal); g.positionWeight = value; ik[goal] = g; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { var g = Goal(goal); g.rotationWeight = value; ik[goal] = g; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var g = Goal(goal); g.position = goalPosition; ik[goal] = g; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { var g = Goal(goal); g.rotation = goalRotation; ik[goal] = g; }
        public float GetIKPositionWeight(AvatarIKGoal goal) => Goal(goal).positionWeight;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => Goal(goal).position;
        (Vector3 position, float positionWeight, Quaternion rotation, float rotationWeight) Goal(AvatarIKGoal goal) =>
            ik.TryGetValue(goal, out var g) ? g : (Vector3.zero, 0f, Quaternion.identity, 0f);
    }

    public struct AnimatorStateInfo
    {
        readonly string state, layerName;
        readonly float stateLength;

        internal AnimatorStateInfo(string state, string layerName, float length)
        {
            this.state = state; this.layerName = layerName; stateLength = length;
        }

        /// <summary>Matches the state's own name or its "Layer.State" path.</summary>
        public bool IsName(string name) =>
            state != null && (name == state || (layerName != null && name == layerName + "." + state));
        public float length => stateLength;
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>Cubic Hermite between the two keys around time, with their tangents; clamped
        /// to the first and last key outside them; a step where a tangent is infinite.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe k0 = keys[i - 1], k1 = keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * k0.outTangent * dt
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
