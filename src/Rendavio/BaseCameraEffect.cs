/*
 * Abstract base for camera effects. Each effect holds the CameraManager it acts on and a time
 * counter that subclasses set in Start and drive through ManualUpdate until it reports finished,
 * before Stop.
 */
using UnityEngine;

namespace Rendavio
{
    public abstract class BaseCameraEffect
    {
        /// <summary>
        /// Left to each subclass to interpret, for example as time remaining.
        /// </summary>
        protected float         m_currentTime;
        protected CameraManager m_cameraRef;

        public BaseCameraEffect(CameraManager cameraRef)
        {
            m_cameraRef     = cameraRef;
            m_currentTime   = 0;
        }

        public abstract void Start(ICameraEffectData data);

        /// <summary>
        /// Returns true if the effect is finished.
        /// </summary>
        public abstract bool ManualUpdate();

        public abstract void Stop();
    }
}
