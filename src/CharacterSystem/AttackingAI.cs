/*
 * Drives a SoldierController toward a target with a NavMeshAgent, aims at the target's chest bone
 * and fires when a raycast along the barrel hits the target's hierarchy. The agent only plans:
 * Update turns its desired velocity into the controller's move input, and OnAnimatorMove feeds
 * root-motion displacement back as the agent's velocity. Enabling it switches the soldier to
 * RangedCombat.
 */
using UnityEngine;
using CharacterSystem;

namespace CharacterSystem {
public class AttackingAI : MonoBehaviour {

    SoldierController _human;
    NavMeshAgent _agent;
    Animator _anim;
    public HumanStats m_targetStat;
    public HumanControllerBase m_target {
        get { return _target; }
        set { 
            // Setting the target also caches its HumanStats; a null target leaves the old stats in
            // place.
            _target = value;
            if (_target != null) {
                m_targetStat = _target.GetComponent<HumanStats>();
            }
        }
    }
    public float m_dist {
        get { return _agent.stoppingDistance; }
        set { _agent.stoppingDistance = value; }
    }

    HumanControllerBase _target;
    Transform _aimbone;
	float _offset;

    void Awake() {
		_agent = GetComponent<NavMeshAgent>();
        _anim = GetComponent<Animator>();
        if (_anim) _anim.applyRootMotion = true;
	}
	
	void Start ()
    {
        _human = GetComponent<SoldierController>();
        // Unity runs OnEnable before Start, when _human is still null and nothing happens, so it
        // is repeated here.
        OnEnable();
	}

    void OnEnable() {
        if (_human != null) {
            _human.state = "RangedCombat";
            if (_target != null) _aimbone = _target.transform.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Chest);
        }
    }

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.P)) {
            m_target = HumanInput.m_singleton.GetComponent<SoldierController>();
            _aimbone = m_target.transform.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Chest);
        }
        if (_target != null && _agent.enabled) {
            _agent.destination = _target.transform.position;
        }

        // Dividing desired velocity by agent speed and doubling before normalizing gives a unit
        // direction; a zero velocity stays zero.
        _human.move = (_agent.desiredVelocity / _agent.speed * 2.0f).normalized;
        if (_aimbone != null && _human.weapon != null) {
            _human.aim = _aimbone.position;

            RaycastHit hit;
            if (Physics.Raycast(_human.weapon.m_barrel.position, _human.weapon.m_barrel.forward, out hit, Mathf.Infinity, _human.weapon.m_info.rc_mask)) {
                Color col = Color.gray;

                if (hit.transform.root == _target.transform) {
                    _human.Shoot();
                    col = Color.red;
                }

                Debug.DrawLine(_human.weapon.m_barrel.position, hit.point, col);
            }
        }
    }

    void OnAnimatorMove()
    {
        _agent.velocity = _anim.deltaPosition / Time.deltaTime;
        transform.rotation = transform.rotation * _anim.deltaRotation;
    }
}
}
