using UnityEngine;

namespace WelroLor
{
    /// <summary>
    ///     Represents the current state of all types of action received by a gameCharacter
    /// </summary>
    [System.Serializable]
    public sealed class MightyActionFettersComponent
    {
        [SerializeField]
        private int m_ActionFetters;


        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        public MightyActionFettersComponent() { }

        /// <summary>
        ///     Constructor with initial fetter bits
        /// </summary>
        public MightyActionFettersComponent(int actionFetters)
        {
            m_ActionFetters = actionFetters;
        }
        #endregion

        /// <summary>
        ///     Set this action's fetter state
        /// </summary>
        /// <param name="actionFetter">Concerned action fetter</param>
        /// <param name="isFettered">new state</param>
        public void SetActionFetter(ActionEffectTypes actionFetter, bool isFettered)
        {
            SetActionFetter((int)actionFetter, isFettered);
        }
        /// <summary>
        /// The index is a bit position. For example, index 2 sets or clears the bit with value 4.
        /// It is only meaningful from 0 to 31.
        /// </summary>
        public void SetActionFetter(int actionFetterIndex, bool isFettered)
        {
            int fetterByteIndex = actionFetterIndex;
            int operand = 0;

            if (isFettered) {
                operand = 1 << fetterByteIndex;
                m_ActionFetters |= operand;
            }
            else {
                operand = ~(1 << fetterByteIndex);
                m_ActionFetters &= operand;
            }
        }

        public void SetAllActionFetter(bool isFettered)
        {
            if (isFettered) {
                // int.MaxValue sets bits 0 to 30 and leaves the sign bit clear. IsFetteredAll
                // compares against this exact value, so one fetter cleared afterwards makes it
                // false.
                m_ActionFetters = int.MaxValue;
            }
            else {
                m_ActionFetters = 0;
            }
        }

        /// <summary>
        ///     Returns true if this action if concerned
        /// </summary>
        /// <param name="actionFetter">Concerned action fetter</param>
        /// <returns>true if this action if concerned, else false</returns>
        public bool IsFettered(ActionEffectTypes actionFetter)
        {
            //Convention: bit == 0 -> action is not fettered, bit == 1 -> action is fettered
            return ((m_ActionFetters & 1 << GetActionFetterByteIndex(actionFetter)) == 0) ? false : true;
        }

        public bool IsFetteredAll()
        {
            return m_ActionFetters == int.MaxValue;
        }

        private int GetActionFetterByteIndex(ActionEffectTypes actionFetter)
        {
            return (int)actionFetter;
        }

        /// <summary>
        /// Returns the mask value for a single type, 2 to the power of its value. For example,
        /// value 3 gives 8, which the effect data uses as constructor masks.
        /// </summary>
        public static int GetActionFetterByteValue(ActionEffectTypes actionFetter)
        {
            return (int)Mathf.Pow(2, (float)actionFetter);
        }
    }
}
