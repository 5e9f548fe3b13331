using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// GameObject creation and destruction used when floors and rooms are built and cleared.
    /// </summary>
    public static class ObjectHelpers
    {
        public static GameObject InstanciatePrefab(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (prefab == null)
            {
                return null;
            }
            return (GameObject)Object.Instantiate(prefab, position, rotation);
        }

        /// <summary>
        /// Destroys at once in the editor (also outside play mode), else at the end of the frame.
        /// A null or already destroyed object is ignored.
        /// </summary>
        public static void DestroyObject(this GameObject go)
        {
            if (go == null)
            {
                return;
            }

            if (Application.isEditor)
            {
                Object.DestroyImmediate(go);
            }
            else
            {
                Object.Destroy(go);
            }
        }

        /// <summary>
        /// Destroys every object of the list; the list itself is left as it is.
        /// </summary>
        public static void DestroyObjects(List<GameObject> gameObjects)
        {
            if (gameObjects == null)
            {
                return;
            }

            for (int i = 0; i < gameObjects.Count; ++i)
            {
                DestroyObject(gameObjects[i]);
            }
        }
    }
}
