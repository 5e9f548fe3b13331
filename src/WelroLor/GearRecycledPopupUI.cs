using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Shows the result of recycling gear: the soft currency earned with separators, and one entry
    /// for each material type and element pair that has a non-zero count. ShowPopup stores the
    /// results and rebuilds the layout before showing the object; the close button only deactivates
    /// it.
    /// </summary>
    public class GearRecycledPopupUI : MonoBehaviour
    {
        //-----------------------------------
        // SERIALIZED
        [SerializeField] private RectTransform m_recycledMaterialsLayout;
        [SerializeField] private GameObject m_recycledMaterialPrefab;

        [SerializeField] private GameObject m_potentialMaterialsRoot;

        [SerializeField] private Text m_softCurrencyText;

        [SerializeField] private NumberFormatter.NumberFormat m_recycledMaterialCountFormat = NumberFormatter.NumberFormat.BigNumber;

        //-----------------------------------
        // RUNTIME
        private GearRecycleResults m_results;

        //-----------------------------------
        // PUBLIC
        public void ShowPopup(GearRecycleResults results)
        {
            m_results = results;

            // The layout is rebuilt before the object is activated, so the popup never appears
            // with old entries.
            _Refresh();

            this.gameObject.SetActive(true);
        }

        public void HidePopup()
        {
            this.gameObject.SetActive(false);
        }

        //-----------------------------------
        // PRIVATE
        private void _Refresh()
        {
            UpdateRewardsLayout();
        }

        private void UpdateRewardsLayout()
        {
            // The currency total is always written, even when no materials were produced.
            m_softCurrencyText.text = NumberFormatter.Format(m_results.SoftCurrency, NumberFormatter.NumberFormat.Separators);

            // Removes the previous popup's material entries so the layout lists only the current
            // results.
            TransformHelper.DestroyChildren(m_recycledMaterialsLayout);

            bool containsAnyMaterial = m_results.ContainsAnyMaterial();
            // When there are no materials, their whole section is hidden and the loop is skipped.
            m_potentialMaterialsRoot.SetActive(containsAnyMaterial);

            if(!containsAnyMaterial)
            {
                return;
            }
            
            // Checks each type and element pair below Count and adds an entry only for counts
            // above zero.
            for(MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
            {
                for(MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
                {
                    ulong count = m_results.GetMaterialCount(materialType, materialElement);
                    if(count > 0)
                    {
                        AddRecycledMaterial(materialType, materialElement, count);
                    }
                }
            }
        }

        private void AddRecycledMaterial(MaterialType materialType, MaterialElement materialElement, ulong count)
        {
            GameObject materialGo = GameObject.Instantiate(m_recycledMaterialPrefab, m_recycledMaterialsLayout, false);
            MightyMaterialUI materialUI = materialGo.GetComponent<MightyMaterialUI>();
            // The count uses the serialized number format, which is BigNumber by default.
            materialUI.Initialize(materialType, materialElement, NumberFormatter.Format(count, m_recycledMaterialCountFormat));
        }

        public void OnCloseButtonTapped()
        {
            HidePopup();
        }
    }
}
