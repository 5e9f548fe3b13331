/*
 * Shows the given message and holds the caller's coroutine until the back button is clicked. It
 * then removes the runtime listener and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace WelroLor
{
    public class MightyLoadingErrorPopup : MonoBehaviour
    {
        [SerializeField] Button backButton;
        [SerializeField] Text contentText;

        public IEnumerator WaitForAnswer(string content)
        {
            contentText.text = content;
            gameObject.SetActive(true);

            bool done = false;
            backButton.onClick.AddListener(() => { done = true;});
            while (!done)
            {
                yield return null;
            }

            backButton.onClick.RemoveAllListeners();

            gameObject.SetActive(false);
        }
    }
}
