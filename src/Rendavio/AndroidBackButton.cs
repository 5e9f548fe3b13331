/*
 * Handles the Android back key, which Unity reports as Escape. Each frame, a released Escape key
 * runs the assigned callback, or shows the quit popup when no callback is set. Quitting releases
 * the native service singleton before calling Application.Quit.
 */
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Template to integrate appropriately back button action into Unity3D for android.
    /// </summary>
    public class AndroidBackButton : MonoBehaviour
    {
        public AndroidBackButtonCallback Callback;
        [SerializeField]
        private GameObject m_quitPopup;

        public void ShowPopup()
        {
            m_quitPopup.SetActive(true);
        }

        public void ClosePopup()
        {
            m_quitPopup.SetActive(false);
        }

        public void QuitApplication()
        {
            Rendavio.Online.ManualSingleton<Rendavio.Online.UbiServices.Native.NativeUbiService>.Instance.Release();
            Application.Quit();
        }

        public void Update()
        {
            if(Input.GetKeyUp(KeyCode.Escape))
            {
                if(Callback != null)
                {
                    Callback.Invoke();
                }
                else
                {
                    ShowPopup();
                }                
            }
        }
    }
}
