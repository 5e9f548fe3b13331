// Stand-in for the Unity engine: Camera (a perspective model from its transform, fieldOfView and the Screen size; nothing is drawn).
namespace UnityEngine
{
    // Screen points are pixels from the bottom-left corner, z the distance along the camera's forward axis.
    public sealed class Camera : Behaviour
    {
        private const string k_mainCameraTag = "MainCamera";

        private float m_fieldOfView = 60f;
        private float m_nearClipPlane = 0.3f;
        private RenderTexture m_targetTexture;
        private Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                foreach (Camera camera in cameras)
                {
                    if (camera.CompareTag(k_mainCameraTag))
                    {
                        return camera;
                    }
                }
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        // Nothing renders here, so the camera "rendering now" is the main one.
        public static Camera current
        {
            get { return main; }
        }

        // Enabled cameras on active objects, in creation order.
        public static Camera[] allCameras
        {
            get
            {
                Camera[] found = FindObjectsOfType<Camera>();
                return System.Array.FindAll(found, c => c.enabled);
            }
        }

        public RenderTexture targetTexture
        {
            get { return m_targetTexture; }
            set { m_targetTexture = value; }
        }

        public Color backgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = value; }
        }

        // The screen, or the target texture while one is set.
        public int pixelWidth
        {
            get { return m_targetTexture != null ? m_targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return m_targetTexture != null ? m_targetTexture.height : Screen.height; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            float halfHeight = depth * HalfFovTangent();
            float halfWidth = halfHeight * Aspect();
            float x = (local.x / halfWidth + 1f) * 0.5f * pixelWidth;
            float y = (local.y / halfHeight + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float depth = position.z;
            float halfHeight = depth * HalfFovTangent();
            float halfWidth = halfHeight * Aspect();
            float x = (position.x / pixelWidth * 2f - 1f) * halfWidth;
            float y = (position.y / pixelHeight * 2f - 1f) * halfHeight;
            return transform.position + transform.rotation * new Vector3(x, y, depth);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        // From the near plane, through the screen point, away from the camera.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_nearClipPlane));
            return new Ray(origin, (origin - transform.position).normalized);
        }

        private float HalfFovTangent()
        {
            return Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        private float Aspect()
        {
            return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
        }
    }
}
