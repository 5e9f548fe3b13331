/*
 * Tags a GameObject with a serialized GameplayElementType that can be read and changed at runtime.
 */
using UnityEngine;

namespace WelroLor
{
    public class GameplayElement : MonoBehaviour
    {
        [SerializeField]
        private GameplayElementType m_elementType;

        public GameplayElementType ElementType
        {
            get { return m_elementType; }
            set { m_elementType = value; }
        }
    }
}
