/*
 * Holds a character's health and carried money and handles its death. Damage arrives as a
 * Projectile.Info, lowers hp and calls Death when hp first reaches zero; a fast enough body
 * hitting the character also calls Death. Death announces OnKill to nearby actors, plays a random
 * death animation, drops every item and the money as dollar pickups, and disables movement and
 * input components.
 */
using UnityEngine;

namespace CharacterSystem
{
    [System.Serializable]
    public class Stat{
        public float m_value;
        public float m_maxvalue;
        [HideInInspector]
        public float m_normalized{
            get { return m_value / m_maxvalue; }
            set { m_value = m_maxvalue * value; }
        }
    }

    public class HumanStats : MonoBehaviour {
        public Stat hp;
        public int m_money;

        [HideInInspector]
        public HumanControllerBase _human;
        Animator _anim;
        void Damage(Projectile.Info hitInfo)
        {
            // Hits after death are ignored, so damage cannot run Death twice.
            if (hp.m_value <= 0.0f) return;
            hp.m_value -= hitInfo.damage;
            if (hp.m_value <= 0.0f)
                Death();
        }

        void OnTrafficSpawn() {
            // Integer Random.Range excludes the upper bound, giving 100 to 499.
            m_money = Random.Range(100, 500);
        }

        void Death()
        {
            // Anyone within 5 units hears the kill, and anyone within 20 units with a clear line
            // sees it.
            GetComponent<EventActor>().PulseEvent("OnKill", 20.0f, 5.0f, this);
            _human.state = "CivilWander";
            _anim.SetInteger("DeathType", Random.Range(0, 2));
            _anim.SetTrigger("Death");
            hp.m_value = 0.0f;
            _human.m_items.ForEach((item) =>
            {
                item.Drop(_human);
            });
            _human.m_items.Clear();
            // One 100-unit pickup is dropped per rounded hundred: 349 gives 3 pickups, 300 in
            // total.
            int moneyDrop = Mathf.RoundToInt(m_money / 100.0f);
            for(int i = 0; i < moneyDrop; i++)
            {
                GameObject prop = Instantiate(PrefabManager.singleton["Other"]["Dollar"].m_prefab, transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 0.3f, Random.Range(-0.5f, 0.5f)), Quaternion.identity) as GameObject;
                MoneyDrop md = prop.GetComponent<MoneyDrop>();
                md.m_money = 100;
            }
            GetComponent<CharacterController>().enabled = false;
            GetComponent<HumanControllerBase>().enabled = false;
            var nav = GetComponent<NavMeshAgent>();
            if (nav != null) nav.enabled = false;
            this.enabled = false;
            var input = GetComponent<HumanInput>();
            if (input != null) input.enabled = false;
        }

        void Start() 
        {
            // Death uses these references, so it relies on Start having run first.
            _human = (HumanControllerBase)GetComponent(typeof(HumanControllerBase));
            _anim = GetComponent<Animator>();
        }

        /// <summary>
        /// The hit counts only on layer 11. The dot product is the root body's velocity along the
        /// line from that body to this character; above 1.5, moving toward it, it kills a living
        /// character. The root must have a Rigidbody.
        /// </summary>
        void OnCollisionEnter(Collision col)
        {
            if (col.collider.gameObject.layer == 11)
            {
                float dot = Vector3.Dot((transform.position - col.transform.root.position).normalized, col.transform.root.GetComponent<Rigidbody>().velocity);
                if (dot > 1.5f && hp.m_value > 0.0f)
                    Death();
            }
        }
    }
}
