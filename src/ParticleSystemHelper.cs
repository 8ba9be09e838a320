/*
 * Sets a particle system's particle cap as a percentage of the cap it had at Awake.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemHelper : MonoBehaviour
{
    ParticleSystem myParticleSystem;
    int startMaxParticles;

    void Awake()
    {
        myParticleSystem = GetComponent<ParticleSystem>();
        startMaxParticles = myParticleSystem.maxParticles;
    }

    public void SetParticlesPercent(float percent)
    {
        var main = myParticleSystem.main;
        // A setting of 50 percent with a starting cap of 1000 gives 500. The cast truncates, so
        // 33.3 percent of 10 gives 3.
        main.maxParticles = (int) (percent/100f * startMaxParticles);
    }
}
