/*
 * Behavior tree action that fires a fan of projectiles spread evenly across a cone centred on the
 * emitter angle, all at once in OnStart, and then succeeds.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity emits simultaneously at least two projectiles in a conical shape.")]
	public sealed class ProjectileEmitter_ConicalEmission: Action
	{
		private ProjectileEmitter m_ProjectileEmitter;
		public SharedInt m_ProjectilePrefabIndex;
		public SharedFloat m_ProjectileLifeMax = 10;
		public SharedFloat m_ProjectileVelocity = 100f;
		public SharedFloat m_ProjectileEmitterAngle = 0f;
		public SharedInt m_ProjectileCount = 2;
		public SharedFloat m_ConeAngle = 90f;

        /// Constructor
        public ProjectileEmitter_ConicalEmission()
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
			var projectilePrefabs = Owner.GetVariable(ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray);
			List<GameObject> resultReference = (System.Collections.Generic.List<UnityEngine.GameObject>)(projectilePrefabs.GetValue());
			// Throws if the prefab index is outside the tree's prefab list.
			GameObject projectilePrefab = resultReference[m_ProjectilePrefabIndex.Value];

			// Dividing by count minus one puts the first and last projectiles on the cone edges: a
			// 90-degree cone with 3 projectiles gives a 45-degree step.
			float projectileEmitterStep = m_ConeAngle.Value / (m_ProjectileCount.Value - 1);
			// Starting half the cone before the base angle centres the fan; with base angle 0, the
			// example above fires at -45, 0 and 45.
			float angle = m_ProjectileEmitterAngle.Value - m_ConeAngle.Value * 0.5f;

			for (int i = 0; i < m_ProjectileCount.Value; ++i)
			{
				m_ProjectileEmitter.EmitProjectile (projectilePrefab, m_ProjectileLifeMax.Value, m_ProjectileVelocity.Value, angle + i * projectileEmitterStep);
			}
        }
		
		/// Return 'TaskStatus.Success'
		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
    }
}
