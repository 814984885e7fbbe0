// Stand-in for Unity's ParticleSystem (UnityEngine), written from what the game calls: keeps its state and particles, emits and draws nothing.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private Particle[] m_particles = new Particle[0];
		private float m_limitVelocityDampen;

		public bool isPlaying { get; private set; }

		public bool isPaused { get; private set; }

		public float time { get; set; }

		public int particleCount { get { return m_particles.Length; } }

		public LimitVelocityOverLifetimeModule limitVelocityOverLifetime
		{
			get { return new LimitVelocityOverLifetimeModule(this); }
		}

		public void Play()
		{
			isPlaying = true;
			isPaused = false;
		}

		public void Pause()
		{
			isPlaying = false;
			isPaused = true;
		}

		public void Stop()
		{
			isPlaying = false;
			isPaused = false;
		}

		public void Simulate(float t)
		{
			time = t;
			isPlaying = false;
			isPaused = true;
		}

		public void Clear(bool withChildren = true)
		{
			m_particles = new Particle[0];
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, m_particles.Length);
			Array.Copy(m_particles, particles, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = new Particle[size];
			Array.Copy(particles, m_particles, size);
		}

		public struct Particle
		{
			public Vector3 position { get; set; }

			public Vector3 velocity { get; set; }
		}

		public struct LimitVelocityOverLifetimeModule
		{
			private readonly ParticleSystem m_system;

			internal LimitVelocityOverLifetimeModule(ParticleSystem system)
			{
				m_system = system;
			}

			public float dampen
			{
				get { return m_system.m_limitVelocityDampen; }
				set { m_system.m_limitVelocityDampen = value; }
			}
		}
	}
}
