using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Distance culling for decorative objects (spawned particles), on the main camera: every frame
    /// each registered CustomCulledObject is told whether it lies within m_cullingDistance of the
    /// camera, and shows or hides its content accordingly.
    /// </summary>
    public class CustomCullingGroup : MonoBehaviour
    {
        [SerializeField]
        private float m_cullingDistance = 40.0f;

        private readonly List<CustomCulledObject> m_culledObjects = new List<CustomCulledObject>();

        public void Register(CustomCulledObject culledObject)
        {
            if (culledObject != null && !m_culledObjects.Contains(culledObject))
            {
                m_culledObjects.Add(culledObject);
                culledObject.SetVisible(IsVisible(culledObject));
            }
        }

        public void Unregister(CustomCulledObject culledObject)
        {
            m_culledObjects.Remove(culledObject);
        }

        private void LateUpdate()
        {
            // Backwards: destroyed objects are dropped on the way.
            for (int i = m_culledObjects.Count - 1; i >= 0; --i)
            {
                CustomCulledObject culledObject = m_culledObjects[i];
                if (culledObject == null)
                {
                    m_culledObjects.RemoveAt(i);
                    continue;
                }

                culledObject.SetVisible(IsVisible(culledObject));
            }
        }

        private bool IsVisible(CustomCulledObject culledObject)
        {
            float distance = (culledObject.transform.position - transform.position).magnitude;
            return distance <= m_cullingDistance;
        }
    }
}
