using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Colour set of a card face for one element.
    /// </summary>
    [Serializable]
    public struct CardColors
    {
        public Color BackgroundColor;
        public Color CornerColor;
        public Color ShadowColor;
    }
}
