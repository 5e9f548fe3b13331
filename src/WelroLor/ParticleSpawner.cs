/*
 * At Start, randomly keeps or removes itself. With chance Probability it instantiates
 * ParticlePrefab under itself and registers a culling component with the main camera's culling
 * group. Otherwise it destroys its own game object. OnDestroy unregisters the culling component if
 * one was added.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class ParticleSpawner : MonoBehaviourExtended
	{
		[UnityEngine.RangeAttribute(0.0f, 1.0f)]
		public float	Probability;
		public GameObject ParticlePrefab;

		private GameObject m_particleInstance;
		private CustomCulledObject m_culledObjectComponent;

		public GameObject ParticleInstance { get { return m_particleInstance; } }

		public void Start()
		{
			TrySpawn();
		}

		public void TrySpawn()
		{
			// The integer Range excludes its upper bound, giving 0.000 to 0.999 in steps of 0.001.
			// Probability 0.25 keeps the spawner for 250 of 1000 outcomes, and Probability 1
			// always keeps it.
			float random = Random.Range(0, 1000) / 1000.0f;
			if (random < Probability)
			{
				SpawnParticle();
				AddCullingObject();
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}

		public void OnDestroy()
		{
			if (m_culledObjectComponent != null)
				RemoveCullingObject(false);
		}

		public void SpawnParticle()
		{
			// A second call only logs a warning.
			if (m_particleInstance == null)
			{
				GameObject newParticle = null;
				newParticle = GameObject.Instantiate(ParticlePrefab);
				// Passing false keeps the prefab's local values relative to the spawner; the
				// position is then zeroed onto the spawner.
				newParticle.transform.SetParent(transform, false);
				newParticle.transform.localPosition = Vector3.zero;
				m_particleInstance = newParticle;
			}
			else
				Debug.LogWarning("Particle already spawned", null);
		}

		public void DestroyInstance()
		{
			if (m_particleInstance != null)
			{
				// isEditor is also true in play mode inside the editor, so the editor always
				// destroys immediately.
				if (Application.isEditor)
				{
					DestroyImmediate(m_particleInstance);
				}
				else
				{
					GameObject.Destroy(m_particleInstance);
				}
			}
		}

		public void AddCullingObject()
		{
			// Camera.main must carry a CustomCullingGroup; the group is assigned before Register
			// is called.
			m_culledObjectComponent = gameObject.AddComponent<CustomCulledObject>();
			m_culledObjectComponent.CullingGroup = Camera.main.GetComponent<CustomCullingGroup>();
			m_culledObjectComponent.Register();
		}

		public void RemoveCullingObject(bool immediate = false)
		{
			// Unregisters before removing the component. Clearing the field afterwards stops
			// OnDestroy from unregistering a second time.
			m_culledObjectComponent.Unregister();
			if (immediate)
				DestroyImmediate(m_culledObjectComponent);
			else
				Destroy(m_culledObjectComponent);
			m_culledObjectComponent = null;
		}
	}
}
