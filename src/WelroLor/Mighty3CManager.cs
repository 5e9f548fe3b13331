/*
 * Routes game-flow calls to two child components: the entities manager and the camera manager.
 * Awake finds both among the children and registers the camera's Camera component with the
 * MightyDataManager singleton. Each frame, ManualUpdate drives the entities and ManualLateUpdate
 * drives the camera. The intro, outro, loading and retry methods pass each event to whichever
 * manager handles it, and some go to both.
 */
using UnityEngine.Events;
using UnityEngine;
using Rendavio;
using WelroLor;


namespace WelroLor
{
    public class Mighty3CManager : MonoBehaviourExtended
    {

      private WelroLorEntitiesManager m_entitiesManager;
      private MightyCameraManager       m_cameraManager;

      private void Awake()
      {
          m_entitiesManager = GetComponentInChildren<WelroLorEntitiesManager>();
          m_cameraManager = GetComponentInChildren<MightyCameraManager>();
                    
          // m_cameraManager is dereferenced here, so Awake throws if no MightyCameraManager is
          // among the children. The Camera must sit on that same GameObject, or null is stored.
          SingletonMonoBehaviour<MightyDataManager>.Instance.MainCamera = m_cameraManager.GetComponent<Camera>();
      }

      public override void ManualUpdate()
      {
        m_entitiesManager.ManualUpdate();
      }

      public override void ManualLateUpdate()
      {
        // The camera runs in the late pass, so it sees entity positions already updated this
        // frame, provided the caller calls ManualUpdate before ManualLateUpdate.
        m_cameraManager.ManualUpdate();
      }

      public void StartOutro(bool isVictoryOutro = true)
      {
        m_entitiesManager.StartOutro(isVictoryOutro);
        m_cameraManager.StartOutro();
      }

      public void RevivePlayer()
      {
        m_entitiesManager.RevivePlayer();
      }

      //------------------------------------------------------------
      // Level Loading
      //------------------------------------------------------------

      public void OnBeforeLoadingFloor()
      {
        m_entitiesManager.OnBeforeLoadingFloor();
      }

      public void OnFloorLoaded()
      {
        m_entitiesManager.OnFloorLoaded();
      }

      //------------------------------------------------------------
      // Intro
      //------------------------------------------------------------
      public void StartIntro(bool isFirstFloor)
      {
        // The camera intro plays only on the first floor, but the player is spawned on every
        // floor, and the same flag is passed through.
        if (isFirstFloor)
          m_cameraManager.StartIntro();
        m_entitiesManager.SpawnPlayer(isFirstFloor);
      }

      //------------------------------------------------------------
      // Boss Intro
      //------------------------------------------------------------
      public void StartBossIntro()
      {
        m_cameraManager.StartBossIntro();
      }

      //------------------------------------------------------------
      // Retry
      //------------------------------------------------------------

      public void RetryLevel()
      {
          m_entitiesManager.RetryLevel();
      }

      //------------------------------------------------------------
      // Start Game
      //------------------------------------------------------------

      public void StartGame()
      {
        m_cameraManager.StartGame();
      }
    }
}
