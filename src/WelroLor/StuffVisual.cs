/*
 * Describes one piece of gear's look and slot: its mesh, thumbnail and type. LoadStuffVisual
 * fetches such an asset by GUID from the shared asset database and casts it to StuffVisual.
 */
using Rendavio;

namespace WelroLor
{
    public class StuffVisual : MightyScriptableObject
    {
        public GearSlot m_gearSlot;
        public GearType m_gearType;
        public GearElement m_element;
        [UnityEngine.Range(1, 4)]
        public byte m_tier;
        public string m_localizationID;
        public UnityEngine.GameObject m_mesh;
        public UnityEngine.Sprite m_thumbnailSprite;
        public RewardSource[] m_rewardSources;
        public StuffVisual()
        {

        }

        public static StuffVisual LoadStuffVisual( string stuffVisualGUID )
        {
            return (StuffVisual)MightyDatabase<string, string, MightyScriptableObject>.GetAsset( stuffVisualGUID, "Data/AssetDatabase" );
        }
    }
}
