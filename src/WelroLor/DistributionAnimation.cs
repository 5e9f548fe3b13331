/*
 * Runs a pooled UI particle stream from Source toward Target, driven by the owner calling
 * ManualUpdate. Initialize pre-creates inactive particles, Start clears live ones and begins
 * emitting, and each tick moves one particle from the free list to the used list. Every live
 * particle then interpolates position, alpha and size over ParticleLife, and it goes back to the
 * free list when finished. Stop only ends emission, so IsRunning stays true until the remaining
 * particles expire.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Rendavio;
using Debug = UnityEngine.Debug;

namespace WelroLor
{
	[Serializable]
	public class DistributionAnimation
	{
		private const float c_populateMarginRatio = 1.5f;

		public GameObject Prefab;
		public RectTransform Source;
		public RectTransform Target;

		[Range(0.0f, 200.0f)]
		public float EmisionRadius;

		[Range(0.0f, 200.0f)]
		public float TargetRadius;

		[Range(1, 100)]
		public float EmissionRate = 10;
		[Range(0.1f, 3.0f)]
		public float ParticleLife = 0.33f;

		public AnimationCurve AlphaCurve;
		public AnimationCurve SizeCurve;

		List<DistributionParticle> FreeParticles = new List<DistributionParticle>();
		List<DistributionParticle> UsedParticles = new List<DistributionParticle>();

		float TimeToNextTick = 0;
		Transform m_parentTransform;

		bool m_shouldEmit = false;

		public bool IsRunning
		{
			get
			{
				return m_shouldEmit || UsedParticles.Count>0;
			}
		}
		public void Initialize(Transform transform)
		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				throw new Exception("MightyMenuSystem not created!");
			}

			m_parentTransform = transform;

			// Pre-sizes the pool to cover one particle lifetime at the emission rate, plus half
			// again; with the defaults, 1.5 * 0.33 * 10 = 4.95 truncates to 4 particles.
			Populate((int)(c_populateMarginRatio * ParticleLife * EmissionRate), transform);
		}

		private void Populate(int count, Transform transform)
		{
			while (0 < count--)
			{
				var newParticle = GameObject.Instantiate(Prefab,transform,false);
				newParticle.transform.SetParent(m_parentTransform,false);
				// Pooled particles stay hidden until OnTick activates them.
				newParticle.SetActive(false);
				var rectTransform = newParticle.GetComponent<RectTransform>();
				var part = new DistributionParticle();

				part.MaxDuration = ParticleLife;
				part.Age = 0;
				part.ParticleTransform = rectTransform;
				part.AlphaCurve = AlphaCurve;
				part.SizeCurve = SizeCurve;

				part.ParticleImage = newParticle.GetComponent<Image>();
						
				FreeParticles.Add(part);
			}
		}

		private void _CheckEmit(float dt)
		{
			// Catches up on every tick owed by a long frame: at rate 10 and dt 0.25 from a timer
			// of 0, the timer goes -0.25, -0.15, -0.05, then 0.05, so three particles spawn.
			while (TimeToNextTick <= 0)
			{
				OnTick();
				TimeToNextTick += 1f / EmissionRate;
				_CheckEmit(dt);
			}
		}

		public void ManualUpdate(float dt)
		{
			if (m_shouldEmit)
			{
				TimeToNextTick -= dt;
				_CheckEmit(dt);
			}
			
			// Iterates backwards so that FreeParticle's RemoveAt does not shift entries that have
			// not been visited yet.
			for (int i = UsedParticles.Count - 1; i >= 0; --i)
			{
				var particle = UsedParticles[i];
				if (particle.ParticleUpdate(dt))
				{
					FreeParticle(i, particle);
				}
			}
		}

		private void FreeParticle(int usedParticleIndex, DistributionParticle particle)
		{
			particle.ParticleTransform.gameObject.SetActive(false);

			UsedParticles.RemoveAt(usedParticleIndex);
			FreeParticles.Add(particle);
		}

		private void OnTick()
		{
			// An empty pool grows by the number of live particles, which doubles its total, or by
			// one if none are live, and the retry then always finds a free particle.
			if (FreeParticles.Count == 0)
			{
				// Expand the additinal particles	
				Populate(Math.Max(1, UsedParticles.Count), m_parentTransform);
				OnTick();
				return;
			}
			var part = FreeParticles[0];
			FreeParticles.RemoveAt(0);

			// Reapplies ParticleLife on each spawn, so inspector changes take effect on new
			// particles.
			part.MaxDuration = ParticleLife;
			part.Age = 0;
			Vector3 oV3, dV3;
			ComputeStartEndPositions(out oV3, out dV3);
			part.StartPosition = oV3;
			part.EndPosition = dV3;
			part.ParticleTransform.position = part.StartPosition;
			part.ParticleTransform.gameObject.SetActive(true);
			UsedParticles.Add(part);
		}
		private void ComputeStartEndPositions(out Vector3 startPosition, out Vector3 endPosition)
		{
			startPosition = Source.position + UnityEngine.Random.insideUnitSphere * EmisionRadius;
			endPosition = Target.position + UnityEngine.Random.insideUnitSphere * TargetRadius;
		}

		/// <summary>
		/// Hides and returns every live particle to the pool; the tick timer is left as it is.
		/// </summary>
		public void Reset()
		{
			while (UsedParticles.Count > 0)
			{
				FreeParticle(0, UsedParticles[0]);
			}
		}

		public void Start()
		{
			// Live particles are cleared, so a restart begins with an empty stream.
			Reset();
			m_shouldEmit = true;
		}

		public void Stop()
		{
			m_shouldEmit = false;
		}

		class DistributionParticle
		{
			public float Age;
			public Vector3 StartPosition = Vector3.zero;
			public Vector3 EndPosition = Vector3.zero;

			public RectTransform ParticleTransform;
			public Image ParticleImage;
			public AnimationCurve AlphaCurve;
			public AnimationCurve SizeCurve;

			/// <summary>
			/// Stores the reciprocal so each update normalizes age with a multiplication; a
			/// MaxDuration of 0.33 stores about 3.03.
			/// </summary>
			private float m_oneByDuration = 1.0f;
			public float MaxDuration
			{
				get { return 1.0f / m_oneByDuration; }
				set { m_oneByDuration = 1.0f / value; }
			}

			float scaleMin = 0.1f;
			float scaleMax = 1.0f;

			public bool ParticleUpdate(float dt)
			{
				Age += dt;
				// Normalized age is clamped to 0..1, so a large dt cannot overshoot the curves or
				// the target.
				float ageNormalized = Mathf.Clamp01(Age * m_oneByDuration);

				float alpha = AlphaCurve.Evaluate(ageNormalized);
				ParticleImage.color = new Color(1, 1, 1, alpha);
				
				float sizeRatio = SizeCurve.Evaluate(ageNormalized);
				// Maps the curve value onto a scale from 0.1 to 1.0; a curve value of 0.5 gives
				// 0.55.
				float size = Mathf.Lerp(scaleMin, scaleMax, sizeRatio);
				ParticleTransform.localScale = Vector3.one * size;

				ParticleTransform.position = Vector3.Lerp(StartPosition, EndPosition, ageNormalized);
				
				// Reports completion so ManualUpdate can free the particle.
				return ageNormalized >= 1.0f;
			}
		}
	}
}
