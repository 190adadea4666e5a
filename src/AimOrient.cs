/*
 * Animator state behaviour that turns the character on the ground plane toward the AimIK aim point
 * while the state runs, at up to 360 degrees per second scaled by a weight parameter. While the
 * named leave transition plays, the facing blends toward the movement direction by the
 * transition's progress.
 */
using UnityEngine;

public class AimOrient : StateMachineBehaviour {
    public string m_param;
    public string m_leave_transition;
    public bool m_moveorient_on_leave;

    AimIK _aimik;
    CharacterSystem.Movement _mov;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _aimik = animator.GetComponent<AimIK>();
        _mov = animator.GetComponent<CharacterSystem.Movement>();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        float weight = 1.0f;
        // An empty parameter name keeps full weight; a weight at or below 0.1 leaves the rotation
        // alone.
        if (m_param != string.Empty) weight = animator.GetFloat(m_param);
        if (weight > 0.1f) {
            Vector3 dir = _aimik.m_aim - animator.transform.position;

            if (m_moveorient_on_leave) {
                var info = animator.GetAnimatorTransitionInfo(layerIndex);
                if (info.IsUserName(m_leave_transition)) {
                    dir = Vector3.Lerp(dir, _mov.m_move.normalized, info.normalizedTime);
                }
            }

            dir = Vector3.ProjectOnPlane(dir, Vector3.up);
            animator.transform.rotation = Quaternion.RotateTowards(animator.transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 360.0f * weight);
        }
    }
}
