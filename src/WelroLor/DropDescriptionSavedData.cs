using System;

namespace WelroLor
{
    /// <summary>
    /// Saved runtime state of one drop table entry: its replacement and guarantee counters and the
    /// times their daily rules last reset.
    /// </summary>
    [Serializable]
    public class DropDescriptionSavedData
    {
        private int m_pickedCount;
        private long m_replacementTime;
        private int m_drawCountSincePicked;
        private long m_guarantedTime;

        /// <summary>
        /// Gives the saved state back to an entry being loaded.
        /// </summary>
        public void AssignData(DropDescription dropDescription)
        {
            dropDescription.PickedCount = m_pickedCount;
            dropDescription.ReplacementTime = DateTime.FromBinary(m_replacementTime);
            dropDescription.DrawCountSincePicked = m_drawCountSincePicked;
            dropDescription.GuarantedTime = DateTime.FromBinary(m_guarantedTime);
        }

        public void CopyFrom(DropDescription dropDescription)
        {
            m_pickedCount = dropDescription.PickedCount;
            m_replacementTime = dropDescription.ReplacementTime.ToBinary();
            m_drawCountSincePicked = dropDescription.DrawCountSincePicked;
            m_guarantedTime = dropDescription.GuarantedTime.ToBinary();
        }
    }
}
