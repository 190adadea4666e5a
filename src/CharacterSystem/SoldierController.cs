/*
 * Controller for an armed human with CivilWander and RangedCombat states: entering combat takes
 * out the weapon item and sets the animator's Attack flag, and leaving puts it away. The equipped
 * weapon is parented to the right-hand bone and hands its barrel and left-hand grip to AimIK.
 * Shoot fires only when the AimIK blend is full, pulsing a Shot event on success and reloading on
 * an empty clip. Player input toggles combat with E, fires on Fire, and drops back to wandering
 * after more than five seconds without either.
 */
using CharacterSystem;
using UnityEngine;

namespace CharacterSystem {
public class SoldierController : HumanControllerBase {
    [HideInInspector] public Movement m_mov;
    [HideInInspector] public AimIK m_aimik;
    [HideInInspector] public HumanStats m_stats;
    public string m_spawnWithWpn = string.Empty;
    int m_weaponItem = 0;
    /// <summary>
    /// Changing the weapon item also takes it out at once while an item is held, that is when
    /// m_currentItem is 0 or above.
    /// </summary>
    public int weaponItem { get { return m_weaponItem; } set {
        m_weaponItem = value;
        if(m_currentItem >= 0) TakeItem(value);
    } }

    Weapon m_weapon = null;
    public Weapon weapon { get { return m_weapon; } set {
        RecalculateWeapon(value);
    } }

    void RecalculateWeapon(Weapon wpn) {
        m_weapon = wpn;
        // A null weapon is stored but leaves AimIK's barrel and grip and the WeaponType parameter
        // as they were.
        if (wpn == null) return;
        m_aimik.m_barrel = wpn.m_barrel;
        wpn.transform.SetParent(_anim.GetBoneTransform(HumanBodyBones.RightHand), false);
        m_aimik.m_LHand = wpn.m_LHand;
        _anim.SetInteger("WeaponType", wpn.m_animType);
    }

    Animator _anim;
    EventActor _event;
    float _timeFromStateSwitch;
    float _timeFromShoot;

	// Use this for initialization
	void Awake() {
        m_mov = GetComponent<Movement>();
        m_aimik = GetComponent<AimIK>();
        m_stats = GetComponent<HumanStats>();
        _anim = GetComponent<Animator>();
        _event = GetComponent<EventActor>();
        // A named weapon is created from the Weapons prefab set, equipped and added as an item.
        if (m_spawnWithWpn != string.Empty) {
            weapon = (Instantiate(PrefabManager.singleton["Weapons"][m_spawnWithWpn].m_prefab) as GameObject).GetComponent<Weapon>();
            AddItem(weapon);
        }
	}
	
	// Use this for initialization
	void Start () {
        state = "CivilWander";
	}

    void Update()
    {
        switch (m_state)
        {
            case "CivilWander":
                break;

            case "RangedCombat": 
                break;
        }

        _timeFromStateSwitch += Time.deltaTime;
    }

    public void FillAmmo() {
        if (m_weapon != null) {
            m_weapon.m_ammos = m_weapon.m_clipsize;
            weapon.m_clips--;
        }
    }

    public void Reload() {
        if (weapon.m_clips > 0) _anim.SetBool("Reload", true);
    }

    public void Shoot() {
        // AimIK must be fully blended in (1 or above), so shots only go out once the aim pose is
        // complete.
        if (_anim.GetFloat("AimIK") >= 1.0f)
        {
            switch (m_weapon.Shoot(m_stats))
            {
                case Weapon.ShootResult.Done:
                    _anim.SetTrigger("Shoot");
                    _event.PulseEvent("Shot", 30f, 10.0f, m_stats);
                    break;
                case Weapon.ShootResult.NoAmmo:
                    Reload();
                    break;
            }
        }
    }

    void OnEnable()
    {
        m_aimik.enabled = true;
        m_mov.enabled = true;
    }

    void OnDisable()
    {
        m_aimik.enabled = false;
        m_mov.enabled = false;
    }

    public override void SetState(string state)
    {
        AIStateChangeInfo info;
        info.m_from = m_state;
        info.m_to = state;

        switch (state)
        {
            case "CivilWander":
                // Wandering passes -1 to TakeItem where combat passes the weapon item.
                TakeItem(-1);
                m_mov.m_anim.SetBool("Attack", false);
                m_state = state;

                _timeFromStateSwitch = 0.0f;

                SendMessage("OnAIStateChanged", info, SendMessageOptions.DontRequireReceiver);
                break;

            case "RangedCombat":
                TakeItem(weaponItem);
                m_mov.m_anim.SetBool("Attack", true);
                m_state = state;

                _timeFromStateSwitch = 0.0f;

                SendMessage("OnAIStateChanged", info, SendMessageOptions.DontRequireReceiver);
                break;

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
            // Wandering scales the move to 0.4 of the input, as in CivilController.
            if (m_state == "CivilWander") m_mov.m_move = value * 0.4f;
            else m_mov.m_move = value; 
        }
    }

    public override Vector3 aim {
        // Aim is read from AimIK but written to both Movement and AimIK, keeping the two equal.
        get { return m_aimik.m_aim;  }
        set {
            m_mov.m_aim = value;
            m_aimik.m_aim = value;
        }
    }

    public override void UniqueInput() {
        if (Input.GetKeyDown(KeyCode.E)) {
            // E toggles combat and restarts the idle timer.
            SetState(state == "RangedCombat" ? "CivilWander" : "RangedCombat");
            _timeFromShoot = 0.0f;
        }
        if (ETCInput.GetButton("Fire")) {
            if (state == "RangedCombat") Shoot();
            else state = "RangedCombat";
            _timeFromShoot = 0.0f;
        }
        if (state == "RangedCombat") {
            _timeFromShoot += Time.deltaTime;
            // The timer grows only while in combat and resets on E or Fire, so more than 5 seconds
            // without either puts the weapon away.
            if (_timeFromShoot > 5.0f) state = "CivilWander";
        }
    }
}
}
