using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Base behaviour for objects that the game loop updates itself, in its own order, instead of
    /// through Unity's Update. Both calls do nothing unless overridden.
    /// </summary>
    public class MonoBehaviourExtended : MonoBehaviour
    {
        public virtual void ManualUpdate()
        {
        }

        public virtual void ManualLateUpdate()
        {
        }
    }
}
