using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Structure holding the data for the Shake effect.
    /// </summary>
    public struct ShakeEffectData : ICameraEffectData
    {
        public float ShakeDuration;
        public float ShakeFactor;
        public float ShakeDamping;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShakeEffectData(float shakeFactor, float shakeDamping, float shakeDuration)
        {
            ShakeFactor     = shakeFactor;
            ShakeDamping    = shakeDamping;
            ShakeDuration   = shakeDuration;
        }

        public float Duration { get { return ShakeDuration; } }
    }

    /// <summary>
    /// Shake Camera effect.
    /// This class describe how the camera should be shacked when ShakeCameraEffect is called.
    /// </summary>
    public sealed class ShakeCameraEffect : BaseCameraEffect
    {
        private float m_shakeFactor;
        private float m_shakeDamping;
        
        private Vector3 m_cameraOffset = Vector3.zero;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="camRef"></param>
        public ShakeCameraEffect(CameraManager camRef)
            : base(camRef)
        {
        }
        
        public override void Start(ICameraEffectData data)
        {
            // This unboxing cast throws if data is any other ICameraEffectData type.
            ShakeEffectData shakeData = (ShakeEffectData)data;

            // m_currentTime counts down here, starting at the duration.
            m_currentTime   = shakeData.ShakeDuration;
            m_shakeFactor   = shakeData.ShakeFactor;
            m_shakeDamping  = shakeData.ShakeDamping;
            m_cameraOffset  = Vector3.zero;
        }

        public override bool ManualUpdate()
        {
            m_currentTime -= Time.deltaTime;

            // Compute the offsets.
            float offsetX   = Random.value * m_shakeFactor;
            float offsetY   = Random.value * m_shakeFactor;

            // Set the deviation to the offset of the camera.
            m_cameraOffset  = m_cameraRef.transform.right * offsetX +
                              m_cameraRef.transform.up * offsetY;

            // Damp the camera offset.
            m_cameraOffset = ExtendedMath.Damping(Vector3.zero, m_cameraOffset,
                                                  Time.deltaTime, m_shakeDamping);

            // Update the camera offset.
            m_cameraRef.UpdateTransformationOffset(m_cameraOffset);

            // The offset from the last frame stays applied until Stop is called.
            return m_currentTime <= 0;
        }

        public override void Stop()
        {
            m_cameraRef.UpdateTransformationOffset(Vector3.zero);
        }
    }
}
