/*
 * Tags an object with a faction index and reads its relation to another from AllFractions' matrix,
 * defaulting to Neutral when there is no matrix.
 */
using UnityEngine;

public class FractionGO : MonoBehaviour {
    public int m_fraction;

    public AllFractions.Relation RelationWith(FractionGO other) {
        if (AllFractions.singleton.m_relations != null)
            return AllFractions.singleton.m_relations[m_fraction,other.m_fraction];
        return AllFractions.Relation.Neutral;
    }
}
