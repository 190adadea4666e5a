/*
 * Makes a character wander across a named PointSet: it walks toward the current point while _path
 * queues the next one, and on arrival picks a random neighbour, advances the queue and sets an
 * offset destination. A random offset in [-1, 1], drawn on each enable, is passed to
 * GetOffsetedAim. Root-motion displacement is fed back as agent velocity, and the agent's desired
 * velocity becomes the controller's move input.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CharacterSystem {
public class PointWanderingAI : MonoBehaviour {

    [SerializeField]
    string _pointsetname = "HumanWander";
    /// <summary>
    /// A negative layer searches points on any layer; zero or above limits the nearest and adjacent
    /// lookups to that layer.
    /// </summary>
    public int m_pointLayer = -1;

    HumanControllerBase _human;
    NavMeshAgent _agent;
    Animator _anim;
    PointSet _wanderpoints;
    PointSet.Point _curpoint;
    public LinkedList<PointSet.Point> _path;
    float _offset;
    bool _LookAtNextPoint;

    [SerializeField]
    bool _updatePosition = true;
    [SerializeField]
    bool _updateRotation = true;
    [SerializeField]
    bool _normalizedMove = true;
    [SerializeField]
    float _moveMultiplier = 2.0f;

    void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _anim = GetComponent<Animator>();
        if (_anim) _anim.applyRootMotion = true;
        _path = new LinkedList<PointSet.Point>();
        _agent.updatePosition = _updatePosition;
        _agent.updateRotation = _updateRotation;
    }

    void Start()
    {
        _human = GetComponent(typeof(HumanControllerBase)) as HumanControllerBase;
        _wanderpoints = PointSet.GetPointSet(_pointsetname);
        // The point set is only looked up here, so the first OnEnable had nothing to path over and
        // is repeated.
        OnEnable();
    }

    void OnEnable()
    {

        if (_wanderpoints)
        {
            if (_path == null)
            {
                _path = new LinkedList<PointSet.Point>();
            }
            else
            {
                _path.Clear();
            }
            _offset = Random.Range(-1.0f, 1.0f);
            _curpoint = m_pointLayer < 0 ? _wanderpoints.GetNearestPoint(transform.position) : _wanderpoints.GetNearestPoint(transform.position, m_pointLayer);
            // The path starts with one random neighbour of the nearest point, and the destination
            // is the current point offset toward that neighbour.
            _path.AddLast(m_pointLayer < 0 ? _curpoint.GetRandomAdjacentPoint(_curpoint) : _curpoint.GetRandomAdjacentPoint(_curpoint, m_pointLayer));
            _agent.stoppingDistance = 0.5f;
            if (_agent.enabled) _agent.destination = _curpoint.GetOffsetedAim(transform.position, _path.First.Value.m_pos, _offset);

            // Set by OnTrafficSpawn, so a freshly spawned character faces its first target once
            // before the flag clears.
            if (_LookAtNextPoint) {
                transform.LookAt(_path.First.Value.m_pos);
                _LookAtNextPoint = false;
            }
        }
        if (_human != null) {
            _human.state = "CivilWander";
        }
    }

    void OnTrafficSpawn() {
        _LookAtNextPoint = true;
    }

    void Update()
    {
            _human.aim = _curpoint.m_pos;

            // Arrival counts within stopping distance plus agent radius, e.g. 0.5 plus a radius of
            // 0.5 gives 1 unit.
            if (Vector3.Distance(transform.position, _agent.destination) <= _agent.stoppingDistance + _agent.radius) {
                PointSet.Point lastpoint = _curpoint;
                // Appending before removing keeps one queued point: with path [A], B is added, A
                // becomes _curpoint and the path is [B], which is the point the new destination is
                // offset toward.
                _path.AddLast(m_pointLayer < 0 ? _path.Last.Value.GetRandomAdjacentPoint(_curpoint) : _path.Last.Value.GetRandomAdjacentPoint(_curpoint, m_pointLayer));
                _curpoint = _path.First.Value;
                _path.RemoveFirst();

                _agent.destination = _curpoint.GetOffsetedAim(lastpoint.m_pos, _path.First.Value.m_pos, _offset);
            }

        
        
            if (_normalizedMove)
                _human.move = (_agent.desiredVelocity / _agent.speed * _moveMultiplier).normalized;
            else
                _human.move = _agent.desiredVelocity / _agent.speed * _moveMultiplier;
            Debug.DrawLine(transform.position, _agent.destination, Color.yellow);

        Debug.DrawRay(transform.position, _human.move, new Color(1.0f, 0.5f, 0));
    }

    void OnAnimatorMove()
    {
            _agent.velocity = _anim.deltaPosition / Time.deltaTime;
            transform.rotation = transform.rotation * _anim.deltaRotation;
    }
}
}
