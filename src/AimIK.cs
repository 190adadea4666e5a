/*
 * Bends a humanoid's chest and spine so a weapon barrel points at a world-space aim point, then
 * holds the left hand on a grip transform and turns the head toward the aim. All work runs in
 * OnAnimatorIK, split across animator layers 0, 1 and 2 and scaled by the animator's AimIK float,
 * so a value of zero turns it off. Target-matching messages switch it off while a matched move
 * plays.
 */
using UnityEngine;

public class AimIK : MonoBehaviour {
    Animator _anim;
    [HideInInspector]
    public bool m_active = true;
    public Vector3 m_aim;
    public Transform m_barrel;
    public Transform m_LHand;

    Transform _aimDir;

    void Awake() {
        _anim = GetComponent<Animator>();
        m_active = true;
        // Helper transform is attached to the Spine bone without keeping its world pose; layer 0
        // resets its rotation to the character's each frame.
        _aimDir = new GameObject("AimDir").transform;
        _aimDir.SetParent(_anim.GetBoneTransform(HumanBodyBones.Spine), false);
    }

    void OnStartMatching() {
        m_active = false;
    }

    void OnStopMatching() {
        m_active = true;
    }

    Quaternion AimBone(HumanBodyBones bone, float weight) {
        Transform boneTransform = _anim.GetBoneTransform(bone);
        // The barrel's current direction and the barrel-to-aim direction are both taken into the
        // bone's local space, so the correction can be composed onto localRotation.
        var aimDir = boneTransform.InverseTransformDirection(m_barrel.forward);
        var targetDir = boneTransform.InverseTransformDirection(m_aim - m_barrel.position);

        Quaternion aimTowards = Quaternion.FromToRotation(aimDir, targetDir);
        // FromToRotation gives the full turn onto the target and Lerp blends it in, so weight 0.5
        // applies half of it.
        aimTowards = Quaternion.Lerp(boneTransform.localRotation, boneTransform.localRotation * aimTowards, weight);
        _anim.SetBoneLocalRotation(bone, aimTowards);

        return aimTowards;
    }

    void OnAnimatorIK(int layer) {
        if (!m_active) return;

        if (m_barrel == null) return;
        float aimik = _anim.GetFloat("AimIK");
        if (aimik > 0.0f) {
            switch (layer) {
                case 0:
                    _aimDir.rotation = transform.rotation;
                    AimBone(HumanBodyBones.Chest, 0.5f * aimik);
                    break;

                case 1:
                    AimBone(HumanBodyBones.Spine, 1.0f * aimik);
                    break;

                case 2:
                    if(m_LHand != null) {
                        _anim.SetIKPosition(AvatarIKGoal.LeftHand, m_LHand.position);
                        _anim.SetIKRotation(AvatarIKGoal.LeftHand, m_LHand.rotation);
                        _anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, aimik);
                        _anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, aimik);
                    }
                    _anim.SetLookAtPosition(m_aim);
                    _anim.SetLookAtWeight(aimik);
                    break;
            }
        }
    }
}
