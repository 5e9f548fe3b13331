/*
 * Displays one material as a thumbnail, an optional count, rarity stars and an element-tinted
 * shadow and background. Initialize looks up the sprite, rarity and colours from shared data and
 * applies them all in one pass.
 */
namespace WelroLor
{
    using UnityEngine;
    using UnityEngine.UI;

    public class RecycledMaterialUI : MonoBehaviour
    {
        [SerializeField]
        Image m_materialThumbnail;

		[SerializeField]
		Text m_countText;

        [SerializeField]
        [Header("Stars")]
        GameObject m_rootStars;
        [SerializeField]
		Image[] m_stars;

        [SerializeField]
        [Header("Elemental color")]
        Image m_shadow;
        [SerializeField]
        Image m_background;

        /// <summary>
        /// Protected so derived classes can change the count template; UpdateCountText fills it.
        /// </summary>
        [SerializeField]
        protected string m_countTextStringFormat = "x{0}";

        [SerializeField]
        protected Rendavio.NumberFormatter.NumberFormat m_countTextNumberFormat = Rendavio.NumberFormatter.NumberFormat.BigNumber;

        MaterialType m_materialType;
        
        MaterialElement m_materialElement;

        public void Initialize(MaterialType materialType, MaterialElement materialElement, ulong count = 0)
        {
            m_materialType = materialType;
            m_materialElement = materialElement;

            var materialThumbnail = MightyCardData.GetMaterialThumbnail(materialType, materialElement);
            m_materialThumbnail.sprite = materialThumbnail;

            // A count of 0 hides the count text. Otherwise the number is formatted with
            // m_countTextNumberFormat and inserted into m_countTextStringFormat, so by default an
            // x precedes it.
            bool showCount = (count != 0);
            m_countText.gameObject.SetActive(showCount);

            if (showCount)
            {
                UpdateCountText(Rendavio.NumberFormatter.Format(count, m_countTextNumberFormat));
            }

            int rarity = GearMaterial.GetRarity(materialType);
            ShowRarity(rarity);

            ApplyElementalColors(materialElement);
        }

        protected void UpdateCountText(params object[] parameters)
        {
            m_countText.text = string.Format(m_countTextStringFormat, parameters);
        }

        private void ShowRarity(int rarity)
        {
            m_rootStars.SetActive(true);
            for ( int i = 0; i < m_stars.Length; i++)
            {
                var star = m_stars[i];
                // Stars are indexed from 0 and shown while i <= rarity, so rarity 2 shows the
                // first three stars. No rarity can show more stars than the array holds.
                bool active = i<=rarity;
                star.gameObject.SetActive(active);
            }
        }

        private void ApplyElementalColors(MaterialElement materialElement)
        {
            var cardColor = MightyCardData.GetCardColors(materialElement);
            m_shadow.color = cardColor.ShadowColor;
            m_background.color = cardColor.BackgroundColor;
        }
    }
}
