/*
 * Base for camera behaviours that a CameraManager switches between. Start seeds position and
 * target, ManualUpdate moves them each frame through ref parameters, and Stop ends the behaviour.
 */
using UnityEngine;

namespace Rendavio
{
    public abstract class CameraMan
    {
        protected CameraManager m_cameraManager;

        public CameraMan(CameraManager manager, GameObject linkedEntity)
        {
            m_cameraManager = manager;
        }


        public abstract void Start( ref Vector3 newPos, ref Vector3 newTarget);
        public abstract void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget);
        public abstract void Stop();
    }
}
