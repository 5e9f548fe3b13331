using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Script which force its owner to keep its original rotation each update.
    /// </summary>
    public class LocalRotationAsWorldRotationComponent : MonoBehaviourExtended
    {
        private Quaternion m_rotationBackup = Quaternion.identity;
        
        private void Start()
        {
            // The world rotation is captured once on Start and then reapplied every frame, so
            // rotation inherited from the parent is cancelled.
            m_rotationBackup = transform.rotation;
        }

        private void Update()
        {
            transform.rotation = m_rotationBackup;
        }
    }
}
