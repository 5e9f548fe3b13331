using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Placement helpers for drops and spawns.
    /// </summary>
    public static class UPMUtilities
    {
        /// <summary>
        /// Distance between two neighbouring positions, and between two rings.
        /// </summary>
        private const float c_spacing = 1.0f;

        /// <summary>
        /// Adds count positions on rings around center, at the height of center: ring k has radius
        /// k * c_spacing and holds up to 6k positions, spread evenly, so drops never pile up and
        /// stay near their source. With randomizeRings each ring starts at a random angle instead
        /// of straight ahead (+Z). The caller clears the list.
        /// </summary>
        public static void ComputeSurroundingPositionsInNavmesh(ref List<Vector3> positions, int count, Vector3 center, bool randomizeRings = false)
        {
            if (positions == null)
            {
                positions = new List<Vector3>(count);
            }

            int ring = 1;
            int placed = 0;
            while (placed < count)
            {
                int ringCapacity = 6 * ring;
                int inRing = Mathf.Min(ringCapacity, count - placed);
                float radius = c_spacing * ring;
                float startAngle = randomizeRings ? Random.Range(0f, 2f * Mathf.PI) : 0f;
                // Fewer drops than the ring holds are spread over the whole ring.
                float step = 2f * Mathf.PI / inRing;

                for (int i = 0; i < inRing; ++i)
                {
                    float angle = startAngle + step * i;
                    positions.Add(new Vector3(center.x + Mathf.Sin(angle) * radius, center.y, center.z + Mathf.Cos(angle) * radius));
                }

                placed += inRing;
                ++ring;
            }
        }
    }
}
