/*
 * Fast-forwards the first child particle system, inactive included, by scrollTime seconds, then
 * plays it already running.
 */
using UnityEngine;

public class ParticleSystemScroller : MonoBehaviour
{
    private ParticleSystem particleSystem;
    [SerializeField] private float scrollTime;

    private void Start()
    {
        particleSystem = GetComponentInChildren<ParticleSystem>(true);
        particleSystem.Simulate(scrollTime);
        particleSystem.Play();
    }
}
