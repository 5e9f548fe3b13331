/*
 * Extension helpers that copy a transform's children into a list and destroy them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    internal static class TransformHelper
    {
        public static List<Transform> ToList(this Transform list)
        {
            var arrayList = new List<Transform>();
            foreach (Transform t in list)
            {
                arrayList.Add(t);
            }
            return arrayList;
        }

        public static void DestroyChildren(this Transform transform)
        {
            // The loop walks a copied list rather than the hierarchy it is removing.
            foreach (Transform child in transform.ToList())
            {
                // In play mode, destruction is deferred until later in the frame, so the children
                // still count until then; edit mode must use DestroyImmediate.
                if (Application.isPlaying)
                {
                    GameObject.DestroyObject(child.gameObject);
                }
                else
                {
                    GameObject.DestroyImmediate(child.gameObject);
                }
            }
        }
    }
}
