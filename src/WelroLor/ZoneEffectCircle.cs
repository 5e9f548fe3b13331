/*
 * Tests targets against a flat circle on the ground plane for zone effects. A static helper
 * measures distance on X and Z only. A static validator adds the side check. The instance override
 * chains the base checks (side and already hit) with the circle test, centred on the zone's own
 * position with the radius from its data.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ZoneEffectCircle : ZoneEffect
    {
        public float Radius
        {
            get { return m_data.Radius; }
        }

        public ZoneEffectCircle()
            : base()
        {

        }

        /// <summary>
        /// A target counts as inside when its XZ distance is at most the circle radius plus the
        /// target's own radius. Example: a target 5 units away from a circle of radius 4, with a
        /// target radius of 1, gives 5-4-1 = 0, which is not above zero, so it is inside.
        /// </summary>
        public static bool _IsInsideCircle(Targetable targettable, Vector3 circlePosition, float circleRadius)
        {
            Vector3 targetPosition = targettable.transform.position;
            float dist = ((targetPosition.x - circlePosition.x) * (targetPosition.x - circlePosition.x)) +
                         ((targetPosition.z - circlePosition.z) * (targetPosition.z - circlePosition.z));
            float actualDist = Mathf.Sqrt(dist);
            if ((actualDist - circleRadius - targettable.Radius) > 0f)
            {
                return false;
            }

            return true;
        }

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide side, Vector3 circlePosition, float circleRadius)
        {
            // Eliminate non-enemies.            
            if (!ZoneEffect._IsValidTargettable(targettable, side))
            {
                return false;
            }

            // Eliminating out of radius enemies
            if (!_IsInsideCircle(targettable, circlePosition, circleRadius))
            {
                return false;
            }

            return true;
        }

        protected override bool IsValidTargettable(Targetable potentialTargettable)
        {
            if (!base.IsValidTargettable(potentialTargettable))
            {
                return false;
            }

            if (!_IsInsideCircle(potentialTargettable, transform.position, m_data.Radius))
            {
                return false;
            }

            return true;
        }
    }
}
