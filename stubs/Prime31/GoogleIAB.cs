// Stand-in for the Prime31 Google In-App Billing plugin: GoogleIAB, GoogleIABManager events, GooglePurchase, GoogleSkuInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// The billing calls. As on a device, each answer comes back later, as an event of
    /// GoogleIABManager raised on the next engine frame. init reports billing supported (given a public key);
    /// queryInventory succeeds with the asked SKUs that the store's catalogue holds (given by
    /// AddStoreProduct), each with its own price, and the purchases still owned (none until a paid
    /// purchase); purchaseProduct answers unpaid (purchaseFailedEvent) unless a test has set
    /// TestPaidAnswer; consuming succeeds for an owned SKU.
    /// </summary>
    public class GoogleIAB
    {
        /// <summary>
        /// Test hook: when true, purchaseProduct answers paid (purchaseSucceededEvent) instead of
        /// unpaid. Off by default; TestReset turns it off.
        /// </summary>
        public static bool TestPaidAnswer = false;

        // The package name written into purchase receipts.
        private const string c_packageName = "com.rendavio.welrolor";

        private static readonly Dictionary<string, GooglePurchase> s_owned = new Dictionary<string, GooglePurchase>();
        private static readonly Dictionary<string, GoogleSkuInfo> s_catalogue = new Dictionary<string, GoogleSkuInfo>();
        private static bool s_initialized;
        private static int s_orderCounter;

        /// <summary>
        /// Puts a product in the store's catalogue (or changes its price), as the store's console
        /// would; a test or the host calls it.
        /// </summary>
        public static void AddStoreProduct(string sku, string price, string priceCurrencyCode)
        {
            s_catalogue[sku] = new GoogleSkuInfo(sku, price, priceCurrencyCode);
        }

        /// <summary>
        /// Test hook: forgets the subscribers of every GoogleIABManager event, the answers not yet
        /// delivered, the owned purchases, the catalogue and TestPaidAnswer.
        /// </summary>
        public static void TestReset()
        {
            TestPaidAnswer = false;
            s_owned.Clear();
            s_catalogue.Clear();
            s_initialized = false;
            GoogleIABManager.ResetForTests();
        }

        /// <summary>
        /// Sets billing up; without a public key (needed to check purchase signatures) billing is
        /// reported not supported.
        /// </summary>
        public static void init(string publicKey)
        {
            if (string.IsNullOrEmpty(publicKey))
            {
                s_initialized = false;
                GoogleIABManager.Post(() => GoogleIABManager.RaiseBillingNotSupported("A public key is required"));
                return;
            }
            s_initialized = true;
            GoogleIABManager.Post(() => GoogleIABManager.RaiseBillingSupported());
        }

        public static void queryInventory(string[] skus)
        {
            if (!s_initialized)
            {
                GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventoryFailed("Billing is not initialized"));
                return;
            }
            List<GooglePurchase> purchases = new List<GooglePurchase>();
            List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                GoogleSkuInfo info;
                if (!s_catalogue.TryGetValue(sku, out info))
                {
                    // Not sold by the store: left out of the answer.
                    continue;
                }
                skuInfos.Add(info);
                GooglePurchase owned;
                if (s_owned.TryGetValue(sku, out owned))
                {
                    purchases.Add(owned);
                }
            }
            GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos));
        }

        public static void purchaseProduct(string sku)
        {
            if (!s_initialized)
            {
                GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Billing is not initialized", 3));
                return;
            }
            if (!TestPaidAnswer)
            {
                // BILLING_RESPONSE_RESULT_USER_CANCELED: nothing was paid.
                GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("User canceled", 1));
                return;
            }
            if (s_owned.ContainsKey(sku))
            {
                // BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED
                GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Item already owned", 7));
                return;
            }
            s_orderCounter++;
            string orderId = "GPA.0000-0000-0000-" + s_orderCounter.ToString("D5", CultureInfo.InvariantCulture);
            string token = Guid.NewGuid().ToString("N");
            long purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string originalJson = "{\"orderId\":\"" + orderId + "\",\"packageName\":\"" + c_packageName
                + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":" + purchaseTime.ToString(CultureInfo.InvariantCulture)
                + ",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}";
            string signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            GooglePurchase purchase = new GooglePurchase(sku, signature, originalJson);
            s_owned[sku] = purchase;
            GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase owned;
            if (s_owned.TryGetValue(sku, out owned))
            {
                s_owned.Remove(sku);
                GoogleIABManager.Post(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(owned));
            }
            else
            {
                GoogleIABManager.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
            }
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (string sku in skus)
            {
                consumeProduct(sku);
            }
        }
    }

    /// <summary>
    /// Raises the billing events. Like the plugin's manager it lives on a GameObject kept across
    /// scenes (created when first needed), and delivers the answers queued by GoogleIAB from its
    /// Update, one frame after the call.
    /// </summary>
    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        private static GoogleIABManager s_instance;
        [NonSerialized]
        private readonly List<Action> m_pending = new List<Action>();

        internal static void Post(Action answer)
        {
            if (s_instance == null)
            {
                GameObject managerObject = new GameObject("GoogleIABManager");
                DontDestroyOnLoad(managerObject);
                s_instance = managerObject.AddComponent<GoogleIABManager>();
            }
            s_instance.m_pending.Add(answer);
        }

        internal static void ResetForTests()
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            consumePurchaseSucceededEvent = null;
            consumePurchaseFailedEvent = null;
            if (!ReferenceEquals(s_instance, null))
            {
                s_instance.m_pending.Clear();
            }
        }

        private void Update()
        {
            if (m_pending.Count == 0)
            {
                return;
            }
            Action[] answers = m_pending.ToArray();
            m_pending.Clear();
            foreach (Action answer in answers)
            {
                answer();
            }
        }

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null)
            {
                billingSupportedEvent();
            }
        }

        internal static void RaiseBillingNotSupported(string error)
        {
            if (billingNotSupportedEvent != null)
            {
                billingNotSupportedEvent(error);
            }
        }

        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            if (queryInventorySucceededEvent != null)
            {
                queryInventorySucceededEvent(purchases, skus);
            }
        }

        internal static void RaiseQueryInventoryFailed(string error)
        {
            if (queryInventoryFailedEvent != null)
            {
                queryInventoryFailedEvent(error);
            }
        }

        internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
        {
            if (purchaseSucceededEvent != null)
            {
                purchaseSucceededEvent(purchase);
            }
        }

        internal static void RaisePurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(error, response);
            }
        }

        internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
        {
            if (consumePurchaseSucceededEvent != null)
            {
                consumePurchaseSucceededEvent(purchase);
            }
        }

        internal static void RaiseConsumePurchaseFailed(string error)
        {
            if (consumePurchaseFailedEvent != null)
            {
                consumePurchaseFailedEvent(error);
            }
        }
    }

    public class GooglePurchase
    {
        public GooglePurchase(string productId, string signature, string originalJson)
        {
            this.productId = productId;
            this.signature = signature;
            this.originalJson = originalJson;
        }

        public string productId { get; private set; }
        public string signature { get; private set; }
        public string originalJson { get; private set; }
    }

    public class GoogleSkuInfo
    {
        public GoogleSkuInfo(string productId, string price, string priceCurrencyCode)
        {
            this.productId = productId;
            this.price = price;
            this.priceCurrencyCode = priceCurrencyCode;
        }

        public string productId { get; private set; }
        public string price { get; private set; }
        public string priceCurrencyCode { get; private set; }
    }
}
