/*
 * A spinning pickup that adds m_money to Shop.money and destroys itself when a collider tagged
 * Human with a HumanInput enters its trigger.
 */
using UnityEngine;
using CharacterSystem;
public class MoneyDrop : MonoBehaviour {
    public int m_money;

    private void OnTriggerEnter(Collider other) {
        if (other.tag == "Human")
        {
            var c = other.GetComponent<HumanInput>();
            if (c != null)
            {
                Shop.money += m_money;
                Destroy(gameObject);
            }
        }
    }

    private void Update() {
        transform.Rotate(new Vector3(0, Time.deltaTime*60, 0), Space.World);
    }
}
