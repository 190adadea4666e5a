/*
 * Blends a character's transform onto a sequence of targets during an animation. StartMatching
 * records the starting pose and sends OnStartMatching. OnAnimatorIK then moves the position and
 * rotation from that pose toward the current target by the Animator's MatchTarget float.
 * SwitchTarget starts again from the current pose toward the next target. StopMatching parents the
 * character to a target or detaches it, then sends OnStopMatching.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class TargetMatch : MonoBehaviour
{
    public TargetList m_target;
    public int m_ikLayer;
    Animator _anim;
    bool _isMatching;
    Vector3 _startPos;
    Quaternion _startRot;
    int _ctarget;

    void Awake() { _anim = GetComponent<Animator>(); }

    void EnableController()
    {
        GetComponent<CharacterController>().enabled = true;
        NavMeshObstacle nav = GetComponent<NavMeshObstacle>();
        if(nav != null)
            nav.enabled = true;
        var agent = GetComponent<NavMeshAgent>();
        if(agent != null)
            agent.enabled = true;
    }

    void EnablePlayerControl()
    {
    }

    void DisableController()
    {
        GetComponent<CharacterController>().enabled = false;
        var agent = GetComponent<NavMeshAgent>();
        NavMeshObstacle nav = GetComponent<NavMeshObstacle>();
        if (nav != null)
            nav.enabled = false;
        if (agent != null)
            agent.enabled = false;
    }

    void DetachToWorld()
    {
        // Keeps the world pose so the character stays where it is, then re-enables the movement
        // components.
        transform.SetParent(null,true);
        EnableController();
    }
    void StartMatching(int startTarget)
    {
        _startPos = transform.position;
        _startRot = transform.rotation;
        _isMatching = true;
        _ctarget = startTarget;
        SendMessage("OnStartMatching", SendMessageOptions.DontRequireReceiver);
    }
    void SwitchTarget(int offset)
    {
        _startPos = transform.position;
        _startRot = transform.rotation;

        _ctarget += offset;
        // Stepping one past the last target ends matching attached to the last one: with 3
        // targets, reaching 3 stops at index 2.
        if (_ctarget == m_target.m_targets.Length)
            StopMatching(_ctarget - 1);
    }
    void StopMatching(int index)
    {
        _isMatching = false;
        // Inside the range the character snaps to the target's origin; any other index unparents
        // it.
        if (index >= 0 && index < m_target.m_targets.Length)
        {
            transform.SetParent(m_target[index], false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            transform.SetParent(null);
        }

        SendMessage("OnStopMatching", SendMessageOptions.DontRequireReceiver);
    }

    void OnAnimatorIK(int layer)
    {
        if (_isMatching && layer == m_ikLayer)
        {
            // MatchTarget 0.5 places the character halfway between the start pose and the target.
            float animTime = _anim.GetFloat("MatchTarget");
            _anim.transform.position = Vector3.Lerp(_startPos, m_target[_ctarget].position, animTime);
            _anim.transform.rotation = Quaternion.Lerp(_startRot, m_target[_ctarget].rotation, animTime);
            // When a curve name is set, its value also drives the target object's animation.
            if(m_target.m_animPlayer != null && m_target.m_animCurve != string.Empty)
                m_target.m_animPlayer.SetAnimation(_anim.GetFloat(m_target.m_animCurve));
        }
    }
}
