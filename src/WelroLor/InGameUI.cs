/*
 * Acts as the top-level in-game HUD: it finds the parent animator and canvas, a child thumb
 * handler and a child GameCanvas, and forwards initialization, reset, per-tick updates and effect
 * toggles to them. SendUIMessage fires the given string as a trigger on the parent animator. Start
 * must have run before Initialize, ResetGUI or ManualUpdate, since it sets the child references
 * they use.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Legacy class. The game have two versions of the InGameUI, the legacy one and this one.
    /// </summary>
    public class InGameUI : MonoBehaviourExtended
    {
        /***************************************************
         * Member
         */
        private Animator m_transitioner;
        private ThumbHandler m_thumbHandler;
        private Canvas m_ingameCanvas;
        private GameCanvas m_GameCanvas;
        [SerializeField] private StoryReviveUI m_reviveUI;

        /***************************************************
        * Methods
        */

        private void Awake()
        {
            m_transitioner = GetComponentInParent<Animator>();
            m_ingameCanvas = GetComponentInParent<Canvas>();
        }

        //This class starts lates than gamerenderer
        void Start()
        {
            m_thumbHandler = GetComponentInChildren<ThumbHandler>();
            // The thumb handler receives the parent canvas found in Awake, so Awake must run
            // before this.
            m_thumbHandler.Initialize(m_ingameCanvas);

            // Passing true finds the GameCanvas even while its object is inactive.
            m_GameCanvas = GetComponentInChildren<GameCanvas>(true);
        }

        public void Initialize()
        {
            m_GameCanvas.Initialize();
        }
               
        public void ResetGUI()
        {
            m_GameCanvas.ResetGUI();
        }

        public void SendUIMessage(string message)
        {
            m_transitioner.SetTrigger(message);
        }

        public override void ManualUpdate()
        {
            m_thumbHandler.ManualUpdate();
            m_GameCanvas.ManualUpdate();
        }

        #region FxMethods
        public void ShowHudEffects()
        {
            m_GameCanvas.ShowEffects();
        }

        public void HideHudEffects()
        {
            m_GameCanvas.HideEffects();
        }
        #endregion

        #region StoryModeMethods
        public void SetStoryReviveUI()
        {
            m_reviveUI.SetReviveButtonInteractable();
        }
        #endregion
    }
}
