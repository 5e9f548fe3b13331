/*
 * Shows a material count against a rank-up cost on a clickable button, colouring the count by
 * whether enough is available.
 */
namespace WelroLor
{
    using UnityEngine;
    using UnityEngine.UI;


    public class RankUpMaterialButton : MightyMaterialUI
    {
        [SerializeField]
        Button m_materialButton;

        [SerializeField]
        [Header("Count colors")]
        Color m_negativeColor = new Color(0.7f,0f,0f);

        [SerializeField]
        Color m_positiveColor = new Color(0f, 0.7f, 0.7f);

        public void Initialize(uint cost, uint available, MaterialType materialType, MaterialElement materialElement)
        {
            // Listeners are cleared first so repeated Initialize calls leave a single click
            // handler.
            m_materialButton.onClick.RemoveAllListeners();
            m_materialButton.onClick.AddListener(ShowMaterialRedirectPopup);

            // The colour is chosen before clamping, so it reflects the real shortfall. Cost 5 with
            // 8 available shows 5 in the positive colour; with 3 available it shows 3 in the
            // negative colour. The colour is passed on as a hex RGB string.
            var varColor = cost > available ? m_negativeColor : m_positiveColor;
            available = System.Math.Min(available, cost);
            string outputStr = ColorUtility.ToHtmlStringRGB(varColor);
            

            base.Initialize(materialType, materialElement, outputStr, available, cost);

        }

        private void ShowMaterialRedirectPopup()
        {
            global::Debug.LogError("REDIRECT is not implemented yet!", null);
        }
    }
}
