using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Class which manages the camera effects.
    /// </summary>
    public class CameraEffects
    {
        private CameraManager m_cameraRef;
        
        // All the effects.
        private Dictionary<int, BaseCameraEffect> m_effects;
        
        // All the current effects.
        private List<BaseCameraEffect> m_currentEffects;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cameraRef"></param>
        public CameraEffects(CameraManager cameraRef)
        {
            m_cameraRef = cameraRef;

            m_currentEffects = new List<BaseCameraEffect>();

            m_effects = new Dictionary<int, BaseCameraEffect>();
            // Each effect type maps to one shared instance, so starting the same type twice
            // restarts that instance.
            m_effects.Add((int)CameraEffectType.Shake, new ShakeCameraEffect(m_cameraRef));
        }

        /// <summary>
        /// IsShaking.
        /// </summary>
        public bool IsShaking()
        {
            return m_currentEffects.Contains(m_effects[(int)CameraEffectType.Shake]);
        }

        /// <summary>
        /// Starts a camera effect.
        /// </summary>
        /// <param name="effectType">The effect type to start.</param>
        /// <param name="data">The data related to this specific camera effect.</param>
        public void StartCameraEffect(CameraEffectType effectType, ICameraEffectData data)
        {
            BaseCameraEffect effect = m_effects[(int)effectType];
            // Starting an effect that is already running adds it to the list a second time, and it
            // then gets updated twice per frame.
            m_currentEffects.Add(m_effects[(int)effectType]);
            
            effect.Start(data);
        }

        /// <summary>
        /// Stops a specific camera effect.
        /// </summary>
        /// <param name="effect">The effect to stop.</param>
        public void StopCameraEffect(BaseCameraEffect effect)
        {
            effect.Stop();
            m_currentEffects.Remove(effect);
        }

        /// <summary>
        /// Stops all the current camera effects.
        /// </summary>
        public void ClearCameraEffects()
        {
            int nbEffects = m_currentEffects.Count;
            // The loop goes backward because StopCameraEffect removes entries from the list being
            // walked.
            for (int i = nbEffects - 1;i >= 0;--i)
                StopCameraEffect(m_currentEffects[i]);

            m_currentEffects.Clear();
        }

        /// <summary>
        /// Update all the current camera effects.
        /// </summary>
        public void UpdateCameraEffects()
        {
            int nbEffects = m_currentEffects.Count;
            // The loop goes backward so that effects finishing during the pass can be removed
            // without skipping any.
            for (int i = nbEffects - 1;i >= 0;--i)
            {
                BaseCameraEffect effect = m_currentEffects[i];
                bool isFinished = effect.ManualUpdate();
                
                if (isFinished)
                    StopCameraEffect(effect);
            }
        }
    }
}
