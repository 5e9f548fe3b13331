/*
 * Saved shop state plus the game-side wrapper around IAPManager. InitializeShopManager builds the
 * IAPManager with this class's callbacks and the saved store descriptors; buys go through
 * BuyThroughIAP, validated purchases are sent to tracking with the purchase and visit counters,
 * and a rejected validation marks the shop unauthorized so later IAP buys fail straight to the
 * listener.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.OMS;
using UnityEngine;

namespace WelroLor
{
	[SavableFileName( "MightyShop.sav" )]
	public class ShopManager : Savable
	{
		/// <summary>
		/// Null until InitializeShopManager; GetStoreIAP and RequestIAPInitialization assume it is
		/// set.
		/// </summary>
		private IAPManager m_IAP;
		private IAPManager.IAPListener m_IAPListener; // le systeme fait un replication of IAP pre-list avant l'utilisation de ce systeme. initialement le IAP ne s'utilisait que dans le menu (et devait donc popper au debut du shop manager) mais il est maintenant de base installer dans le game manager (parce qu'il peut etre dans le debug menu)

		#region Savable

		[Serializable]
		private class ShopSavable : SavableData
		{
			[NonSerialized]
			public const int c_statusAuthorized = 125639;
			[NonSerialized]
			public const int c_unauthorized = 365983;

			[SerializeField]
			public int m_NBShopVisited;
			[SerializeField]
			public SerializableDictionary<string, int> ProductBoughtDictionary = new SerializableDictionary<string, int>();
			[SerializeField]
			public List<StoreIAPDescriptor> m_IAPDescriptors = new List<StoreIAPDescriptor>();
			[SerializeField]
			public int AuthorizationStatus = c_statusAuthorized;

			public bool IsAuthorized
			{
				get { return AuthorizationStatus == c_statusAuthorized; }
				set { AuthorizationStatus = value ? c_statusAuthorized : c_unauthorized; }
			}
		}
		#endregion

		private ShopSavable m_data = new ShopSavable();

		public void InitializeShopManager( List<IIapPack> allSellablePacks )
		{
			// IAPManager keeps the passed list itself as its store list when non-null, so saved
			// data must be loaded through SetupFromSavableObject first; a later load replaces
			// m_data but not the list IAPManager holds.
			m_IAP = new IAPManager( allSellablePacks,
									StoreProductRecived,
									RecoverIapPurchase, RecoverIapFail,
									HoustonValidation, HoustonRejection,
									m_data.m_IAPDescriptors ); // on vas chercher la liste precedente et est delivrer a chaque entring (store, socialHub). debut 6.1 donc null au depart. permet de pre-afficher au client les packs en IAP.}
		}

		public void RequestIAPInitialization()
		{
			m_IAP.RequestIAPInitialization();
		}

		#region Savable
		public override SavableData GetSavableObject()
		{
			return m_data;
		}

		public override void SetupFromSavableObject( SavableData source )
		{
			// Source must be a ShopSavable; otherwise the cast yields null and later access to
			// m_data throws.
			m_data = source as ShopSavable;
		}
		#endregion


		public void NotifyShopVisited()
		{
			++m_data.m_NBShopVisited;
		}

		public void NotifyPurchase( string pKey, bool dontSave = false )
		{
			if ( m_data.ProductBoughtDictionary.ContainsKey( pKey ) ) {
				++m_data.ProductBoughtDictionary[ pKey ];
			} else {
				m_data.ProductBoughtDictionary[ pKey ] = 1;
			}
			IsDirty = true;
			// With dontSave the change is only marked dirty and left for a later save.
			if ( !dontSave ) {
				SingletonMonoBehaviour<SaveManager>.Instance.Save( this );
			}
		}

		private int NbPurchase
		{
			get {
				int nbPurchase = 0;
				// Sums every key's count, for example {a: 2, b: 1} gives 3.
				if ( m_data.ProductBoughtDictionary.Count > 0 ) {
					for ( var pDicEnumerator = m_data.ProductBoughtDictionary.GetEnumerator(); pDicEnumerator.MoveNext(); ) {
						nbPurchase += pDicEnumerator.Current.Value;
					}
				}
				return nbPurchase;
			}
		}

		public int GetNumberOfPurchase( string pKey )
		{
			if ( m_data.ProductBoughtDictionary.ContainsKey( pKey ) ) {
				return m_data.ProductBoughtDictionary[pKey];
			}
			return 0;
		}

		public void RegisterToEvents( IAPManager.IAPListener listener )
		{
			if ( m_IAP != null ) {
				m_IAP.RegisterIapListener( listener );//WE want to recieve the events from the ShopManager
			} else {
				Debug.LogWarning( "No IAP manager ! iap won't work !!!" );
			}
			// Kept even without an IAPManager so BuyThroughIAP can still report failure to it.
			m_IAPListener = listener;
		}

		public void UnregisterToEvents( IAPManager.IAPListener listener )
		{
			if ( m_IAP != null ) {
				m_IAP.UnregisterIAPListener( listener );
			}
			m_IAPListener = null;
		}

		public void BuyThroughIAP( IIapPack pack )
		{
			// When unauthorized or uninitialized the pack fails straight to the last registered
			// listener; with no listener nothing happens.
			if ( IsAuthorized && m_IAP != null ) {
				m_IAP.BuyProduct( pack );
			} else if ( m_IAPListener != null ) {
				m_IAPListener.OnIAPFail( pack );
			}
		}

		public StoreIAPDescriptor GetStoreIAP( string sku )
		{
			return m_IAP.GetStoreProduct( sku );
		}

		public bool IsAuthorized
		{
			get { return m_data.IsAuthorized; }
		}

		public bool HasBeenPurchased( string pKey )
		{
			return GetNumberOfPurchase( pKey ) > 0;
		}

		#region Houston Mobile Service Integration
		private void HoustonValidation( AsyncValue<ReceiptValidation> result )
		{
			// Reached only when the validation code is not one of IAPManager's rejection codes;
			// missing fields fall back to placeholder strings.
			string orderId = "NoHoustonIdFound";
			var orderIdHolder = result.Value["orderId"];
			if ( orderIdHolder != null && orderIdHolder.Value != null ) {
				orderId = orderIdHolder.Value;
			}

			string sku = "noSkuReturned";
			var skuHolder = result.Value["productId"];
			if ( skuHolder != null && skuHolder.Value != null ) {
				sku = skuHolder.Value;
			}

			// The sku must match a retrieved store product, since GetStoreProduct returns null
			// otherwise and the descriptor is used unchecked.
			StoreIAPDescriptor iapDescriptor = GetStoreIAP( sku );
			string currency = iapDescriptor.CurrencyCode;
			string currentPriceFormat = iapDescriptor.FormatedPrice;
			// Tracking gets the store's formatted price string, not a number.
			string amount = currentPriceFormat;

			MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			string playerLevel = playerProfile.Experience.CurrentLevel.ToString();
			string google_AID = string.Empty;
			string transactionId = m_IAP.LastTransactionId;
			int nbPurchased = NbPurchase;
			int nbShopVisited = m_data.m_NBShopVisited;

			MightyTrackingManager.PurchaseEvent( orderId, sku, currency, amount, playerLevel, google_AID, transactionId, nbPurchased, nbShopVisited );
		}

		private void HoustonRejection( string errorCode )
		{
			m_data.IsAuthorized = false;
		}
		#endregion

		private void StoreProductRecived()
		{
			m_data.m_IAPDescriptors = m_IAP.StoreProductDescriptors;
		}

		/// <summary>
		/// IAPManager calls this when a purchase succeeds with no listener registered, and for
		/// repeatable purchases still owned at inventory query; the cast assumes the pack is a
		/// ShopPack.
		/// </summary>
		private void RecoverIapPurchase( IIapPack pack )
		{
			// give back iap pack that we bought
			ShopPack s = ( ( ShopPack )pack );
			s.GivePack(); 
		}
		private void RecoverIapFail( IIapPack pack )
		{

		}
	}
}
