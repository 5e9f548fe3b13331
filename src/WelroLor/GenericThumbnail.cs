using System;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Generic card picture of a gear type and its shadow.
    /// </summary>
    [Serializable]
    public struct GenericThumbnail
    {
        public Sprite Thumbnail;
        public Sprite Shadow;
    }
}
