/*
 * Feeds the Animator from m_move and m_aim each frame. It splits the move vector into forward and
 * sideways parts relative to the character's facing, and passes body and aim turn angles in
 * degrees. TargetMatch's OnStartMatching and OnStopMatching messages pause and resume this.
 */
using UnityEngine;

namespace CharacterSystem
{
    public class Movement : MonoBehaviour {
        [HideInInspector]
        public Animator m_anim;
        public Vector3 m_move;
        public Vector3 m_aim;
        [HideInInspector]
        public bool m_active = true;

        void Awake() 
        {
            m_anim = GetComponent<Animator>();
            m_active = true;
        }

        void OnStartMatching() { m_active = false; }
        void OnStopMatching() { m_active = true; }

        void Update() {
            if (m_active)
            {
                float move = m_move.magnitude;
                // The angle is used as radians: at π/2, Fd is 0 and Rt carries the whole move
                // length.
                float turn = DorvorixExtensions.AngleSigned(transform.forward, m_move, Vector3.up);
                float fd = move * Mathf.Cos(turn);
                float rt = move * Mathf.Sin(turn);
                m_anim.SetFloat("Fd", fd, 0.05f, Time.deltaTime);
                m_anim.SetFloat("Rt", rt, 0.05f, Time.deltaTime);
                m_anim.SetFloat("Speed", move, 0.2f, Time.deltaTime);
                float turnAim = Mathf.Rad2Deg * DorvorixExtensions.AngleSigned(transform.forward, m_aim - transform.position, Vector3.up);
                float turnBody = Mathf.Rad2Deg * turn;
                m_anim.SetFloat("Turn", turnBody, 0.15f, Time.deltaTime);
                m_anim.SetFloat("TurnAim", turnAim, 0.15f, Time.deltaTime);

            }
        }
    }
}
