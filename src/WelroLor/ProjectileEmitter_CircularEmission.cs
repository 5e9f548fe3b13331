/*
 * Behavior tree action that fires a ring of projectiles spaced evenly around a full turn, all in
 * OnStart, and then reports success on its first update.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace WelroLor
{
	[TaskDescription("Make the entity emits simultaneously at least two projectiles in a circular shape.")]
	[TaskCategory("Mighty")]
	public sealed class ProjectileEmitter_CircularEmission: Action
    {
		private ProjectileEmitter m_ProjectileEmitter;
		public SharedInt m_ProjectilePrefabIndex;
		public SharedFloat m_ProjectileLifeMax = 10;
		public SharedFloat m_ProjectileVelocity = 100f;
		public SharedFloat m_ProjectileEmitterAngle = 0f;
		public SharedInt m_ProjectileCount = 2;
		public SharedBool m_MagnetTowardDirection = true;

		/// Constructor
 		public ProjectileEmitter_CircularEmission()
		{
		}

		/// Task called after behavior tree created, but before all scene object created.
		public override void OnAwake()
		{
			m_ProjectileEmitter = GetComponent<ProjectileEmitter>();
		}

		/// Task called after all scene objects created
		public override void OnStart()
		{
			// The prefab list comes from the tree variable named in ProjectileEmitterConst; an
			// index outside that list throws.
			var projectilePrefabs = Owner.GetVariable(ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray);
			List<GameObject> resultReference = (System.Collections.Generic.List<UnityEngine.GameObject>)(projectilePrefabs.GetValue());
			GameObject projectilePrefab = resultReference[m_ProjectilePrefabIndex.Value];

			float projectileEmitterStep = 360f / m_ProjectileCount.Value;
			float angle = m_ProjectileEmitterAngle.Value;

			// Without magnet, the ring is rotated by half a step: 4 projectiles at base angle 0
			// give 90-degree steps and fire at 45, 135, 225 and 315 instead of 0, 90, 180 and 270.
			if (!m_MagnetTowardDirection.Value)
			{
				angle = angle + projectileEmitterStep * 0.5f;
			}

			for (int i = 0; i < m_ProjectileCount.Value; ++i)
			{
				m_ProjectileEmitter.EmitProjectile(projectilePrefab, m_ProjectileLifeMax.Value, m_ProjectileVelocity.Value, angle + i * projectileEmitterStep);
			}
		}
		
		/// Return 'TaskStatus.Success'
		public override TaskStatus OnUpdate()
		{
			// Emission already happened in OnStart, so the task finishes on its first tick.
			return TaskStatus.Success;
		}
    }
}
