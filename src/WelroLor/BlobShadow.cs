/*
 * Stretches a flat shadow across the gap between two feet, measured on the horizontal plane, and
 * turns it to match. SetFeet and SetScaleFactor configure it. A caller must invoke
 * ManualLateUpdate every frame, because this class has no Unity update callback.
 */
using UnityEngine;

namespace WelroLor
{
  //Provides FakeShadowEffect
  public class BlobShadow : MonoBehaviour
  {
    private Transform m_leftFoot = null;
    private Transform m_rightFoot = null;

    private float m_scale = 1.0f;

    [SerializeField]
    private float m_xScaleConst = 1.5f;
    [SerializeField]
    private float m_yScaleFactor = 2.5f;
    [SerializeField]
    private float m_xScaleContract = 0.5f;

    public void SetFeet(Transform leftFoot, Transform rightFoot)
    {
      m_leftFoot = leftFoot;
      m_rightFoot = rightFoot;
    }

    public void SetActive(bool value)
    {
      gameObject.SetActive(value);
    }

    public void SetScaleFactor(float scaleFactor)
    {
      // Base width, for example factor 2 with the default constant 1.5 gives 3.
      m_scale = m_xScaleConst * scaleFactor;
    }

    public void ManualLateUpdate()
    {
      // Nothing changes until both feet are assigned and the object is active in the hierarchy.
      if(gameObject.activeInHierarchy && m_rightFoot && m_leftFoot)
      {
        Vector3 leftFootPosition  = m_leftFoot.position  - m_rightFoot.position;
        leftFootPosition.y = 0.0f;

        float length = leftFootPosition.magnitude;
        
        // Width shrinks and length grows as the feet spread. After SetScaleFactor(1), m_scale is
        // 1.5, and feet 1 apart give X = 1.5 - 0.5 = 1.0 and Y = max(1.5, 2.5) = 2.5.
        Vector3 scale = new Vector3(m_scale - (m_xScaleContract * length), (Mathf.Max(m_scale, length * m_yScaleFactor)), 1);
        transform.localScale = scale;
        // Faces along the flattened foot-to-foot direction, then tilts 90 degrees about X so the
        // shadow lies flat.
        transform.rotation = Quaternion.LookRotation(leftFootPosition) * Quaternion.Euler(90,0,0);
      }
    }
  }
}
