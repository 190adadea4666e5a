/*
 * Declares shared character-system contracts: a from/to pair of state names, a camera that reports
 * a look direction and an aim point, and inventory items that are given the HumanControllerBase on
 * take, release, drop and add.
 */
using UnityEngine;

namespace CharacterSystem
{
    public struct AIStateChangeInfo
    {
        public string m_from;
        public string m_to;
    }

    public interface iCharacterCamera
    {
        Vector3 GetLookDirection();
        Vector3 GetAimPoint();
    }

    public interface iInventoryItem
    {
        void OnTake(HumanControllerBase human);
        void OnRelease(HumanControllerBase human);
        void Drop(HumanControllerBase human);
        void AddItem(HumanControllerBase human);
    };
}
