/*
 * Shows a text tooltip at a given position and plays its appearance animation. Awake caches the
 * child Text, the Animator and the RectTransform, then hides the object. ShowTooltip activates it,
 * moves it, sets the text and fires the ShowTooltip trigger; HideTooltip deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
    public class StoryObjectiveTooltip : MonoBehaviour
    {
        //****************************************************************************
        // variables
        //****************************************************************************

        private Text m_text;
        private Animator m_animator;
        private RectTransform m_transform;

        /// <summary>
        /// Hashing once spares rehashing the trigger name on each call.
        /// </summary>
        private int m_triggerHash = Animator.StringToHash( "ShowTooltip" );

        //****************************************************************************
        // private methods
        //****************************************************************************

        private void Awake()
        {
            m_text = GetComponentInChildren<Text>();
            m_animator = GetComponent<Animator>();
            m_transform = (RectTransform) transform;
            
            gameObject.SetActive( false );
        }

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void ShowTooltip( string message, Vector3 position )
        {
            // Activation comes first so the Animator is active when the trigger is set.
            gameObject.SetActive( true );

            m_transform.position = position;
            m_text.text = message;

            m_animator.SetTrigger( m_triggerHash );
        }
 
        public void HideTooltip()
        {
            gameObject.SetActive( false );
        }
    }
}
