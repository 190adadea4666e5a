/*
 * Guard behaviour that switches between wandering with PointWanderingAI and attacking with
 * AttackingAI. Once a second a coroutine scans EventActor.m_humans for living enemies that pass
 * EventActor.Check with 30 and 5, attacks them, and calms down when the current target fails the
 * check with 40 and 5 or has no health left. In Inspector mode, being shot by someone not Friendly
 * also starts an attack if there is no target yet.
 */
using UnityEngine;
using System.Collections;
using CharacterSystem;

namespace CharacterSystem {
[RequireComponent(typeof(PointWanderingAI), typeof(SoldierController), typeof(AttackingAI))]
public class GuardianAI : MonoBehaviour {
    public enum GuardianMode { Inspector, Defender };

    PointWanderingAI _wander;
    AttackingAI _attack;
    FractionGO _frac;
    EventActor _evactor;


    public GuardianMode m_mode = GuardianMode.Inspector;
    Coroutine _checking;

	void Awake () {
        _wander = GetComponent<PointWanderingAI>();
        _attack = GetComponent<AttackingAI>();
        _frac = GetComponent<FractionGO>();
        _evactor = GetComponent<EventActor>();

        _wander.enabled = true;
        _attack.enabled = false;
	}

    void Shot(HumanStats who) {
        if (_attack.m_target == null && m_mode == GuardianMode.Inspector && _frac.RelationWith(who.GetComponent<FractionGO>()) != AllFractions.Relation.Friendly) {
            Attack(who);
        }
    }

    public void Attack(HumanStats who) {
        _attack.m_target = who._human;
        // Attack keeps a stopping distance of 5 from the target; CalmDown sets it back to 1.
        _attack.m_dist = 5.0f;
        _wander.enabled = false;
        _attack.enabled = true;
    }

    public void CalmDown() {
        _attack.m_dist = 1.0f;
        _wander.enabled = true;
        _attack.enabled = false;
        _attack.m_target = null;
    }

    IEnumerator Checking() {
        for (;;) {
            foreach (EventActor h in EventActor.m_humans) {
                // Every visible living enemy calls Attack, so the last one seen in the list becomes
                // the target.
                if (h != _evactor && _frac.RelationWith(h.GetComponent<FractionGO>()) == AllFractions.Relation.Enemy && EventActor.Check(_evactor, h, 30.0f, 5.0f) && h.GetComponent<HumanStats>().hp.m_value > 0.0f) {
                    Attack(h.GetComponent<HumanStats>());
                }
            }

            if (_attack.m_target != null) {
                if (EventActor.Check(_evactor, _attack.m_target.transform.GetComponent<EventActor>(), 40.0f, 5.0f) == false || _attack.m_targetStat.hp.m_value <= 0.0f) {
                    CalmDown();
                }
            }


            yield return new WaitForSeconds(1.0f);
        }
    }

	void Start () {
	}

    void OnEnable() {
        if (_wander == null) {
            // If the components have not been cached yet, Awake is run here so the coroutine finds
            // them.
            Awake();
        }

        _checking = StartCoroutine("Checking");
    }

    void OnDisable() {
        // Stopping through the stored handle ends the scan loop; enabling again starts a fresh
        // one.
        StopCoroutine(_checking);
    }
	
	void Update () {
	
	}
}
}
