/*
 * Exposes a nub Transform and an Animator reference, with no behaviour of its own.
 */
using UnityEngine;

public class RodBehavior : MonoBehaviour
{
    public Transform Nub;
    public Animator RodAnimator;
}
