using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// A screen area that accepts touches, given in screen fractions (0,0 bottom left to 1,1 top
    /// right). The default covers the whole screen.
    /// </summary>
    public class TouchZone : MonoBehaviourExtended
    {
        [SerializeField]
        private Vector2 m_zoneMin = new Vector2(0f, 0f);

        [SerializeField]
        private Vector2 m_zoneMax = new Vector2(1f, 1f);

        /// <summary>
        /// True when the pixel position lies inside the zone, edges included.
        /// </summary>
        public bool Contains(Vector2 position)
        {
            if (Screen.width <= 0 || Screen.height <= 0)
            {
                return false;
            }

            float x = position.x / Screen.width;
            float y = position.y / Screen.height;
            return x >= m_zoneMin.x && x <= m_zoneMax.x && y >= m_zoneMin.y && y <= m_zoneMax.y;
        }
    }
}
