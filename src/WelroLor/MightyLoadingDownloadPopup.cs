/*
 * A confirmation popup that a caller's coroutine waits on before a download. If the saved opt-out
 * flag is set, it answers yes at once without appearing. Otherwise it shows itself, waits for the
 * back or download button, and stores the choice in ShouldDownload. It saves the opt-out only when
 * the user chose download with the checkbox ticked, then hides.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace WelroLor
{
    public class MightyLoadingDownloadPopup : MonoBehaviour
    {
        [SerializeField] Button backButton;
        [SerializeField] Button downloadButton;
        [SerializeField] Toggle dontAskCheckbox;

        /// <summary>
        /// Saved in PlayerPrefs as the integer 1 or 0, so the choice lasts across sessions.
        /// </summary>
        bool DontAskForDownloadAgain { get { return PlayerPrefs.GetInt("Mighty.DontAskDownload", 0) == 1; } set { PlayerPrefs.SetInt("Mighty.DontAskDownload", value ? 1 : 0); } }
        public bool ShouldDownload { get; private set; }

        public IEnumerator WaitForAnswer()
        {            
            if (DontAskForDownloadAgain)
            {
                ShouldDownload = true;
                yield break;
            }

            gameObject.SetActive(true);

            bool done = false;
            backButton.onClick.AddListener(() => {done = true; ShouldDownload = false;});
            downloadButton.onClick.AddListener(() => { done = true; ShouldDownload = true; });
            while (!done)
            {
                yield return null;
            }

            // Clears the runtime listeners added above, so the next call does not stack up
            // handlers from this one.
            backButton.onClick.RemoveAllListeners();
            downloadButton.onClick.RemoveAllListeners();

            // Choosing back clears the flag, even if the checkbox is ticked.
            DontAskForDownloadAgain = ShouldDownload && dontAskCheckbox.isOn;

            gameObject.SetActive(false);
        }
    }
}
