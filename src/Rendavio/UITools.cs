/*
 * Scales a UI element uniformly so its height matches its parent's height, with the width
 * following the same factor.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Rendavio
{
    static public class UITools
    {

        static public void FitToParentHomothetically(GameObject goChild, GameObject goParent)
        {
            RectTransform rectTransformChild = goChild.GetComponent<RectTransform>();
            RectTransform rectTransformParent = goParent.GetComponent<RectTransform>();

            FitToParentHomothetically(rectTransformChild, rectTransformParent);
        }


        static public void FitToParentHomothetically(RectTransform rectTransformChild, RectTransform rectTransformParent)
        {
            // Parent height 200 and child height 50 give scale (4,4,4). Rect sizes ignore
            // localScale, so repeated calls do not compound, and a zero child height makes the
            // factor infinite or NaN.
            Vector3 scale = Vector3.one * rectTransformParent.rect.size.y / rectTransformChild.rect.size.y;

            rectTransformChild.localScale = scale;
        }

    }    
}
