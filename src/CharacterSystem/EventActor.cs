/*
 * Lets characters hear and see named events sent by others. Each EventActor joins a shared static
 * list on Awake and leaves it on destroy. The PulseEvent overloads walk that list and use
 * SendMessage to send the event to each actor that passes the hearing or sight test. Hearing
 * depends on distance alone. Sight needs a shorter range and a Linecast with nothing in the way.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CharacterSystem
{
    public class EventActor : MonoBehaviour {
        /// <summary>
        /// Shared by all actors and created by the first Awake, so PulseEvent only reaches actors
        /// that have woken and have not been destroyed.
        /// </summary>
        public static List<EventActor> m_humans;
        public Transform m_head;
        public LayerMask m_raycastMask;
        public float m_looking = 1.0f;
        public float m_listening = 1.0f;

        void Awake()
        {
            if (m_humans == null)
                m_humans = new List<EventActor>();
            m_humans.Add(this);
            // An actor with no m_head assigned needs a humanoid Animator for this head-bone
            // lookup.
            if (m_head == null)
                m_head = GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
        }

        void OnDestroy() { m_humans.Remove(this); }

        /// <summary>
        /// The receiver's m_listening and m_looking scale the caller's ranges. With listen 5 and
        /// m_listening 1, anything within 5 units is heard even through walls. With look 20 it is
        /// also seen up to 20 units if no collider on the sender's m_raycastMask lies between the
        /// heads.
        /// </summary>
        public static bool Check(EventActor from, EventActor to, float look, float listen)
        {
            if (Vector3.Distance(from.m_head.position, to.m_head.position) < to.m_listening * listen)
                return true;
            if (Vector3.Distance(from.m_head.position, to.m_head.position) < to.m_looking * look && !Physics.Linecast(from.m_head.position, to.m_head.position, from.m_raycastMask))
                return true;
            return false;
        }

        public static bool Check(Vector3 from, EventActor to, float look, float listen)
        {
            if (Vector3.Distance(from, to.m_head.position) < to.m_listening * listen)
                return true;
            // This Linecast takes no mask, so it tests Unity's default raycast layers.
            if (Vector3.Distance(from, to.m_head.position) < to.m_looking * look && !Physics.Linecast(from, to.m_head.position))
                return true;
            return false;
        }

        public void PulseEvent(string eventName, float look, float listen)
        {
            foreach (var i in EventActor.m_humans)
            {
                if (i == this) continue;
                if (Check(this, i, look, listen))
                    i.SendMessage(eventName, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// A point source has no actor to skip, so every actor is tested and each receiver gets the
        /// point as the message argument.
        /// </summary>
        public static void PulseEvent(string eventName, float look, float listen, Vector3 point)
        {
            foreach (var i in EventActor.m_humans)
            {
                if (Check(point, i, look, listen))
                    i.SendMessage(eventName, point, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Repeats the actor-to-actor Check test inline so the extra argument can be forwarded;
        /// HumanStats sends OnKill with itself as that argument.
        /// </summary>
        public void PulseEvent(string eventName, float look, float listen, object param)
        {
            foreach (var i in EventActor.m_humans)
            {
                if (i == this) continue;

                if (Vector3.Distance(m_head.position, i.m_head.position) < i.m_listening * listen)
                {
                    i.SendMessage(eventName, param, SendMessageOptions.DontRequireReceiver);
                    continue;
                }
                if (Vector3.Distance(m_head.position, i.m_head.position) < i.m_looking * look && !Physics.Linecast(m_head.position, i.m_head.position, m_raycastMask))
                {
                    i.SendMessage(eventName, param, SendMessageOptions.DontRequireReceiver);
                    continue;
                }
            }
        }
    }
}
