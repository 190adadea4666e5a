/*
 * Car seat interaction: an entering human gets this object's TargetList to match against and plays
 * the get-in animation, and a leaving human plays get-out. If another human already sits here,
 * entering becomes a theft: both animators get CarTheft, the occupant is ejected and an
 * OnBulletHit event is pulsed at the seat. SetAnimation swings the door along one Euler axis, and
 * PlaceHuman puts a human straight into the steering pose without the enter animation.
 */
using CharacterSystem;
using UnityEngine;

public class CarSeatEnter : InteractObj {
    public CarControl m_car;
    public Transform m_door;
    public int m_doorAxis;
    public Vector2 m_rotAngles;
    HumanControllerBase _human;

    public override void BeginInteraction(HumanControllerBase human) {
        TargetMatch match = human.GetComponent<TargetMatch>();
        match.m_target = GetComponent<TargetList>();

        Animator anim = human.GetComponent<Animator>();
        PointWanderingAI wander = human.GetComponent<PointWanderingAI>();
        if (wander) wander.enabled = false;

        if (_human != null && _human != human) {
            anim.SetBool("CarTheft", true);
            Animator oanim = _human.GetComponent<Animator>();
            oanim.SetBool("CarTheft", true);
            // EndInteraction clears _human, so the new human is stored only at the end of this
            // method.
            EndInteraction(_human);

            EventActor.PulseEvent("OnBulletHit", 30f, 5.0f, transform.position);

            oanim.transform.localRotation = Quaternion.identity;
        }
        else {
            anim.SetBool("CarTheft", false);
        }
        anim.SetBool("GetInCar", true);
        
        _human = human;
    }

    public override bool CanInteract(HumanControllerBase human)
    {
        return true;
    }

    public override void EndInteraction(HumanControllerBase human) {
        Animator anim = human.GetComponent<Animator>();
        anim.SetBool("GetOutCar", true);
        PointWanderingAI wander = human.GetComponent<PointWanderingAI>();
        if (wander) wander.enabled = true;

        _human = null;
    }


    public override void UniqueInput(HumanControllerBase human)
    {
        if (ETCInput.GetButtonDown("CarIn")) {
            BeginInteraction(human);
        }
        if (ETCInput.GetButtonDown("CarOut")) {
            EndInteraction(human);
        }
    }

    public override void SetAnimation(float time)
    {
        if (m_door) {
            Vector3 euler = m_door.localEulerAngles;
            // m_doorAxis indexes x, y or z (0 to 2); time 0 gives m_rotAngles.x and 1 gives
            // m_rotAngles.y, e.g. angles (0, 70) at time 0.5 give 35 degrees.
            euler[m_doorAxis] = Mathf.Lerp(m_rotAngles.x, m_rotAngles.y, time);
            m_door.localEulerAngles = euler;
        }
    }

    public void PlaceHuman(HumanControllerBase human) {
        human.SendMessage("DisableController");
        human.m_curInteraction = this;
        Animator oanim = human.GetComponent<Animator>();
        oanim.Play("Steering");
        // Rebind resets the animator's state, so Steering is requested again afterward.
        oanim.Rebind();
        oanim.Play("Steering");
        TargetMatch match = human.GetComponent<TargetMatch>();
        match.m_target = GetComponent<TargetList>();
        match.SendMessage("StopMatching", 1);

        human.transform.localPosition = Vector3.zero;
        human.transform.localRotation = Quaternion.identity;

        human.GetComponent<PointWanderingAI>().enabled = false;
        _human = human;
    }


    

}
