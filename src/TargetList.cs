/*
 * Ordered target transforms for TargetMatch, with an optional animation curve name and animated
 * object.
 */
using UnityEngine;

public class TargetList : MonoBehaviour
{
    public Transform[] m_targets;
    public string m_animCurve;
    public InteractObj m_animPlayer;
    public Transform this[int index] { get { return m_targets[index]; } }
}
