using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// One recorded input: where and when it started, and where and when it was last seen.
    /// </summary>
    public struct TapInput
    {
        private Vector2 m_initialPosition;
        private float m_initialTimestamp;
        private Vector2 m_position;
        private float m_timestamp;

        public TapInput(int inputId, Vector2 position, float timeStamp)
        {
            m_initialPosition = position;
            m_initialTimestamp = timeStamp;
            m_position = position;
            m_timestamp = timeStamp;
        }

        public Vector2 InitialPosition { get { return m_initialPosition; } }
        public float InitialTimestamp { get { return m_initialTimestamp; } }
        public Vector2 Position { get { return m_position; } }
        public float Timestamp { get { return m_timestamp; } }

        /// <summary>
        /// The same input seen again later; the start point is kept.
        /// </summary>
        public TapInput MovedTo(Vector2 position, float timeStamp)
        {
            TapInput moved = this;
            moved.m_position = position;
            moved.m_timestamp = timeStamp;
            return moved;
        }
    }
}
