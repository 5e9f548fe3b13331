/*
 * Behavior tree action that turns the entity from its facing toward a random horizontal direction.
 * It blends the two over time and succeeds when the blend completes, then stops movement.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rendavio;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity turn in a random dir.")]
    public sealed class Sentry : MightyAIAction
    {
        public float m_speed = 1.0f;

        Vector3 m_baseDir;
        Vector3 m_sentryDir;
        float m_blend;

        public override void OnStart()
        {
            m_baseDir = gameObject.transform.forward;
            // X and Z are each random in -1 to 1. Y is zero, so the turn stays horizontal.
            m_sentryDir = new Vector3(2.0f*Random.value - 1.0f, 0.0f, 2.0f*Random.value - 1.0f);
            m_sentryDir.Normalize();
            m_blend = 0f;
        }

        public override TaskStatus OnUpdate()
        {
            // With speed 1 the blend takes one second of game time; speed 2 takes half a second.
            m_blend = Mathf.Clamp01(m_blend + TimeManager.GameDeltaTime * m_speed);
            Vector3 dir = Vector3.Lerp(m_baseDir, m_sentryDir, m_blend);

            // A factor of 0.01 is passed here, far below the 1 that other moves use.
            m_commandsReceiver.Value.NotifyMove(dir.normalized, 0.01f);

            return (m_blend >= 1.0f) ? TaskStatus.Success : TaskStatus.Running;
        }

        public override void OnEnd()
        {
            m_commandsReceiver.Value.NotifyStopMovement();
        }
    }
}
