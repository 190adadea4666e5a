// Stand-in for Unity's Animator and NavMesh parts (UnityEngine): an Animator that stores parameters and IK
// targets, calls OnAnimatorMove/OnAnimatorIK each frame, and runs its states' StateMachineBehaviour hooks (the
// states and transitions are set by the host), and a NavMeshAgent that walks in a straight line on open ground.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    /// <summary>
    /// Carries no data in this stub, so state callbacks get no name, hash or time, unlike Unity's.
    /// </summary>
    public struct AnimatorStateInfo { }

    public struct AnimatorTransitionInfo
    {
        internal string m_userName;
        public float normalizedTime;
        public bool IsUserName(string name) { return name != null && name == m_userName; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] public readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        [NonSerialized] readonly Dictionary<string, StateMachineBehaviour[]> m_states = new Dictionary<string, StateMachineBehaviour[]>();
        [NonSerialized] string m_defaultState, m_transition, m_transitionTo;
        [NonSerialized] float m_transitionTime;
        const float TransitionLength = 0.25f;
        [NonSerialized] Vector3 m_delta, m_nextDelta;
        [NonSerialized] public Vector3 m_lookAtPosition;
        [NonSerialized] public float m_lookAtWeight;
        [NonSerialized] public string m_state;
        [NonSerialized] public readonly Dictionary<AvatarIKGoal, Vector3> m_ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        [NonSerialized] public readonly Dictionary<AvatarIKGoal, float> m_ikWeights = new Dictionary<AvatarIKGoal, float>();
        public bool applyRootMotion;
        /// <summary>Host: the number of layers OnAnimatorIK is called for.</summary>
        public int layerCount = 1;

        T Get<T>(string name) { object v; return m_params.TryGetValue(name, out v) && v is T t ? t : default(T); }
        public float GetFloat(string name) { return Get<float>(name); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public int GetInteger(string name) { return Get<int>(name); }
        public void SetFloat(string name, float value) { m_params[name] = value; }
        /// <summary>The damped form sets the value at once.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { m_params[name] = value; }
        public void SetBool(string name, bool value) { m_params[name] = value; }
        public void SetInteger(string name, int value) { m_params[name] = value; }
        /// <summary>
        /// Nothing in this stub clears the trigger again, while Unity clears a trigger when a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { m_params[name] = true; }

        /// <summary>Leaves the current state (OnStateExit) and enters the named one (OnStateEnter).</summary>
        public void Play(string stateName)
        {
            foreach (var b in Behaviours(m_state)) b.OnStateExit(this, default(AnimatorStateInfo), 0);
            m_state = stateName;
            m_transitionTo = null;
            foreach (var b in Behaviours(m_state)) b.OnStateEnter(this, default(AnimatorStateInfo), 0);
        }

        StateMachineBehaviour[] Behaviours(string state)
        {
            StateMachineBehaviour[] behaviours;
            return state != null && m_states.TryGetValue(state, out behaviours) ? behaviours : new StateMachineBehaviour[0];
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity's, which re-binds the animated properties.
        /// </summary>
        public void Rebind() { }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            if (m_transitionTo == null) return default(AnimatorTransitionInfo);
            return new AnimatorTransitionInfo { m_userName = m_transition, normalizedTime = m_transitionTime / TransitionLength };
        }

        /// <summary>Host: a state of the controller asset with its behaviours; the first added is the default state.</summary>
        public void AddState(string name, params StateMachineBehaviour[] behaviours)
        {
            m_states[name] = behaviours;
            if (m_defaultState == null) m_defaultState = name;
        }

        /// <summary>Host: moves to a state, at once or through a named transition of 0.25 s.</summary>
        public void SetState(string name, string transition)
        {
            if (transition == null) { Play(name); return; }
            m_transition = transition;
            m_transitionTo = name;
            m_transitionTime = 0f;
        }

        public Vector3 deltaPosition { get { return m_delta; } }
        /// <summary>
        /// Always identity in this stub, whereas Unity reports the rotation the animation applied
        /// this frame.
        /// </summary>
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        /// <summary>Host: the root motion of the next frame.</summary>
        public void SetRootMotion(Vector3 delta) { m_nextDelta = delta; }

        /// <summary>The transform named after the bone in the hierarchy, else a child made on first use.</summary>
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            var t = FindBone(transform, bone.ToString());
            if (t != null) return t;
            t = new GameObject(bone.ToString()).transform;
            t.SetParent(transform, false);
            return t;
        }

        static Transform FindBone(Transform parent, string name)
        {
            foreach (var child in parent.m_children)
            {
                var t = child.name == name ? child : FindBone(child, name);
                if (t != null) return t;
            }
            return null;
        }
        public void SetBoneLocalRotation(HumanBodyBones bone, Quaternion rotation) { GetBoneTransform(bone).localRotation = rotation; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { m_ikPositions[goal] = position; }
        /// <summary>
        /// Rotation goals and their weights are ignored in this stub, while Unity applies them in
        /// the IK pass.
        /// </summary>
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_ikWeights[goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 position) { m_lookAtPosition = position; }
        public void SetLookAtWeight(float weight) { m_lookAtWeight = weight; }

        internal void Step()
        {
            m_delta = m_nextDelta;
            m_nextDelta = Vector3.zero;
            if (m_state == null && m_defaultState != null) Play(m_defaultState);
            if (m_transitionTo != null && (m_transitionTime += Time.deltaTime) >= TransitionLength - 1e-4f) Play(m_transitionTo);
            foreach (var b in Behaviours(m_state)) b.OnStateUpdate(this, default(AnimatorStateInfo), 0);
            var scripts = gameObject.m_components.OfType<MonoBehaviour>().Where(m => m.m_isLive).ToList();
            var movers = scripts.Where(m => Engine.FindMethod(m.GetType(), "OnAnimatorMove", false) != null).ToList();
            foreach (var m in movers) Engine.Call(m, "OnAnimatorMove", false, null);
            if (movers.Count == 0 && applyRootMotion) transform.position += m_delta;
            // Called on every live script for each of layerCount layers, whereas Unity calls it
            // only for layers that have the IK pass turned on.
            for (int layer = 0; layer < layerCount; layer++)
                foreach (var m in scripts) if (m.m_isLive) Engine.Call(m, "OnAnimatorIK", true, layer);
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class NavMeshObstacle : Behaviour { }

    /// <summary>Walks straight toward its destination on the ground plane; no mesh, no avoidance.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance, radius = 0.5f;
        public bool updatePosition = true, updateRotation = true;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] Vector3 m_destination;
        [NonSerialized] bool m_hasDestination;

        /// <summary>Set only while the agent is enabled on an active object.</summary>
        public Vector3 destination
        {
            get { return m_hasDestination ? m_destination : transform.position; }
            set { if (isActiveAndEnabled) { m_destination = value; m_hasDestination = true; } }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!isActiveAndEnabled || !m_hasDestination) return Vector3.zero;
                Vector3 d = m_destination - transform.position;
                d.y = 0f;
                return d.magnitude <= stoppingDistance ? Vector3.zero : d.normalized * speed;
            }
        }

        internal void Move()
        {
            if (!updatePosition) return;
            Vector3 v = desiredVelocity, step = v * Time.deltaTime, d = m_destination - transform.position;
            d.y = 0f;
            if (step.magnitude > d.magnitude) step = d;
            transform.position += step;
            velocity = v;
            if (updateRotation && v.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(v);
        }
    }
}
