/*
 * Extends the circle test into a cone. A target must first pass the side and circle checks.
 * _IsFacingCone then accepts it if its direction from the apex is within half the cone angle of
 * the facing, or if its body circle touches either edge of the cone. All maths runs on the XZ
 * plane. The static vector fields are scratch storage shared by every call and every cone; each
 * call rewrites them, so they hold no state between calls.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ZoneEffectCone : ZoneEffectCircle
    {
        public float Angle
        {
            get { return m_data.Angle; }
        }

        public ZoneEffectCone()
            : base()
        {

        }

        /// <summary>
        /// Only x and z are written before use, and _IsInsideCircle reads no other component.
        /// </summary>
        private static Vector3 _CachedCirclePosition = default(Vector3);

        private static Vector2 _CacheDirToTarget = default(Vector2);

        private static Vector3 _CacheConeDirection3D = default(Vector3);

        private static Vector2 _CacheConeDirection2D = default(Vector2);

        private static Vector2 _CacheConePos2D = default(Vector2);

        private static Vector2 _CacheTargetPos2D = default(Vector2);

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide side, Transform transform, float coneRadius, float coneAngle)
        {
            if (!ZoneEffect._IsValidTargettable(targettable, side))
            {
                return false;
            }

            // Eliminating out of radius enemies
            _CachedCirclePosition.x = transform.position.x;
            _CachedCirclePosition.z = transform.position.z;
            if (!ZoneEffectCircle._IsInsideCircle(targettable, _CachedCirclePosition, coneRadius))
            {
                return false;
            }

            if (!_IsFacingCone(targettable, transform, coneAngle, coneRadius))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The circle base has already rejected wrong sides, targets already hit and targets beyond
        /// the radius, so only the facing test remains here.
        /// </summary>
        protected override bool IsValidTargettable(Targetable potentialTargettable)
        {
            if (!base.IsValidTargettable(potentialTargettable))
            {
                return false;
            }

            // Eliminating enemies not in front
            if (!_IsFacingCone(potentialTargettable, transform, m_data.Angle, m_data.Radius))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Check if a segment intersect a circle
        /// </summary>
        /// <param name="circleCenter"></param>
        /// <param name="circleRadius"></param>
        /// <param name="segmentStart"></param>
        /// <param name="segmentDir"></param>
        /// <returns></returns>
        private static bool IntersectCircleSegment(Vector2 circleCenter, float circleRadius, Vector2 segmentStart, Vector2 segmentDir)
        {
            // Projects the circle centre onto the segment: t = dot(d, v) / |v|², clamped to [0,1],
            // gives the nearest point on the segment, and touching counts as a hit. Example:
            // centre (0.5,1), start (0,0), dir (2,0) gives t = 0.25, nearest point (0.5,0) and
            // squared distance 1, so a radius of 1 hits.
            float l2 = segmentDir.SqrMagnitude();
            // d = (IV - S)
            Vector2 coneToTarget = circleCenter - segmentStart;
            float t = Mathf.Clamp(Vector2.Dot(coneToTarget, segmentDir) / l2, 0f, 1f);
            // I = S + t*(V - S)
            Vector2 itst = segmentStart + t * segmentDir;
            // if ||CC - I|| <= r --> collision
            Vector2 dvec = circleCenter - itst;
            float k2 = dvec.SqrMagnitude();
            return k2 <= circleRadius * circleRadius;
        }

        /// <summary>
        /// angle is the full cone width; for example, 90 accepts directions up to 45 degrees either
        /// side of forward.
        /// </summary>
        public static bool _IsFacingCone(Targetable targettable, Transform transform, float angle, float coneRadius)
        {
            Vector3 targetPosition = targettable.transform.position;

            // Infinite cone pass
            _CacheDirToTarget.x = targetPosition.x - transform.position.x;
            _CacheDirToTarget.y = targetPosition.z - transform.position.z;
            _CacheConePos2D.x = transform.position.x;
            _CacheConePos2D.y = transform.position.z;
            _CacheTargetPos2D.x = targetPosition.x;
            _CacheTargetPos2D.y = targetPosition.z;
            // Facing comes from the rotation alone, flattened to XZ; Vector2.Angle normalizes
            // internally, so the flattened vector need not be normalized.
            _CacheConeDirection3D = transform.rotation * Vector3.forward;
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;
            // We consider an object to be inside the cone if the direction to this
            // object and the direction of the cone has a relative small angle.
            if (Mathf.Abs(Vector2.Angle(_CacheDirToTarget.normalized, _CacheConeDirection2D)) <= angle * 0.5f)
            {
                return true;
            }


            // Edge segment approximation
            // Target is not directly in the cone, but... still near it...
            _CacheConeDirection3D = transform.rotation * Quaternion.AngleAxis(-angle * 0.5f, Vector3.up) * Vector3.forward * coneRadius;
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;
            if (IntersectCircleSegment(_CacheTargetPos2D, targettable.Radius, _CacheConePos2D, _CacheConeDirection2D))
            {
                return true;
            }

            // The same test for the opposite edge, rotated the other way.
            _CacheConeDirection3D = transform.rotation * Quaternion.AngleAxis(angle * 0.5f, Vector3.up) * Vector3.forward * coneRadius;
            _CacheConeDirection2D.x = _CacheConeDirection3D.x;
            _CacheConeDirection2D.y = _CacheConeDirection3D.z;
            if (IntersectCircleSegment(_CacheTargetPos2D, targettable.Radius, _CacheConePos2D, _CacheConeDirection2D))
            {
                return true;
            }

            return false;
        }
    }
}
