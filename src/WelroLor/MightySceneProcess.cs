/*
 * When the scene holding this object is the active scene, Awake additively loads the scene at
 * build index 0; InstantiateElement creates a prefab only when no object of type T exists.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class MightySceneProcess : MonoBehaviourExtended
	{
		bool m_isStartingScene;

		void Awake()
		{
			m_isStartingScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene() == gameObject.scene;

			if (m_isStartingScene)
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene(0, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			}
		}
		
		void InstantiateElement<T>(GameObject prefab)
		{
			if (Object.FindObjectsOfType(typeof(T)).Length == 0)
			{
				Instantiate(prefab);
			}
		}
	}
}
