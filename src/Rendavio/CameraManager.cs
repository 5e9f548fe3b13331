/*
 * Moves the Unity camera this component sits on. One active CameraMan, chosen from an array,
 * computes the position and target each frame; offsets are then added and camera effects updated
 * before the transform is written. Subclasses set m_nbCameraMen, call Initialize to size the array
 * and reset state, fill it through CreateGameCameras and AddCameraMan, and select the first camera
 * with SetCamera(index, true). After that, each ManualUpdate call asks the current camera man for
 * new values, runs CameraEffects, and then positions and orients the transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    [RequireComponent (typeof(Camera))]
    public abstract class CameraManager : SingletonMonoBehaviour<CameraManager>
    {
        [SerializeField] protected GameObject m_linkedEntity;

        private CameraEffects m_cameraEffects;


        //! All CamMan will be created at start but each CamMan has its own way of initialize at this point
        protected int m_nbCameraMen;
        /// <summary>
        /// Allocated by Initialize from m_nbCameraMen, so that count must be set before Initialize
        /// runs; AddCameraMan writes into it by index.
        /// </summary>
        protected CameraMan[] m_cameraMen;
        protected CameraMan m_currentCameraMan;

        /// <summary>
        /// Raw position and look-at target that the current camera man computes through ref
        /// parameters. Offsets are added only when the transform is written, so they never
        /// accumulate here.
        /// </summary>
        protected Vector3 m_currentPosition;
        protected Vector3 m_currentTarget;

        protected Vector3 m_currentPositionOffset;
        protected Vector3 m_currentTargetOffset;

        protected CameraManager() { }
   
        void Awake()
        {
            // Created in Awake so the effects exist before any ManualUpdate or StartCameraEffect
            // call.
            m_cameraEffects = new CameraEffects(this);
        }

        virtual public void Initialize(GameObject linkedEntity)
        {
            m_cameraMen = new CameraMan[m_nbCameraMen];

            m_currentPosition = Vector3.zero;
            m_currentTarget = Vector3.zero;
            m_currentPositionOffset = Vector3.zero;
            m_currentTargetOffset = Vector3.zero;

            m_linkedEntity = linkedEntity;
        }

        //! Each game creates and adds its own camera men here
        public abstract void CreateGameCameras();

        public void ManualUpdate()
        {
            // The camera man overwrites position and target in place; SetCamera must have chosen
            // m_currentCameraMan before the first call.
            m_currentCameraMan.ManualUpdate(m_linkedEntity, ref m_currentPosition, ref m_currentTarget);


            m_cameraEffects.UpdateCameraEffects();

            // Offsets are added to temporary values: position (0,5,-10) with offset (0,1,0) puts
            // the camera at (0,6,-10), while m_currentPosition stays (0,5,-10).
            UpdateTransformation(m_currentPosition + m_currentPositionOffset, m_currentTarget + m_currentTargetOffset);
        }

        public void UpdateTransformationOffset(Vector3 positionOffset, Vector3 targetPositionOffset)
        {
            m_currentPositionOffset = positionOffset;
            m_currentTargetOffset = targetPositionOffset;
        }

        /// <summary>
        /// Using the same offset for camera and target shifts the whole view without changing its
        /// direction.
        /// </summary>
        public void UpdateTransformationOffset( Vector3 offset )
        {
            this.UpdateTransformationOffset(offset, offset);
        }

        void UpdateTransformation(Vector3 position, Vector3 targetPosition)
        {
            transform.position = position;
            transform.LookAt(targetPosition);
        }

        public void StartCameraEffect( CameraEffectType effect, ICameraEffectData data)
        {
            m_cameraEffects.StartCameraEffect(effect, data);
        }

        public void AddCameraMan(CameraMan cameraMan, int cameraIndex)
        {
            m_cameraMen[cameraIndex] = cameraMan;
        }

        public void SetLinkedEntity(GameObject linkedEntity)
        {
            m_linkedEntity = linkedEntity;
        }

        public void SetCamera( int cameraManIndex, bool setAsDefault = false )
        {
            // There is no current camera man to stop on the first selection, which is why callers
            // pass true then.
            if (!setAsDefault)
            {
                m_currentCameraMan.Stop();
            }

            m_currentCameraMan = m_cameraMen [cameraManIndex];
            // The new camera man gets the last position and target by ref, so it may start from
            // them or replace them.
            m_currentCameraMan.Start(ref m_currentPosition, ref m_currentTarget);
        }

        public bool IsShaking()
        {
            return m_cameraEffects.IsShaking();
        }

        IEnumerator ShakeTestingCoroutine()
        {
            while (true)
            {
                m_cameraEffects.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(0.4f, 0.1f, 0.2f));
                yield return new WaitForSeconds(2.0f);
            }
        }
    }
}
