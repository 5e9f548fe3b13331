/*
 * Modal error popup: Show fills in the title and message and activates the object, and pressing
 * either the OK button or the background hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MightyErrorPopup : MonoBehaviour
    {
        [SerializeField]
        private Button m_backgroundButton;

        [SerializeField]
        private Button m_okButton;

        [SerializeField]
        private Text m_titleText;

        [SerializeField]
        private Text m_contentText;

        private static readonly string s_defaultErrorName = "Mighty Error!";

        private void Start()
        {
            // Clearing first leaves each button with only this handler, whatever listeners were
            // set up in the scene.
            m_okButton.onClick.RemoveAllListeners();
            m_okButton.onClick.AddListener(OnUserValidates);

            m_backgroundButton.onClick.RemoveAllListeners();
            m_backgroundButton.onClick.AddListener(OnUserCancels);
        }

        private void OnUserValidates()
        {
            _Quit();
        }

        private void OnUserCancels()
        {
            _Quit();
        }

        private void _Quit()
        {
            gameObject.SetActive(false);
        }

        public void Show(string errorMsg, string errorName = null)
        {
            // A null name falls back to the default title; an empty string is shown as given.
            if (errorName == null)
            {
                errorName = s_defaultErrorName;
            }
            m_titleText.text = errorName;
            m_contentText.text = errorMsg;
            gameObject.SetActive(true);
        }
    }
}
