/*
 * Behavior tree action that fires one projectile at the configured angle in OnStart, using the
 * prefab at the given index in the tree's shared prefab list, and then succeeds.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity emits a single projectile.")]
	public sealed class ProjectileEmitter_SingleEmission: Action
	{
		private ProjectileEmitter m_ProjectileEmitter;
		public SharedInt m_ProjectilePrefabIndex;
		public SharedFloat m_ProjectileLifeMax = 10;
		public SharedFloat m_ProjectileVelocity = 100f;
		public SharedFloat m_ProjectileEmitterAngle = 0f;

		/// Constructor
        public ProjectileEmitter_SingleEmission()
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

			// The angle is passed straight through with no spread; an index outside the prefab
			// list throws.
			m_ProjectileEmitter.EmitProjectile (resultReference[m_ProjectilePrefabIndex.Value], m_ProjectileLifeMax.Value, m_ProjectileVelocity.Value, m_ProjectileEmitterAngle.Value);
        }
		
		/// Return 'TaskStatus.Success'
		public override TaskStatus OnUpdate()
		{
			// Emission already happened in OnStart, so the task completes on its first update.
			return TaskStatus.Success;
		}
    }
}
