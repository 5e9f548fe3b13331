using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// A UI Graphic that draws nothing but still takes raycasts: an invisible hit area (the skill
    /// buttons of the menu toggle its raycastTarget).
    /// </summary>
    public class NonDrawingGraphic : Graphic
    {
    }
}
