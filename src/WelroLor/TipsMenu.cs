/*
 * Shows or hides the tips panel by activating or deactivating its own game object.
 */
using UnityEngine;


namespace WelroLor
{
    public class TipsMenu : MonoBehaviour
    {
        //****************************************************************************
        // public methods
        //****************************************************************************

        public void ShowTips()
        {
            gameObject.SetActive( true );
        }

        public void HideTips()
        {
            gameObject.SetActive( false );
        }
    }
}
