using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// A requested character action, passed by ref. m_skillIndex is read for skills,
    /// m_customAction for custom actions (e.g. a buffered roll) and m_teleportPosition for
    /// teleports (a buffered roll keeps its direction there).
    /// </summary>
    public struct ActionParams
    {
        public ActionType m_actionType;
        public int m_skillIndex;
        public bool m_alwaysCast;
        public MightyCharacterAction m_customAction;
        public Vector3 m_teleportPosition;
    }
}
