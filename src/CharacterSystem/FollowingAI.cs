/*
 * Makes a character follow a target through a NavMeshAgent: the destination tracks the target each
 * frame, the agent's desired velocity becomes the controller's move direction, and root-motion
 * displacement is fed back as agent velocity so the agent stays in step with the animated body.
 * Pressing P targets the SoldierController on HumanInput.m_singleton.
 */
using UnityEngine;
using CharacterSystem;

namespace CharacterSystem {
public class FollowingAI : MonoBehaviour {

    HumanControllerBase _human;
    NavMeshAgent _agent;
    Animator _anim;
    public HumanControllerBase m_target;
	float _offset;
    public float m_dist
    {
        get { return _agent.stoppingDistance; }
        set { _agent.stoppingDistance = value; }
    }

    void Awake() {
		_agent = GetComponent<NavMeshAgent>();
        _anim = GetComponent<Animator>();
        if (_anim) _anim.applyRootMotion = true;
	}
	
	void Start ()
    {
        _human = GetComponent(typeof(HumanControllerBase)) as HumanControllerBase;
	}

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.P)) {
            m_target = HumanInput.m_singleton.GetComponent<SoldierController>();
        }
        if (m_target != null) {
            _agent.destination = m_target.transform.position;
        }

        _human.move = (_agent.desiredVelocity / _agent.speed * 2.0f).normalized;
    }

    void OnAnimatorMove()
    {
        _agent.velocity = _anim.deltaPosition / Time.deltaTime;
        transform.rotation = transform.rotation * _anim.deltaRotation;
    }
}
}
