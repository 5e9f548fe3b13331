/*
 * Behavior tree action that does nothing when started and reports Success on every update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Spawn an enemy at the offset entity position. If this position is not on the nav mesh, the enemy will spawn at the entity location.")]
    public sealed class SpawnEnemy : Action
    {
        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
