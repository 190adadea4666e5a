/*
 * A weapon that is both an inventory item and a ground pickup. Shoot fires a Projectile from
 * m_barrel when the cooldown m_cload has run out and the magazine has rounds, and Update counts
 * the cooldown down. A dropped weapon spins inside a sphere trigger. A Human touching it is passed
 * the weapon through HumanControllerBase.AddItem, and OnTake and OnRelease equip and unequip it
 * through SoldierController.
 */
using UnityEngine;


using CharacterSystem;
public class Weapon : MonoBehaviour, iInventoryItem {
    public Projectile.Info m_info;
    public GameObject m_bulletPrefab;
    public Transform m_barrel;
    public Transform m_LHand;
    public Sprite m_icon;
    public string m_name;
    public int m_animType;
    public int m_clipsize;

    [HideInInspector]
    public int m_ammos;
    public int m_clips;
    public float m_load;
    

    [HideInInspector]
    public float m_cload;
    public float m_spread;
    private Animation _anim;
    private AudioSource _audioSource;
    private AudioClip _shotClip;
    

    /// <summary>
    /// Rounds in the magazine over total rounds in spare clips. For example, 7 rounds with
    /// m_clipsize 30 and 2 clips reads 7/60.
    /// </summary>
    public string AmmoCount { get { return m_ammos + "/" + m_clipsize * m_clips; } }

    private Vector3 _localpos;
    private Quaternion _localrot;
    
    
    private void Awake() {
        _localpos = transform.localPosition;
        _localrot = transform.localRotation;
        // Starts with a full magazine. The local pose saved above is restored when the weapon is
        // attached to a hand.
        m_ammos = m_clipsize;
    }
    private void Start() {
        _anim = GetComponent<Animation>();
        _audioSource = GetComponent<AudioSource>();
        // An AudioSource is required, since its clip is read here. An Animation is optional.
        _shotClip = _audioSource.clip;
    }
    
    public ShootResult Shoot(HumanStats from) {
        if (m_cload > 0)
            return ShootResult.NotLoaded;
        if (m_ammos  <= 0)
            return ShootResult.NoAmmo;
        if (_anim)
            _anim.Play();

        AudioSource.PlayClipAtPoint(_shotClip, m_barrel.position);
        var go = Instantiate(m_bulletPrefab, m_barrel.position, m_barrel.rotation) as GameObject;
        var bullet = go.GetComponent<Projectile>();
        // The next shot waits m_load seconds, so a value of 0.2 allows about five shots a second.
        m_cload = m_load;
        m_ammos--;
        m_info.from = from;
        // Info is a struct, so the bullet gets its own copy carrying the shooter. m_info.from also
        // keeps that shooter.
        bullet.info = m_info;
        bullet.transform.Spread(m_spread);
        return ShootResult.Done;
    }

    public enum ShootResult {
        Done = 0,
        NotLoaded = 1,
        NoAmmo = 2
    }

    private void Update() {
        // Once m_cload reaches zero or below, it is pinned to 0 on the next frame.
        if (m_cload > 0)
            m_cload -= Time.deltaTime;
        else
            m_cload = 0;

        if(_rotation)
            transform.Rotate(new Vector3(0, Time.deltaTime*60, 0), Space.World);
    }

    private bool _rotation = false;
    private SphereCollider _trigger;

    private void OnTriggerEnter(Collider other) {
        if (other.transform.root.tag == "Human")
        {
            var c = other.transform.root.GetComponent<HumanInput>();
            if (c != null)
            {
                HumanControllerBase human = c.GetComponent<HumanControllerBase>();
                human.AddItem(this);
            }
        }
    }


    public void OnTake(HumanControllerBase human) {
        if (_anim)
            _anim.Rewind();
        _rotation = false;
        if (_trigger != null)
            Destroy(_trigger);

        gameObject.SetActive(true);
        human.GetComponent<Animator>().SetInteger("WeaponType", m_animType);
        var controller = human.GetComponent<SoldierController>();
        controller.weapon = this;
        
    }

    public void OnRelease(HumanControllerBase human) {
        if (_anim)
            _anim.Rewind();
        var controller = human.GetComponent<SoldierController>();
        if (controller.weapon == this) controller.weapon = null;
        gameObject.SetActive(false);
    }

    public void Drop(HumanControllerBase human) {
        if (_anim)
            _anim.Rewind();
       

        transform.SetParent(null, true);
        gameObject.SetActive(true);
        transform.position = human.transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 0.7f, Random.Range(-0.5f, 0.5f));
        _rotation = true;
        transform.rotation = Quaternion.identity;
        // The trigger lets the dropped weapon be picked up again. OnTake destroys it.
        _trigger = gameObject.AddComponent<SphereCollider>();
        _trigger.isTrigger = true;
        _trigger.radius = 0.5f;
    }

    public void AddItem(HumanControllerBase human) {
        bool merged = false;
        human.m_items.ForEach((item) => {
            // This is an exact type match, so subclasses are not merged. A carried weapon with the
            // same m_name takes all the spare clips, and this one stays where it is, outside the
            // inventory.
            if(item.GetType() == typeof(Weapon))
            {
                Weapon e = item as Weapon;
                if(e.m_name == m_name)
                {
                    e.m_clips += m_clips;
                    m_clips = 0;
                    merged = true;
                }
            }
        });

        if(merged)
        {
            return;
        }

        human.m_items.Add(this);
        
        transform.SetParent(human.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.RightHand), false);
        transform.localPosition = _localpos;
        transform.localRotation = _localrot;
    }
}
