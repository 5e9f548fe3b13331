using WelroLor;
using UnityEngine;

namespace WelroLor
{
    /// <summary> Holder for a default profile, if we want to keep an copy of the base state in game for some process. </summary>
    public class DefaultPlayerProfileHolder : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the inspector and exposed read-only through PlayerProfile.
        /// </summary>
        [SerializeField]
        private MightyPlayerProfile DefaultPlayerProfile;

        public MightyPlayerProfile PlayerProfile
        {
            get { return DefaultPlayerProfile; }
        }

    }
}
