/*
 * Animator state behaviour that, on leaving its state, writes each inspector-configured bool and
 * then each float into the Animator by parameter name.
 */
using UnityEngine;

public class ParameterSetter : StateMachineBehaviour {

    [System.Serializable]
    public struct BoolValue
    {
        public string name;
        public bool   value;
    }
    [System.Serializable]
    public struct FloatValue
    {
        public string name;
        public float  value;
    }

    public BoolValue[]  bools;
    public FloatValue[] floats;

    /// <summary>
    /// Runs on each exit of the state. If a name appears twice in an array, the later entry wins
    /// because it is written last.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var boolvalue in bools)
        {
            animator.SetBool(boolvalue.name, boolvalue.value);
        }

        foreach (var floatvalue in floats)
        {
            animator.SetFloat(floatvalue.name, floatvalue.value);
        }
    }
}
