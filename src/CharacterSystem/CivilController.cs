/*
 * State controller for a civilian with two states, CivilWander and RunAway, which enable
 * PointWanderingAI or RunningAwayAI in turn. Shot, OnKill and OnBulletHit messages set the flee
 * origin on RunningAwayAI and switch to RunAway; after more than ten seconds in RunAway, Update
 * returns to wandering. Move and aim pass through to the Movement component, with wandering moves
 * scaled down.
 */
using CharacterSystem;
using UnityEngine;


namespace CharacterSystem {
public class CivilController : HumanControllerBase {
    [HideInInspector] public Movement m_mov;
    float _timeFromStateSwitch;
    PointWanderingAI _wander;
    RunningAwayAI _runAway;


    void Awake() {
        m_mov = GetComponent<Movement>();
        _wander = GetComponent<PointWanderingAI>();
        _runAway = GetComponent<RunningAwayAI>();
    }

	// Use this for initialization
	void Start () {
        // Writes the field directly, bypassing SetState, so no components are switched and no
        // OnAIStateChanged is sent.
        m_state = "CivilWander";
	}


    // Update is called once per frame
    void Update()
    {

        switch (m_state)
        {
            case "CivilWander":
                break;

            case "RunAway":
                if (_timeFromStateSwitch > 10.0f)
                {
                    state = "CivilWander";
                }
                break;
        }

        // The timer counts from the last accepted SetState, which resets it to zero.
        _timeFromStateSwitch += Time.deltaTime;
    }

    void Shot(HumanStats who)
    {
        GetComponent<RunningAwayAI>().runFrom = who._human.transform.position;
        state = "RunAway";
    }

    void OnKill(HumanStats who)
    {
        GetComponent<RunningAwayAI>().runFrom = who._human.transform.position;
        state = "RunAway";
    }

    void OnBulletHit(Vector3 where)
    {
        GetComponent<RunningAwayAI>().runFrom = where;
        state = "RunAway";
    }

    void OnEnable()
    {
        m_mov.enabled = true;
    }

    void OnDisable()
    {
        m_mov.enabled = false;
    }

    public override void SetState(string state)
    {
        AIStateChangeInfo info;
        info.m_from = m_state;
        info.m_to = state;

        switch (state) {
            case "CivilWander":
                _runAway.enabled = false;
                _wander.enabled = true;
                m_state = state;

                _timeFromStateSwitch = 0.0f;

                SendMessage("OnAIStateChanged", info, SendMessageOptions.DontRequireReceiver);
                break;

            case "RunAway":
                _wander.enabled = false;
                _runAway.enabled = true;
                // When the interaction is a car seat, the car is marked Empty before the
                // interaction ends.
                if (m_curInteraction != null) {
                    if(m_curInteraction.GetType() == typeof(CarSeatEnter)) (m_curInteraction as CarSeatEnter).m_car.SetControlState(CarControl.ControlState.Empty);
                    m_curInteraction.EndInteraction(this);
                }
                m_state = state;

                _timeFromStateSwitch = 0.0f;

                SendMessage("OnAIStateChanged", info, SendMessageOptions.DontRequireReceiver);
                break;

            // An unknown state name is logged and leaves m_state and the timer unchanged.
            default:
                Debug.LogWarning(gameObject.name + " cannot do " + state);
                break;
        }
    }

    public override Vector3 move {
        get {
            return m_mov.m_move;
        }
        set {
            // Wandering moves at 0.4 of the input, e.g. a unit vector becomes length 0.4.
            if (m_state == "CivilWander") m_mov.m_move = value * 0.4f;
            else m_mov.m_move = value; 
        }
    }
    public override Vector3 aim
    {
        get
        {
            return m_mov.m_aim;
        }
        set
        {
            m_mov.m_aim = value;
        }
    }

    public override void UniqueInput()
    {
    }

}
}
