/*
 * Base asset type for shop packs, implementing IIapPack so IAPManager can find packs by sku,
 * consume repeatable ones and read the IAP price. Subclasses give the pack and override its type,
 * availability, sku and one-time status; static helpers map shop currencies to player currencies
 * and pick a payable price.
 */
using Rendavio;

namespace WelroLor
{
	[System.Serializable]
	public class ShopPackPrice
	{
		public ShopPackCurrency Currency;
		public float Amount;
	}

	public abstract class ShopPack : MightyScriptableObject, IIapPack
	{
		public const string c_ShopPackDataPath = "Data/Shop/ShopPacks/";

		#region Child Data

		public ShopPackPrice[] m_prices;
		#endregion

		#region virtual
		public abstract void GivePack();

		/// <summary>
		/// Returns the type of package it is.
		/// </summary>
		/// <returns>The shop pack type.</returns>
		public virtual ShopPackType GetShopPackType()
		{
			return ShopPackType.Empty;
		}

		/// <summary>
		/// Returns if this pack is available to be bought.
		/// </summary>
		public virtual bool IsPackAvailable()
		{
			return true;
		}

		public virtual string GetSku()
		{
			return string.Empty;
		}

		public virtual bool IsOneTime()
		{
			// False lets IAPManager consume the purchase so the pack can be bought again.
			return false;
		}
		#endregion

		#region public
		public ShopPackPrice GetFirstPrice()
		{
			// Throws on an empty price list, as does GetLastPrice.
			return m_prices[0];
		}

		public ShopPackPrice GetLastPrice()
		{
			return m_prices[m_prices.Length - 1];
		}

		public float GetIAPPrice()
		{
			// First IAP-currency amount, or 0 if none; IAPManager sends it as the validation
			// price.
			for ( int i = 0; i < m_prices.Length; ++i ) {
				if ( m_prices[i].Currency == ShopPackCurrency.IAP ) {
					return m_prices[i].Amount;
				}
			}
			return 0;
		}

		public static MightyCurrencyType ConvertCurrencyType( ShopPackCurrency currency )
		{
			switch ( currency ) {
				case ShopPackCurrency.SC:
					return MightyCurrencyType.Soft;
				case ShopPackCurrency.HC:
					return MightyCurrencyType.Hard;
				case ShopPackCurrency.HardGachaKey:
					return MightyCurrencyType.HardGachaKey;
				case ShopPackCurrency.EventGachaKey:
					return MightyCurrencyType.EventGachaKey;
				case ShopPackCurrency.GuildGachaKey:
					return MightyCurrencyType.GuildGachaKey;
				default:
					throw new System.ArgumentOutOfRangeException( "Invalid shop pack currency " + currency.ToString() );
			}
		}

		public static ShopPackPrice GetFirstAffordablePrice( ShopPackPrice[] prices )
		{
			MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			MightyResourcesPack rPack = playerProfile.Resources;

			for ( int i = 0; i < prices.Length; ++i ) {
				ShopPackPrice price = prices[i];
				// Checked before conversion because ConvertCurrencyType throws for IAP; an IAP
				// price needs no balance.
				if ( price.Currency == ShopPackCurrency.IAP ) {
					return price;
				}
				MightyCurrencyType mCurrencyType = ConvertCurrencyType( price.Currency );
				// The amount is truncated to uint, so 12.9 checks 12. With [HC 50, SC 1000] and a
				// balance of 30 HC and 2000 SC, the SC price is returned.
				if ( rPack.HasEnoughtCurrency( mCurrencyType, ( uint )price.Amount ) ) {
					return price;
				}
			}

			return null;
		}
		#endregion
	}

	/// <summary>
	/// Adds icon and label text for menu display.
	/// </summary>
	public abstract class MenuShopPack : ShopPack
	{
		public UnityEngine.Sprite m_packIcon;
		public string m_packTitle = string.Empty;
		public string m_packMainLabel = string.Empty;
	}
}
