/*
 * Camera manager for the game. It registers four camera men in fixed slots (game, intro, boss
 * intro and outro) and starts on the one set in the inspector. Its Start methods switch between
 * these shots.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class MightyCameraManager : CameraManager
    {
        [SerializeField]
        private MightyCameraMen m_initialCameraState;

        public MightyCameraManager() {}

        public override void Initialize(GameObject linkedEntity)
        {
            // One slot for each camera man registered in CreateGameCameras.
            m_nbCameraMen = 4;
            base.Initialize(linkedEntity);

            // Game Cameras.
            //  - Create the actual "Game" cameras

            CreateGameCameras();

            // "Game" camera "type" selection
            SetCamera((int)m_initialCameraState, true);
        }

        public override void CreateGameCameras()
        {
            // Each camera man is built with the entity passed to Initialize, so CreateGameCameras
            // must run after base.Initialize and before any SetCamera call.
            AddCameraMan(new GameCamera(this, m_linkedEntity), 
                         (int)MightyCameraMen.Game);

            AddCameraMan(new IntroCamera(this, m_linkedEntity), 
                         (int)MightyCameraMen.Intro);

            AddCameraMan(new BossIntroCamera(this, m_linkedEntity), 
                         (int)MightyCameraMen.BossIntro);

            AddCameraMan(new OutroCamera(this, m_linkedEntity), 
                         (int)MightyCameraMen.Outro);
        }

        public void StartIntro()
        {
            SetCamera((int)MightyCameraMen.Intro, false);   
        }

        public void StartOutro()
        {
            SetCamera((int)MightyCameraMen.Outro, false);
        }

        public void StartBossIntro()
        {
            SetCamera((int)MightyCameraMen.BossIntro, false);
        }

        public void StartGame()
        {
            SetCamera((int)MightyCameraMen.Game, false);
        }
    }
}
