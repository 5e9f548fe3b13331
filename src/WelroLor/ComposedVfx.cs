/*
 * Plays a prefab made of child particle systems and trails as a single effect, and fires timed and
 * completion callbacks. Awake gathers the children, records which systems loop and the longest
 * start delay and duration, backs up the local transform, then ends the effect at once.
 * ActivateVFX starts everything, and EndVfx turns looping off so systems can run out. The
 * DisableParticleSystems coroutine polls every frame: it deactivates dead systems and counts down
 * callbacks, then calls the completion delegate and deactivates the object. Attach and Detach
 * reparent and rescale the effect against a target's bounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public class ComposedVfx : MonoBehaviourExtended, VfxComponentBase
	{
		/// <summary>
		/// One pending callback. DisableParticleSystems counts RemainingTime down in real seconds
		/// and fires the callback once it reaches zero or below.
		/// </summary>
		private sealed class TimedCallback
		{
			public ComposedVFXTimedFunc Callback;
			public float RemainingTime;
		}

		private ParticleSystem[]				m_ParticleSystems;
		private TrailRenderer[]					m_Trails;
		/// <summary>
		/// Number of systems the coroutine scans. It is zero until ActivateVFX sets it to the full
		/// count, so a coroutine started from Awake scans no systems.
		/// </summary>
		private int								m_nbActiveSystems;
		/// <summary>
		/// Set per system by StartParticleSystem and cleared when the coroutine finds that system
		/// dead, so each system is counted down once.
		/// </summary>
		private bool[]							m_activeSystems;
		private ComposedVFXCompleteFunc 		m_isCompleteFunction;
		private List<TimedCallback>				m_timedCallbacks;
		private bool							m_isDisableRunning;

		[HeaderAttribute("Custom bounding box")]
		[SerializeField]
		private Bounds							m_Bounds			= new Bounds(Vector3.zero, Vector3.zero);
		/// <summary>
		/// Indices into m_ParticleSystems of the systems that loop in the prefab, kept so their
		/// looping can be switched off and back on.
		/// </summary>
		private int[]							m_LoopingParticleSystemIndices;
		private float							m_MaximumStartDelay;
		private float							m_MaximumDuration;
		/// <summary>
		/// Real-time start of the current run. TryRemoveLoopMode parks it at float.MaxValue once
		/// looping is removed, which makes later calls return early until it is set again.
		/// </summary>
		private float							m_ActivationTime;

		private Vector3							m_BackupLocalPosition = Vector3.zero;
		private Quaternion						m_BackupLocalRotation = Quaternion.identity;
		private Vector3							m_BackupLocalScale = Vector3.one;

		public bool CanLoop
		{
			get
			{
				// True when at least one child system loops; only valid after Awake.
				return m_LoopingParticleSystemIndices.Length > 0;
			}
		}

		public float MaximumDuration
		{
			get
			{
				return m_MaximumDuration;
			}
		}

		public void Awake()
		{
			// Without includeInactive, this collects components on active children only.
			m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
			m_Trails = GetComponentsInChildren<TrailRenderer>();
			m_activeSystems = new bool[m_ParticleSystems.Length];
			int nbLoopingParticleSystems = 0;
			for (int i = 0; i < m_ParticleSystems.Length; ++i)
			{
				var ps = m_ParticleSystems[i];
				// Systems start only through ActivateVFX.
				ps.playOnAwake = false;
				if (ps.loop)
				{
					++nbLoopingParticleSystems;
				}
				// Both maxima start at zero, so an effect with no systems has zero delay and zero
				// duration.
				m_MaximumStartDelay = Mathf.Max(m_MaximumStartDelay, ps.startDelay);
				m_MaximumDuration = Mathf.Max(m_MaximumDuration, ps.duration);
			}

			m_LoopingParticleSystemIndices = new int[nbLoopingParticleSystems];
			// j fills the array in ascending index order; the first pass counted its size.
			for (int i = 0, j = 0; i < m_ParticleSystems.Length; ++i)
			{
				if (!m_ParticleSystems[i].loop)
				{
					continue;
				}
				m_LoopingParticleSystemIndices[j++] = i;
			}

			m_timedCallbacks = new List<TimedCallback>();

			m_BackupLocalPosition = transform.localPosition;
			m_BackupLocalRotation = transform.localRotation;
			m_BackupLocalScale = transform.localScale;

			// No systems are counted as active yet, so the coroutine ends on its first step and
			// deactivates the object immediately.
			EndVfxForced();
		}

		/// <summary>
		/// Instantiates the prefab under attachedTransform and copies the prefab root's local
		/// position and rotation. If the prefab is active, Awake runs during Instantiate and leaves
		/// the instance inactive until ActivateVFX. fct is queued to fire completionTimer seconds
		/// into the disable coroutine.
		/// </summary>
		public static void AttachComposedVFX(
			GameObject originalPrefab,
			Transform attachedTransform,
			ComposedVFXTimedFunc fct,
			float completionTimer,
			out ComposedVfx resultingVFX)
		{
			GameObject instantiatedGameobject = GameObject.Instantiate(originalPrefab);

			instantiatedGameobject.transform.SetParent(attachedTransform);

			instantiatedGameobject.transform.localPosition = originalPrefab.transform.localPosition;
			instantiatedGameobject.transform.localRotation = originalPrefab.transform.localRotation;

			resultingVFX = instantiatedGameobject.GetComponent<ComposedVfx>();
			if (fct != null)
			{
				resultingVFX.SetTimedDelegate(completionTimer, fct);
			}
		}

		public static void AttachComposedVFX(GameObject originalPrefab, Transform attachedTransform, out ComposedVfx resultingVFX)
		{
			AttachComposedVFX(originalPrefab, attachedTransform, null, 0.0f, out resultingVFX);
		}
		
		public void SetCompletionDelegate(ComposedVFXCompleteFunc fct)
		{
			m_isCompleteFunction = fct;
		}

		/// <summary>
		/// Each call adds a separate entry. The countdown only advances while
		/// DisableParticleSystems runs.
		/// </summary>
		public void SetTimedDelegate(float timer = 0.0f, ComposedVFXTimedFunc timedFunc = null)
		{
			var t = new TimedCallback();
			t.Callback = timedFunc;
			t.RemainingTime = timer;
			m_timedCallbacks.Add(t);
		}

		public void SetAbsoluteTimedDelegate(float vfxMaximumDurationRatio = 0.0f, ComposedVFXTimedFunc timedFunc = null)
		{
			// Get the delegate trigger duration relative to the VFX duration, cut between the current VFX progress duration
			// and its maximum duration
			var currentVFXDuration = GetMaximumTimer();
			// Example: MaximumDuration 4, ratio 0.5, systems at 3 s. The target is 2, so
			// relativeDuration is 2 - 3 = -1. A looping effect waits -1 + 4 = 3 s into the next
			// loop, and a non-looping one fires on the next coroutine pass.
			var totalRelativeVFXDuration = MaximumDuration * vfxMaximumDurationRatio;
			var relativeDuration = totalRelativeVFXDuration - currentVFXDuration;
			
			// If the VFX has been played for longer than the desired duration
			if (relativeDuration < 0.0f)
			{
				// If the VFX is looping, wait until the next loop reaches the desired duration and restart the looping anim
				if (CanLoop) 
				{
					// Moves the activation time to the end of the current loop, so
					// TryRemoveLoopMode keeps looping until then plus the longest start delay.
					m_ActivationTime = Time.realtimeSinceStartup + MaximumDuration - currentVFXDuration;
					relativeDuration += MaximumDuration;
					RestoreLoopMode();
				}
				// If not, just trigger the callback now
				else
				{
					relativeDuration = 0.0f;
				}
			}
			
			var t = new TimedCallback();
			t.Callback = timedFunc;
			t.RemainingTime = relativeDuration;
			m_timedCallbacks.Add(t);
		}
		
		public void ResetVFX()
		{
			// Clears both kinds of callbacks and restores the transform from Awake; particles and
			// trails keep their current play state.
			m_isCompleteFunction = null;
			m_timedCallbacks.Clear();
			
			ResetTransform();
		}
		
		public bool IsTimed()
		{
			return m_timedCallbacks.Count > 0;
		}
		
		/// <summary>
		/// True while any particle system or trail game object is still active itself. The
		/// coroutine deactivates systems once they die and StopTrails deactivates trails, so this
		/// turns false as the effect finishes.
		/// </summary>
		public bool IsRunning()
		{
			for (int i = 0; i < m_ParticleSystems.Length; i++)
			{
				if (m_ParticleSystems[i].gameObject.activeSelf)
				{
					return true;
				}
			}
			
			for (int i = 0; i < m_Trails.Length; i++)
			{
				if (m_Trails[i].gameObject.activeSelf)
				{
					return true;
				}
			}

			return false;
		}
		
		public void ActivateVFX()
		{
			// Every system will be scanned by the coroutine.
			m_nbActiveSystems = m_ParticleSystems.Length;
			m_ActivationTime = Time.realtimeSinceStartup;
			RestoreLoopMode();
			for (int i = 0; i < m_ParticleSystems.Length; ++i)
			{
				var ps = m_ParticleSystems[i];
				ps.gameObject.SetActive(true);
			}

			// The root must be active before Play and before StartCoroutine, which cannot run on
			// an inactive object.
			gameObject.SetActive(true);
			StartParticleSystems();
			StartTrails();

			// If there are timed events or the VFX can't loop, explicitly disable the particles after they reach their maximum duration
			m_isDisableRunning = false;
			// A looping effect with no callbacks keeps playing until EndVfx starts the coroutine.
			if (IsTimed() || !CanLoop)
			{
				StartCoroutine(DisableParticleSystems());
			}
		}

		/// <summary>
		/// Stops emission and trails now, then lets the coroutine deactivate systems as their
		/// particles die.
		/// </summary>
		public void EndVfxForced()
		{
			StopParticleSystems();
			StopTrails();
			StartCoroutine(DisableParticleSystems());
		}

		/// <summary>
		/// Graceful end: looping is dropped once the longest start delay has passed, so systems
		/// finish on their own. For non-looping effects, ActivateVFX has already started the
		/// coroutine.
		/// </summary>
		public void EndVfx()
		{
			TryRemoveLoopMode();
			StopTrails();
			// Prevents a second coroutine from polling alongside one that is already running.
			if (!m_isDisableRunning && CanLoop)
			{
				StartCoroutine(DisableParticleSystems());
			}
		}

		/// <summary>
		/// Runs until every system has ended and every timed callback has fired, one pass per frame.
		/// </summary>
		private IEnumerator DisableParticleSystems()
		{
			m_isDisableRunning = true;
			float timeStart = Time.realtimeSinceStartup;
			// A local count. The loop also keeps going while any timed callback is pending, even
			// after every system has died.
			int nbSystemsAlive = m_nbActiveSystems;
			while (nbSystemsAlive > 0 || m_timedCallbacks.Count > 0)
			{
				for (int i = 0; i < m_nbActiveSystems; ++i)
				{
					// Only the first m_nbActiveSystems indices are checked.
					if (m_activeSystems[i] && !m_ParticleSystems[i].IsAlive())
					{
						m_ParticleSystems[i].gameObject.SetActive(false);
						m_activeSystems[i] = false;
						--nbSystemsAlive;
					}
				}

				// delta is real time since the previous pass, so time scale does not affect
				// callbacks; the first pass sees nearly zero.
				float delta = Time.realtimeSinceStartup - timeStart;
				timeStart = Time.realtimeSinceStartup;

				// Update timed delegates
				int timedCallbackCount = m_timedCallbacks.Count;
				// Walks backwards so RemoveAt cannot shift entries that have not been visited yet.
				for (int timedCallbackIndex = timedCallbackCount - 1; timedCallbackIndex >= 0; timedCallbackIndex--)
				{
					var callback = m_timedCallbacks[timedCallbackIndex];
					callback.RemainingTime -= delta;
					if (callback.RemainingTime.FloatLessOrEquals(0.0f))
					{
						callback.Callback(this); // delegate the responsability to release the delegate
						m_timedCallbacks.RemoveAt(timedCallbackIndex);
					}
				}
				// Called on every pass so looping stops as soon as the longest start delay has
				// elapsed since activation.
				TryRemoveLoopMode();
				yield return null;
			}

			// Execute complete callback once the frame has been rendered
			// This avoids having another VFX instance start and overlapping with this one (when this VFX ends)
			m_isDisableRunning = false;
			if (m_isCompleteFunction != null)
			{
				m_isCompleteFunction(this);
			}

			// The object stays inactive until ActivateVFX turns it back on.
			gameObject.SetActive(false);
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
		{
			// The bounds center and the bounds extents are both converted into the target's local
			// space. The factor scales the extents, so (0,1,0) on an unrotated target lands on the
			// top center of the bounds.
			Vector3 worldPosition = attachmentTransform.InverseTransformPoint(attachmentWorldBounds.center);
			Vector3 positionOffset = attachmentTransform.InverseTransformPoint(attachmentWorldBounds.extents + attachmentTransform.position);
			Vector3 finalLocalPosition = worldPosition + Vector3.Scale(attachmentOffsetFactor, positionOffset);

			transform.SetParent(attachmentTransform, false);
			transform.localPosition = finalLocalPosition;
			// A non-zero custom box scales the effect so its half height matches the target's. For
			// example, target extents.y 2, box extents.y 0.5 and lossy y 1 give 2 / (0.5 * 1) = 4
			// times the backed-up scale.
			if (m_Bounds.size != Vector3.zero)
			{
				transform.localScale = ((attachmentWorldBounds.extents.y) /
				                                (m_Bounds.extents.y * attachmentTransform.lossyScale.y)) * m_BackupLocalScale;
			}
			else
			{
				transform.localScale = m_BackupLocalScale;
			}
		}

		public void Detach()
		{
			// Reparents under the entities manager and keeps the world position, the default for
			// SetParent.
			transform.SetParent(WelroLorEntitiesManager.Instance.transform);
		}
		
		public void ResetTransform()
		{
			transform.localPosition = m_BackupLocalPosition;
			transform.localRotation = m_BackupLocalRotation;
			transform.localScale = m_BackupLocalScale;
		}

		private void StartParticleSystems()
		{
			for (int i = 0; i < m_ParticleSystems.Length; ++i)
			{
				StartParticleSystem(i);
			}
		}

		private void StopParticleSystems()
		{
			for (int i = 0; i < m_ParticleSystems.Length; ++i)
			{
				StopParticleSystem(i);
			}
		}

		private void StartParticleSystem(int particleSystemIndex)
		{
			m_ParticleSystems[particleSystemIndex].Play();
			// Flags the system for the coroutine's alive scan.
			m_activeSystems[particleSystemIndex] = true;
		}

		private void StopParticleSystem(int particleSystemIndex)
		{
			// m_activeSystems stays set, so the coroutine still waits for IsAlive to turn false.
			m_ParticleSystems[particleSystemIndex].Stop();
		}
		
		private void RestoreLoopMode()
		{
			for (int i = 0; i < m_LoopingParticleSystemIndices.Length; ++i)
			{
				m_ParticleSystems[m_LoopingParticleSystemIndices[i]].loop = true;
			}
		}

		private void TryRemoveLoopMode()
		{
			// Looping is kept until the longest start delay has passed since m_ActivationTime, so
			// delayed looping systems get to start first.
			if (Time.realtimeSinceStartup - m_ActivationTime < m_MaximumStartDelay)
			{
				return;
			}

			m_ActivationTime = float.MaxValue;
			RemoveLoopMode();
		}

		private void RemoveLoopMode()
		{
			for (int i = 0; i < m_LoopingParticleSystemIndices.Length; ++i)
			{
				m_ParticleSystems[m_LoopingParticleSystemIndices[i]].loop = false;
			}
		}
		
		/// <summary>
		/// The longest playback time among playing systems, or zero when none are playing; used as
		/// the effect's current progress.
		/// </summary>
		public float GetMaximumTimer()
		{
			float maxTimer = 0;
			for (int i = 0; i < m_ParticleSystems.Length; i++)
			{
				var ps = m_ParticleSystems[i];
				if (ps.isPlaying)
				{
					maxTimer = Mathf.Max(maxTimer, ps.time);
				}
			}
			return maxTimer;
		}

		#region TrailManagement
		public void StartTrails()
		{
			for (int i = 0; i < m_Trails.Length; i++)
			{
				StartTrail(i);
			}
		}
		
		public void StopTrails()
		{
			for (int i = 0; i < m_Trails.Length; i++)
			{
				StopTrail(i);
			}
		}
		
		public void StartTrail(int trailIndex)
		{
			// Trails are switched by activating their game objects; null entries are skipped.
			if (m_Trails[trailIndex] == null)
			{
				return;
			}
			
			m_Trails[trailIndex].gameObject.SetActive(true);
		}
		
		public void StopTrail(int trailIndex)
		{
			if (m_Trails[trailIndex] == null)
			{
				return;
			}
		
			m_Trails[trailIndex].gameObject.SetActive(false);
		}
		#endregion
		
		// NOTE: USE ONLY FOR DEBUG PURPOSE, DO NOT INCREASE VERTEX COUNT WITH DRAW GIZMOS
		[ExecuteInEditMode]
		public void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			// The wire box below is drawn through this object's local-to-world matrix.
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(transform.position + m_Bounds.center, m_Bounds.size);
		}
	}
}
