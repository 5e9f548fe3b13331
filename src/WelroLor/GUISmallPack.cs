/*
 * A small shop pack widget whose SetPrice fills the main price label and its currency icon from a
 * pack price. In-game currencies show the raw amount beside the matching menu sprite. Real-money
 * purchases show the store's formatted price and hide the icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GUISmallPack : MonoBehaviour
    {
        [SerializeField]
        public Image BackgroundImage;

        [SerializeField]
        public Text m_labelText;

        [SerializeField]
        public Button m_button;

        [SerializeField]
        public Image IconImage;

        [SerializeField]
        public Text m_subtitleText;

        [SerializeField]
        public Image m_subtitleIcon;

        [SerializeField]
        public Text m_mainPrice;

        [SerializeField]
        public Image m_mainPriceIcon;

#pragma warning disable 0649
        [SerializeField]
        public Text m_slashedPrice;
#pragma warning restore 0649

        /// <summary>
        /// Not serialized and not read by SetPrice; it only holds the pack assigned at runtime.
        /// </summary>
        [NonSerialized]
        public MenuShopPack m_pack;

        public void SetPrice(ShopPackPrice price, string sku)
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
            if (price.Currency != ShopPackCurrency.IAP)
            {
                m_mainPrice.text = price.Amount.ToString();
                m_mainPriceIcon.gameObject.SetActive(true);
                Sprite priceIcon = null;
                switch (price.Currency)
                {
                    case ShopPackCurrency.HC:
                        priceIcon = menuSystem.HardCurrencyTexture;
                        break;
                    case ShopPackCurrency.SC:
                        priceIcon = menuSystem.SoftCurrencyTexture;
                        break;
                    case ShopPackCurrency.HardGachaKey:
                        priceIcon = menuSystem.HardGachaKeyTexture;
                        break;
                    // Any other non-IAP currency leaves the sprite null while the icon object
                    // stays active.
                    default:
                        break;
                }
                m_mainPriceIcon.sprite = priceIcon;
            }
            else
            {
                ShopManager shopManager = MightyGlobalData.Instance.ShopManager;
                // The sku argument is used only in this IAP branch, to look up the store product.
                var productData = shopManager.GetStoreIAP(sku);
                if (null != productData)
                {
                    m_mainPrice.text = productData.FormatedPrice;
                }
                else
                {
                    // When the ShopManager returns no product for the SKU, the raw amount is shown
                    // with no currency symbol.
                    m_mainPrice.text = price.Amount.ToString();
                }
                m_mainPriceIcon.gameObject.SetActive(false);
            }
        }
    }
}
