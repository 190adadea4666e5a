using UnityEngine;

using CharacterSystem;
public class Projectile : MonoBehaviour {
    public Info info;
    public GameObject hit_effect;
    public float destroy_time;
    private Ray ray;
    private RaycastHit rhit;
    private void Start() {
    }

    /// <summary>
    /// Casts a ray as long as this frame's travel before moving, so a fast bullet cannot jump
    /// through a thin collider. At speed 300 and 60 frames per second that is 5 units per frame.
    /// </summary>
    private void Update() {

        ray.origin = transform.position;
        ray.direction = transform.forward;

        if (Physics.Raycast(ray, out rhit, info.speed*Time.deltaTime, info.rc_mask))
        {

            // Damage goes both to the hit collider and to its root, so a receiver on either gets
            // the hit; a collider on the root itself gets it once.
            rhit.collider.gameObject.SendMessage("Damage", info, SendMessageOptions.DontRequireReceiver);
            if (rhit.transform.root.gameObject != rhit.collider.gameObject)
                rhit.transform.root.SendMessage("Damage", info, SendMessageOptions.DontRequireReceiver);

            EventActor.PulseEvent("OnBulletHit", 15, 5, rhit.point);

            if (hit_effect)
                Destroy(Instantiate(hit_effect, rhit.point, Quaternion.LookRotation(rhit.normal)), destroy_time);

            Destroy(gameObject);
        }
        else
        {
            transform.position += transform.forward*info.speed*Time.deltaTime;
        }
    }

    [System.Serializable]
    public struct Info {
        public float speed;
        public float damage;
        public float mass;
        public LayerMask rc_mask;

        [HideInInspector] public HumanStats from;
    }
}
