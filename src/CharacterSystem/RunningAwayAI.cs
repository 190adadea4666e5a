/*
 * Sends a character fleeing to a point of the HumanWander set chosen away from a threat position.
 * Setting runFrom, enabling, or an OnStopMatching message recomputes the destination; Update keeps
 * the agent aimed at it and turns the agent's desired velocity into move input, while root motion
 * drives the agent's velocity.
 */
using UnityEngine;
using CharacterSystem;

namespace CharacterSystem {
public class RunningAwayAI : MonoBehaviour {

    HumanControllerBase _human;
    NavMeshAgent _agent;
    Animator _anim;
    PointSet _pset;
    Vector3 _runDir;
    Vector3 _runTo;
    Vector3 _runFrom;
    float _offset;
    public Vector3 runFrom
    {
        get { return _runFrom; }
        set
        {
            _runFrom = value; 
            SetDestination();
        }
    }
    public float m_dist
    {
        get { return _agent.stoppingDistance; }
        set { _agent.stoppingDistance = value; }
    }

    void Awake() {
		_agent = GetComponent<NavMeshAgent>();
        _anim = GetComponent<Animator>();
        _pset = PointSet.GetPointSet("HumanWander");
        if (_anim) _anim.applyRootMotion = true;
        _human = GetComponent(typeof(HumanControllerBase)) as HumanControllerBase;
    }

    void OnStopMatching()
    {
        SetDestination();
    }

    void SetDestination() {
        float dist = float.MinValue;
        PointSet.Point best = new PointSet.Point();
        foreach (var p in _pset.m_points) {
            // The score is the distance to the point minus the angle in degrees between the way to
            // the point and the way away from the threat, e.g. a point 50 away at 30 degrees
            // scores 20, so distant points in the escape direction win.
            float curdist = Vector3.Distance(p.m_pos, transform.position) - Vector3.Angle(p.m_pos - transform.position, transform.position - _runFrom);
            // Starting from the lowest possible score, the best-scoring point is always chosen,
            // even when every score is negative.
            if (curdist >= dist) {
                dist = curdist;
                best = p;
            }
        }
        _runTo = best.m_pos;
        if (_agent.enabled) _agent.destination = _runTo;
    }

    void OnEnable()
    {
        if (_human == null) {
            Awake();
        }

        _runDir = (transform.position - _runFrom) * 10.0f;
        SetDestination();
    }

    void Update()
    {
        if (_agent.enabled) _agent.destination = _runTo;

        _human.move = (_agent.desiredVelocity / _agent.speed * 2.0f).normalized;
    }

    void OnAnimatorMove()
    {
        _agent.velocity = _anim.deltaPosition / Time.deltaTime;
        transform.rotation = transform.rotation * _anim.deltaRotation;
    }
}
}
