using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Loads scenes by build index for MainProcess (on the same object, in the base scene 0). The
    /// base scene stays: a scene is loaded additively, made active, then the scene it replaces is
    /// unloaded (never scene 0). Loading scene 0 itself restarts the app with a single load. The
    /// progress goes to a Text as a percentage, and the watcher is called once the new scene is in
    /// place.
    /// </summary>
    public class LoadScene : MonoBehaviour
    {
        private const int BaseSceneIndex = 0;

        public void StartLoadScene(int sceneToLoad, int currentScene, Text progressionText, OnSceneLoaded onSceneLoaded)
        {
            StartCoroutine(LoadSceneCoroutine(sceneToLoad, currentScene, progressionText, onSceneLoaded));
        }

        private IEnumerator LoadSceneCoroutine(int sceneToLoad, int currentScene, Text progressionText, OnSceneLoaded onSceneLoaded)
        {
            if (progressionText != null)
            {
                progressionText.enabled = true;
            }
            ShowProgress(progressionText, 0.0f);

            if (sceneToLoad == BaseSceneIndex)
            {
                // Back to the base scene: everything not kept by DontDestroyOnLoad ends, this
                // object too, so the watcher is called before.
                ShowProgress(progressionText, 1.0f);
                if (onSceneLoaded != null)
                {
                    onSceneLoaded();
                }
                SceneManager.LoadScene(BaseSceneIndex);
                yield break;
            }

            AsyncOperation loading = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
            if (loading == null)
            {
                // Not a scene of the build: the engine has logged it, the current scene stays.
                yield break;
            }

            while (!loading.isDone)
            {
                ShowProgress(progressionText, loading.progress);
                yield return null;
            }
            ShowProgress(progressionText, 1.0f);

            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneToLoad));

            if (currentScene != BaseSceneIndex && currentScene != sceneToLoad && currentScene >= 0)
            {
                AsyncOperation unloading = SceneManager.UnloadSceneAsync(currentScene);
                if (unloading != null)
                {
                    while (!unloading.isDone)
                    {
                        yield return null;
                    }
                }
            }

            if (onSceneLoaded != null)
            {
                onSceneLoaded();
            }
        }

        private static void ShowProgress(Text progressionText, float progress)
        {
            if (progressionText != null)
            {
                progressionText.text = string.Format("{0}%", Mathf.RoundToInt(Mathf.Clamp01(progress) * 100.0f));
            }
        }
    }
}
