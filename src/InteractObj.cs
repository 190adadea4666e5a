/*
 * Base for objects a human uses by standing in their trigger. Subclasses define starting, ending,
 * availability, per-frame input and animation progress.
 */
using UnityEngine;
using CharacterSystem;

public abstract class InteractObj : MonoBehaviour {
    public abstract void BeginInteraction(HumanControllerBase human);
    public abstract void EndInteraction(HumanControllerBase human);

    public abstract bool CanInteract(HumanControllerBase human);
    public abstract void UniqueInput(HumanControllerBase human);
    public abstract void SetAnimation(float time);

    /// <summary>
    /// Only objects tagged "Human" that have a HumanControllerBase count, and entering replaces any
    /// interaction the human already had.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Human")
        {
            var human = other.GetComponent<HumanControllerBase>();
            if (human)
            {
                human.m_curInteraction = this;
            }
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Human")
        {
            var human = other.GetComponent<HumanControllerBase>();
            if (human)
            {
                // Leaving clears the interaction only if this object still holds it.
                if (human.m_curInteraction == this) human.m_curInteraction = null;
            }
        }
    }
}
