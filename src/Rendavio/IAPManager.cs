using UnityEngine;
using System;
using System.Collections.Generic;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.OMS;
using OMS = Rendavio.Online.OMS;

namespace Rendavio
{
	public class IAPManager
	{
		public interface IAPListener
		{
			void OnIAPSuccess( IIapPack pack );
			void OnIAPFail( IIapPack pack );
		}

		private List<IAPListener> m_IapListeners = new List<IAPListener>( 1 );
		private List<StoreIAPDescriptor> m_storeProducts = new List<StoreIAPDescriptor>();

		private List<IIapPack> m_allSellablePacks;
		private string[] m_allSku;

		private Action<IIapPack> m_recoverIapCallback;
		private Action<IIapPack> m_recoverIapFailCallback;
		private Action<AsyncValue<ReceiptValidation>> m_HoustonValidationSuccessCallBack;
		private Action<string> m_houstonValidationRejectedCallback;
		private Action m_actionStoreProductRetrived;

		private string m_lastTransactionId;

		private AndroidComponent m_android;

		public static class CurrencyHolder
		{
			public const string US = "{0.00}$";

			public static string Current = US;
		}

		public IAPManager( List<IIapPack> allSellablePacks,
						   Action storeProductRetrived,
						   Action<IIapPack> recoverIap,
						   Action<IIapPack> recoverIapFail,
						   Action<AsyncValue<ReceiptValidation>> houstonSuccess, Action<string> houstonReject,
						   List<StoreIAPDescriptor> previousDescriptor )
		{

			m_recoverIapCallback = recoverIap;
			m_recoverIapFailCallback = recoverIapFail;
			m_HoustonValidationSuccessCallBack = houstonSuccess;
			m_houstonValidationRejectedCallback = houstonReject;
			m_allSku = new string[allSellablePacks.Count];

			for ( int i = 0; i < m_allSku.Length; i++ ) {
				m_allSku[i] = allSellablePacks[i].GetSku();
			}
			m_actionStoreProductRetrived = storeProductRetrived;
			m_allSellablePacks = allSellablePacks;
			if ( previousDescriptor != null )
				m_storeProducts = previousDescriptor;
			Initialize();
		}

		public string LastTransactionId
		{
			get { return m_lastTransactionId; }
		}

		public static string GetDeviceUDID()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public void RegisterIapListener( IAPListener listener )
		{
			if ( !m_IapListeners.Contains( listener ) ) {
				m_IapListeners.Add( listener );
			}
		}

		public void UnregisterIAPListener( IAPListener listener )
		{
			if ( m_IapListeners.Contains( listener ) ) {
				m_IapListeners.Remove( listener );
			}
		}

		public void Initialize()
		{
			m_android = new AndroidComponent( this );
		}

		public void RequestIAPInitialization()
		{
			m_android.RequestInitialization();
		}

		public void BuyProduct( IIapPack pack )
		{
			m_android.PurchaseSku( pack, StoreBuyingSuccess, StoreBuyingFail );
		}

		private IIapPack GetPackFromSku( string sku )
		{
			return m_allSellablePacks.Find( p => p.GetSku() == sku );
		}

		private void StoreBuyingSuccess( IIapPack pack )
		{
			int nbListener = m_IapListeners.Count;
			if ( nbListener > 0 ) {
				for ( int i = 0; i < nbListener; i++ ) {
					m_IapListeners[i].OnIAPSuccess( pack );
				}
			} else {
				m_recoverIapCallback( pack );
			}
		}
		private void StoreBuyingFail( IIapPack pack )
		{
			int nbListener = m_IapListeners.Count;
			if ( nbListener > 0 ) {
				for ( int i = 0; i < nbListener; i++ ) {
					m_IapListeners[i].OnIAPFail( pack );
				}
			} else {
				m_recoverIapFailCallback( pack );
			}
		}

		private void HoustonValidationSuccess( AsyncValue<ReceiptValidation> result )
		{
			if ( m_HoustonValidationSuccessCallBack != null ) {
				m_HoustonValidationSuccessCallBack( result );
			}
		}

		private void HoustonValidationFail( string errorCode )
		{
			if ( m_houstonValidationRejectedCallback != null ) {
				m_houstonValidationRejectedCallback( errorCode );
			}
		}

		public StoreIAPDescriptor GetStoreProduct( string sku )
		{
			int nbCoin = m_storeProducts.Count;
			for ( int i = 0; i < nbCoin; ++i ) {
				if ( m_storeProducts[i].SKU == sku )
					return m_storeProducts[i];
			}
			return null;
		}

		public List<StoreIAPDescriptor> StoreProductDescriptors
		{
			get { return m_storeProducts; }
		}

		private void NotifyStoreProductRetrived()
		{
			if ( m_actionStoreProductRetrived != null )
				m_actionStoreProductRetrived();
		}



		private class AndroidComponent
		{
			private const string c_key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

			private bool m_isBillingSuported = false;
			private IAPManager m_parent;

			private IIapPack m_currentPack;
			private Action<IIapPack> m_purchaseSuccess;
			private Action<IIapPack> m_purchaseFail;

			private List<Prime31.GooglePurchase> m_AllGooglePurchases;

			private List<string> m_HoustonRejectionError;

			public AndroidComponent( IAPManager parent )
			{
				m_HoustonRejectionError = new List<string> { "-9", "-17" }; //-9 -17
				m_parent = parent;
				Prime31.GoogleIABManager.billingSupportedEvent += BillingSuported;
				Prime31.GoogleIABManager.billingNotSupportedEvent += BillingNotSuported;
				Prime31.GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
				Prime31.GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
				Prime31.GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
				Prime31.GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
				Prime31.GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
				Prime31.GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
				Prime31.GoogleIAB.init( c_key );
			}

			public void PurchaseSku( IIapPack pack, Action<IIapPack> purchaseSuccess, Action<IIapPack> purchaseFail )
			{
				if ( m_isBillingSuported ) {
					m_currentPack = pack;
					m_purchaseSuccess = purchaseSuccess;
					m_purchaseFail = purchaseFail;
					Prime31.GoogleIAB.purchaseProduct( pack.GetSku() );
				}
			}

			public void RequestInitialization()
			{
				Prime31.GoogleIAB.init( c_key );
			}

			private void BillingSuported()
			{
				m_isBillingSuported = true;
				Prime31.GoogleIAB.queryInventory( m_parent.m_allSku );
			}

			private void BillingNotSuported( string message )
			{
				Debug.LogError( "Billing not supported IAB won't work !!! | " + message );

				m_isBillingSuported = true; // DEBUG IOS ONLY !!
			}

			private void QueryInventorySucceededEvent( List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> skuList )
			{
				int nbCoinProduct = skuList.Count;
				for ( int i = 0; i < nbCoinProduct; i++ ) {
					Prime31.GoogleSkuInfo skuInfo = skuList[i];
					m_parent.m_storeProducts.Add( new StoreIAPDescriptor( skuInfo.productId, skuInfo.price, skuInfo.priceCurrencyCode ) );
				}

				m_AllGooglePurchases = purchases;
				m_parent.NotifyStoreProductRetrived();

				var consumePurchase = new List<string>();
				nbCoinProduct = purchases.Count;
				for ( int i = 0; i < nbCoinProduct; i++ ) {
					Prime31.GooglePurchase purchase = purchases[i];
					IIapPack pack = m_parent.GetPackFromSku( purchase.productId );
					if ( pack.IsOneTime() == false ) { // c'est un truc que tu peux acheter encore
						consumePurchase.Add( purchase.productId ); // pour finir de consommer le produit pour pouvoir le racheter
						m_parent.m_recoverIapCallback( pack );  // relance la methode initiale d'achat pour correctement donner l'item qui vient d'etre perdu
					}
				}

				if ( consumePurchase.Count > 0 ) {
					var skuToConsume = consumePurchase.ToArray();
					Prime31.GoogleIAB.consumeProducts( skuToConsume );
				}
			}

			private void QueryInventoryFailedEvent( string error )
			{
			}

			private void PurchaseSucceededEvent( Prime31.GooglePurchase purchase )
			{
				if ( m_currentPack.IsOneTime() == false ) {
					Prime31.GoogleIAB.consumeProduct( m_currentPack.GetSku() ); // permet de racheter si ce n'est pas un produit "one time" (a termine ca avec le recover Iap ici dans le parent.
				}

				if ( m_purchaseSuccess != null ) {
					m_purchaseSuccess( m_currentPack );
				}
				m_parent.m_lastTransactionId = purchase.signature;

				var param = new Dictionary<string, string>();
				param["action"] = "transaction";
				param["publickey"] = c_key;
				param["signature"] = purchase.signature;
				param["receipt"] = purchase.originalJson;
				param["deviceid "] = GetDeviceUDID();
				param["price"] = m_currentPack.GetIAPPrice().ToString();

#if !ANDROID_AVCAMP
				AsyncValue<ReceiptValidation> houstonValidation = ManualSingleton<OMS.OnlineMobileService>.Instance.ValidateIAPPurchase( param );
				houstonValidation.Then += () => HoustonSuccess( houstonValidation );
				houstonValidation.Except += () => HoustonFail( houstonValidation );
#endif
			}

			private void PurchaseFailedEvent( string error, int response )
			{
				if ( m_purchaseFail != null ) {
					m_purchaseFail( m_currentPack );
				}
			}

			private void ConsumePurchaseSucceededEvent( Prime31.GooglePurchase purchase )
			{
			}

			private void ConsumePurchaseFailedEvent( string error )
			{
			}

			private void HoustonSuccess( AsyncValue<ReceiptValidation> result )
			{
				string code = result.Value["code"].Value;
				if ( m_HoustonRejectionError.Contains( code ) ) {
					m_parent.HoustonValidationFail( code );
				} else {
					m_parent.HoustonValidationSuccess( result );
				}
			}

			private void HoustonFail( AsyncValue<ReceiptValidation> result )
			{
				m_parent.HoustonValidationFail( null );
			}
		}
	}


	[Serializable]
	public class StoreIAPDescriptor
	{
		[SerializeField]
		public string SKU;
		[SerializeField]
		public string FormatedPrice;
		[SerializeField]
		public string CurrencyCode;

		public StoreIAPDescriptor( string sku, string price, string currency )
		{
			SKU = sku;
			FormatedPrice = price;
			CurrencyCode = currency;
		}

		public bool Equal( StoreIAPDescriptor other )
		{
			return SKU == other.SKU;
		}
	}
}
