/*
 * Multiplies the velocity of every live particle in the listed systems and sets each system's
 * limit-velocity dampen to m_dampen.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccelerateParticles : MonoBehaviour {

    [SerializeField]
    private List<ParticleSystem> m_particleSystems;

    [SerializeField]
    private float m_dampen = 0.1f;

    public void AcceleratePfx(float accelerationMultplier)
    {
        for (int i = 0; i < m_particleSystems.Count; i++)
        {
            if (m_particleSystems[i] != null)
            {
                // The array is sized to the live count so GetParticles copies every particle;
                // SetParticles writes back the scaled copies. A multiplier of 2 turns (1,0,0) into
                // (2,0,0).
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_particleSystems[i].particleCount];
                m_particleSystems[i].GetParticles(particles);

                ParticleSystem.LimitVelocityOverLifetimeModule limitModule = m_particleSystems[i].limitVelocityOverLifetime;
                limitModule.dampen = m_dampen;

                for (int j = 0; j < particles.Length; j++)
                {
                    particles[j].velocity *= accelerationMultplier;
                }

                m_particleSystems[i].SetParticles(particles, particles.Length);
            }
        }
    }
}
