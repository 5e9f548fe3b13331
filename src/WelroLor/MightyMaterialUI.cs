/*
 * Fills in a material tile: a thumbnail sprite for the type and element, an optional count label,
 * rarity stars, and a shadow and background tinted with the element's card colors. Initialize is
 * the single entry point and applies these in that order. The thumbnail Image and the count Text
 * must be assigned, otherwise Initialize throws partway through.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MightyMaterialUI : MonoBehaviour
    {
        [SerializeField]
        private Image m_materialThumbnail;

        /// <summary>
        /// Filled from Initialize's extra arguments; with the default format, a count of 5 shows as
        /// x5.
        /// </summary>
        [SerializeField]
        private string m_countTextStringFormat = "x{0}";

        [SerializeField]
        private Text m_countText;

        [Header("Stars")]
        [SerializeField]
        private GameObject m_rootStars;

        [SerializeField]
        private Image[] m_stars;

        [Header("Elemental color")]
        [SerializeField]
        private Image m_shadow;

        [SerializeField]
        private Image m_background;


        private MaterialType m_materialType;
        private MaterialElement m_materialElement;

        public virtual void Initialize(MaterialType materialType, MaterialElement materialElement, params object[] countParameters)
        {
            m_materialType = materialType;
            m_materialElement = materialElement;

            Sprite thumbnailSprite = MightyCardData.GetMaterialThumbnail(materialType, materialElement);

            // A missing thumbnail or count label throws before the stars and colors are changed.
            if (null == m_materialThumbnail)
            {
                throw new Exception("Material Thumbnail not defined.");
            }
            m_materialThumbnail.sprite = thumbnailSprite;

            if (null == m_countText)
            {
                throw new Exception("Count Text not defined.");
            }
            // Passing no count arguments hides the label; passing any shows it, with all of the
            // arguments handed to the format.
            bool shouldShowText = (0 < countParameters.Length);
            m_countText.gameObject.SetActive(shouldShowText);
            if (shouldShowText)
            {
                UpdateCountText(countParameters);
            }

            int rarity = GearMaterial.GetRarity(materialType);
            ShowRarity(rarity);

            ApplyElementalColors(materialElement);
        }

        protected void UpdateCountText(params object[] parameters)
        {
            m_countText.text = String.Format(m_countTextStringFormat, parameters);
        }

        private void ApplyElementalColors(MaterialElement materialElement)
        {
            //Apply elemental shadows
            CardColors elementalColor = MightyCardData.GetCardColors(materialElement);

            m_shadow.color = elementalColor.ShadowColor;
            m_background.color = elementalColor.BackgroundColor;
        }

        private void ShowRarity(int rarity)
        {
            m_rootStars.SetActive(true);
            for (int index = 0; index < m_stars.Length; index++)
            {
                Image star = m_stars[index];
                // Stars up to and including the rarity index are shown, so rarity 0 shows one star
                // and rarity 2 shows the first three; the remaining slots are hidden.
                bool isActive = (index <= rarity);
                star.gameObject.SetActive(isActive);
            }

        }
    }
}
