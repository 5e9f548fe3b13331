/*
 * Collects gameplay and purchase analytics behind one static API. Each public wrapper forwards its
 * arguments to a private UbiServices method, which either packs them as key-value pairs into a
 * JSON custom event or builds a built-in context or localization event, and then pushes it through
 * the event client. Init must run first: it creates one persistent GameObject carrying this
 * component, stores it in the static instance and fetches the event client from the
 * NativeUbiService facade. Every send checks the instance and the client first, so calls made
 * before Init, after OnDestroy or without a facade push nothing. Only PurchaseEvent also forwards
 * to the AppsFlyer path.
 */
using UnityEngine;

using System.Collections.Generic;
using UbiServices;
using Rendavio;
using UnityEngine.SceneManagement;
using Rendavio.Online;
using SimpleJSON;


namespace WelroLor
{
    /// <summary>
    /// Derives from MonoBehaviour so that Unity's OnDestroy can tear tracking down. All sending
    /// goes through static methods, which reach the component's state through the static instance.
    /// </summary>
    public class MightyTrackingManager : MonoBehaviour
    {
        private const string    APPS_FLYER_DEV_KEY          = "YOUR_APPSFLYER_DEV_KEY";
        
        /// <summary>
        /// The one live manager, set by Init and reset to null in OnDestroy. Unity's overloaded
        /// bool test on it in the send methods also fails for a component that has been destroyed.
        /// </summary>
        private static MightyTrackingManager    instance    = null;
        
        /// <summary>
        /// Event client taken from the UbiServices facade. It stays null when the facade is
        /// missing, and then every push is skipped.
        /// </summary>
        private EventClient         usTracking              = null;
        
        /// <summary>
        /// Clears the client before dropping the instance, because Terminate_UbiServices writes
        /// through instance and would throw if it were already null. After this, Init can build a
        /// fresh manager.
        /// </summary>
        private void OnDestroy()
        {
            Terminate_AppsFlyer();
            Terminate_UbiServices();
            instance = null;
        }
        
        /// <summary>
        /// Must be called before any event is expected to arrive. A second call while a manager
        /// exists only logs a warning and keeps the existing one.
        /// </summary>
        public static void Init()
        {
            if (instance != null)
            {
                Debug.LogWarning("Tracking manager instance already initialized");
                return;
            }
            
            // The new GameObject gets both components at once. The tracking component is then read
            // back so that the static instance points at this object.
            GameObject go = new GameObject("AppsFlyerTrackerCallbacks", typeof(AppsFlyerTrackerCallbacks), typeof(MightyTrackingManager));
            instance = go.GetComponent<MightyTrackingManager>();
            // Passing the component keeps its whole GameObject across scene loads, so the client
            // and instance survive level changes until the object is destroyed.
            DontDestroyOnLoad(instance);
            
            // instance is already assigned at this point, which Init_UbiServices needs because it
            // stores the client on instance.
            Init_AppsFlyer();
            Init_UbiServices();
        }
            
        /// <summary>
        /// Because of the Conditional attribute, calls to this method, including the evaluation of
        /// their arguments, are compiled away unless TRACKING_VERBOSE is defined.
        /// </summary>
        [System.Diagnostics.Conditional("TRACKING_VERBOSE")]
        private static void LogFormat(string format, params object[] args)
        {
        }
        
        #region Wrapper methods
        
        /// <summary>
        /// The only wrapper with two backends. The AppsFlyer path gets just moneyIAP and
        /// moneyCurrency, while the UbiServices path gets all nine values as a player.iap event.
        /// </summary>
        public static void PurchaseEvent(string houstonTransactionID, string itemID, string moneyCurrency,
            string moneyIAP, string playerLevel, string promotionID, string storeTransactionID, int totalPurchases, int totalStoreVisits)
        {
            PurchaseEvent_AppsFlyer(moneyIAP, moneyCurrency);
            PurchaseEvent_UbiServices(houstonTransactionID, itemID, moneyCurrency, moneyIAP, playerLevel, promotionID, storeTransactionID, totalPurchases, totalStoreVisits);
        }
        
        /// <summary>
        /// Sends a built-in context-start event rather than a JSON one. StopContextEvent with the
        /// same type and name sends the matching stop.
        /// </summary>
        public static void StartContextEvent(string contextType, string contextName)
        {
            StartContextEvent_UbiServices(contextType, contextName);
        }
        
        public static void StopContextEvent(string contextType, string contextName)
        {
            StopContextEvent_UbiServices(contextType, contextName);
        }
        
        /// <summary>
        /// The remaining wrappers each map one-to-one onto a _UbiServices method with the same
        /// arguments in the same order. To add a field, change both signatures and the key list.
        /// </summary>
        public static void LevelLaunchEvent(string levelID, GearPlaystyle playStyle, GameModes levelType,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            LevelLaunchEvent_UbiServices(levelID, playStyle, levelType, playerHP, metaScoreBase, metaScoreAdjusted);
        }
        
        public static void FloorStartEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, int floorNb, float startingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            FloorStartEvent_UbiServices(levelID, playStyle, levelType, floorNb, startingHP, playerHP, metaScoreBase, metaScoreAdjusted);
        }
        
        /// <summary>
        /// Carries damage split by source plus four frame-rate statistics. The float values keep
        /// their float type in the payload.
        /// </summary>
        public static void FloorEndEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, int floorNb, float endingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted, int autoattackDmg, int skillDmg, int summonDmg, int bossDmg,
            int trashDmg, float minFramerate, float maxFramerate, float avgFramerate, float medFramerate)
        {
            FloorEndEvent_UbiServices(levelID, playStyle, levelType, floorNb, endingHP, playerHP, metaScoreBase, metaScoreAdjusted,
                autoattackDmg, skillDmg, summonDmg, bossDmg, trashDmg, minFramerate, maxFramerate, avgFramerate, medFramerate);
        }
        
        public static void ReviveEvent( string levelID, int floorNb, int reviveCost, GearPlaystyle playStyle, GameModes levelType,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            ReviveEvent_UbiServices(levelID, floorNb, reviveCost, playStyle, levelType, playerHP, metaScoreBase, metaScoreAdjusted);
        }
        
        public static void DeathEvent(string levelID, int floorNb, GearPlaystyle playStyle, GameModes levelType,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            DeathEvent_UbiServices(levelID, floorNb, playStyle, levelType, playerHP, metaScoreBase, metaScoreAdjusted);
        }
        
        public static void LevelEndEvent(string levelID, GearPlaystyle playStyle, GameModes levelType, float endingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            LevelEndEvent_UbiServices(levelID, playStyle, levelType, endingHP, playerHP, metaScoreBase, metaScoreAdjusted);
        }
        
        /// <summary>
        /// affixType defaults to a string, so the loot payload includes that key unless a caller
        /// passes null explicitly.
        /// </summary>
        public static void LootEvent(string source, int itemLevel, string itemID, string itemType, GearSlot itemSlot, string affixType = "")
        {
            LootEvent_UbiServices(source, itemLevel, itemID, itemType, itemSlot, affixType);
        }
        
        public static void GearEquipEvent(string source, int itemLevel, string itemID, GearSlot itemSlot,string affixName, int affixRank)
        {
            GearEquipEvent_UbiServices(source, itemLevel, itemID, itemSlot, affixName, affixRank);
        }
        
        public static void GearUpgradeEvent(string source, int itemLevel, string itemID, GearSlot itemSlot,string affixName,
            int affixRank, string upgradeType, int upgradeCost)
        {
            GearUpgradeEvent_UbiServices(source, itemLevel, itemID, itemSlot, affixName, affixRank, upgradeType, upgradeCost);
        }
        
        public static void MaterialsUsedEvent(MaterialType materialID, int materialQty, int materialBalance, string itemID, GearSlot itemSlot,string affixName, int affixRank)
        {
            MaterialsUsedEvent_UbiServices(materialID, materialQty, materialBalance, itemID, itemSlot, affixName, affixRank);
        }
        
        public static void MaterialsObtainedEvent(MaterialType materialID, int materialQty, int materialBalance, string source, string levelID, string levelType)
        {
            MaterialsObtainedEvent_UbiServices(materialID, materialQty, materialBalance, source, levelID, levelType);
        }
        
        /// <summary>
        /// Unlike the other gear events, the slots here are already strings, for both the item and
        /// its Fused counterpart.
        /// </summary>
        public static void GearFusedEvent(int itemLevel, string itemID, string itemSlot, string affixName, int affixRank,
            int itemLevelFused, string itemIDFused, string itemSlotFused, string affixNameFused, int affixRankFused)
        {
            GearFusedEvent_UbiServices(itemLevel, itemID, itemSlot, affixName, affixRank, itemLevelFused, itemIDFused, itemSlotFused, affixNameFused, affixRankFused);
        }
        
        public static void SkillEquipEvent(string skillName, int skillLevel)
        {
            SkillEquipEvent_UbiServices(skillName, skillLevel);
        }
        
        public static void SkillUsedEvent(string skillName, int skillLevel, int floorNb, string levelID, GearPlaystyle playstyle, GameModes levelType)
        {
            SkillUsedEvent_UbiServices(skillName, skillLevel, floorNb, levelID, playstyle, levelType);
        }

        /// <summary>
        /// Takes no arguments, because the event it sends is fixed inside
        /// LocalizationEvent_UbiServices.
        /// </summary>
        public static void LocalizationEvent()
        {
            LocalizationEvent_UbiServices();
        }
        
        #endregion
        
        #region AppsFlyer
        
        private static void Init_AppsFlyer()
        {
        }        
        
        private static void Terminate_AppsFlyer()
        {
        }
            
        private static void PurchaseEvent_AppsFlyer(string revenue, string currency)
        {
        }
        
        #endregion
        
        #region DNA
        
        /// <summary>
        /// Reads the facade from the NativeUbiService singleton. It needs instance to be set and is
        /// called only from Init.
        /// </summary>
        private static void Init_UbiServices()
        {
            UbiServices.Facade facade = ManualSingleton<Rendavio.Online.UbiServices.Native.NativeUbiService>.Instance.Facade;
            
            if (facade == null)
            {
                // Tracking then stays off for this manager's lifetime. Nothing later retries
                // fetching the client, so every send becomes a no-op.
                Debug.LogError("UbiServices facade not found, DNA tracking not started");
                return;
            }
            
            // A null client is stored as it is and has the same effect as a missing facade.
            instance.usTracking = facade.getEventClient();
            
            if (instance.usTracking == null)
                return;
        }
        
        /// <summary>
        /// Drops only the reference; the client object itself is not released here.
        /// </summary>
        private static void Terminate_UbiServices()
        {
            instance.usTracking = null;
        }
        
        /// <summary>
        /// Shared body of StartContextEvent and StopContextEvent. When start is true it builds
        /// EventInfoContextStart, otherwise EventInfoContextStop, both from the same two wrapped
        /// strings.
        /// </summary>
        private static void ContextEvent_UbiServices(bool start, string contextType, string contextName)
        {
            // Returns before any native string wrapper is allocated when tracking is off.
            if (!instance || instance.usTracking == null)
                return;
            
            // Both wrappers are disposed when the block ends, so the event must be created and
            // pushed inside the block while they are still alive.
            using (UbiServices.String typeSF = new UbiServices.String(contextType))
            using (UbiServices.String nameSF = new UbiServices.String(contextName))
            {
                EventInfoBase eventInfo = null;
                
                if (start)
                    eventInfo = new EventInfoContextStart(typeSF, nameSF);
                else
                    eventInfo = new EventInfoContextStop(typeSF, nameSF);
                
                instance.usTracking.pushEvent(eventInfo);
            }
        }
        
        private static void StartContextEvent_UbiServices(string contextType, string contextName)
        {
            LogFormat("Tracking context {0}:{1} at {2}", contextType, contextName, Time.realtimeSinceStartup);
            ContextEvent_UbiServices( true, contextType, contextName);
        }
        
        private static void StopContextEvent_UbiServices(string contextType, string contextName)
        {
            LogFormat("Stop tracking context {0}:{1} at {2}", contextType, contextName, Time.realtimeSinceStartup);
            ContextEvent_UbiServices(false, contextType, contextName);
        }
        
        /// <summary>
        /// Maps a boxed value onto the matching JSON type. Anything unrecognised, including enums,
        /// is written as its ToString text. A null value is left out of the payload. For example,
        /// a GearSlot passed without ToString still arrives
        /// as its name string.
        /// </summary>
        private static void AddVar_UbiServices(JSONClass jsonData, KeyValuePair<string, object> item)
        {
            // Cannot use a switch as type are variables
            if (item.Value is bool)
                jsonData.Add(item.Key, new JSONData((bool)item.Value));
            else if (item.Value is string)
                jsonData.Add(item.Key, new JSONData((string)item.Value));
            else if (item.Value is int)
                jsonData.Add(item.Key, new JSONData((int)item.Value));
            else if (item.Value is float)
                jsonData.Add(item.Key, new JSONData((float)item.Value));
            else if (item.Value is double)
                jsonData.Add(item.Key, new JSONData((double)item.Value));
            else if (item.Value != null)
                jsonData.Add(item.Key, new JSONData(item.Value.ToString()));
        }
        
        /// <summary>
        /// Common sink for all JSON events. name becomes the event name and each pair becomes one
        /// field. For example, SkillEquipEvent("Fireball", 3) produces the event skillEquip, with
        /// skillName as a JSON string and skillLevel as a JSON number.
        /// </summary>
        private static void SendCustomEvent_UbiServices(string name, params KeyValuePair<string, object>[] data)
        {
            // Checked before the JSON is built, so no payload is serialized while tracking is off.
            if (!instance || instance.usTracking == null)
                return;
            
            JSONClass jsonObject = new JSONClass();
            
            // A null value is skipped by AddVar_UbiServices. For example, a null promotionID gives
            // a player.iap payload with eight fields instead of nine.
            foreach (KeyValuePair<string, object> item in data)
                AddVar_UbiServices(jsonObject, item);
            
            // Serializes the whole object to one string, which the Json wrapper below receives.
            string json = jsonObject.ToJSON(0);
            LogFormat("You want to track that {0}", json);
            
            // Same lifetime rule as in ContextEvent_UbiServices: the push happens before both
            // wrappers are disposed.
            using (UbiServices.String nameSF = new UbiServices.String(name))
            using (UbiServices.Json curSF = new UbiServices.Json(json))
            {
                EventInfoCustom evt = new EventInfoCustom(nameSF, curSF);
                instance.usTracking.pushEvent(evt);
            }
        }
        
        /// <summary>
        /// moneyIAP and playerLevel arrive as strings and are sent as JSON strings, not numbers.
        /// The two totals are ints and go out as numbers.
        /// </summary>
        private static void PurchaseEvent_UbiServices(string houstonTransactionID, string itemID, string moneyCurrency,
            string moneyIAP, string playerLevel, string promotionID, string storeTransactionID, int totalPurchases, int totalStoreVisits)
        {
            SendCustomEvent_UbiServices("player.iap",
                new KeyValuePair<string, object>("houstonTransactionID", houstonTransactionID),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("moneyCurrency", moneyCurrency),
                new KeyValuePair<string, object>("moneyIAP", moneyIAP),
                new KeyValuePair<string, object>("playerLevel", playerLevel),
                new KeyValuePair<string, object>("promotionID", promotionID),
                new KeyValuePair<string, object>("storeTransactionID", storeTransactionID),
                new KeyValuePair<string, object>("totalPurchases", totalPurchases),
                new KeyValuePair<string, object>("totalStoreVisits", totalStoreVisits)
                                  );
        }
        
        /// <summary>
        /// playStyle and levelType are converted to text here. Passing the enums directly gives the
        /// same text, as SkillUsedEvent_UbiServices does.
        /// </summary>
        private static void LevelLaunchEvent_UbiServices(string levelID, GearPlaystyle playStyle, GameModes levelType, int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            SendCustomEvent_UbiServices("levelLaunch",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted)
                                  );
        }
        
        private static void FloorStartEvent_UbiServices(string levelID, GearPlaystyle playStyle, GameModes levelType, int floorNb, float startingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            // Same fields as levelLaunch plus floorNb and startingHP, which is a float.
            SendCustomEvent_UbiServices("floorStart",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("floorNb", floorNb),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("startingHP", startingHP),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted)
                                  );
        }
        
        private static void FloorEndEvent_UbiServices(string levelID, GearPlaystyle playStyle, GameModes levelType, int floorNb, float endingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted, int autoattackDmg, int skillDmg, int summonDmg, int bossDmg,
            int trashDmg, float minFramerate, float maxFramerate, float avgFramerate, float medFramerate)
        {
            // Seventeen fields, the largest payload. It holds the floorStart fields with endingHP
            // in place of startingHP, then five damage totals and four frame-rate values.
            SendCustomEvent_UbiServices("floorEnd",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("floorNb", floorNb),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("endingHP", endingHP),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted),
                new KeyValuePair<string, object>("autoattackDmg", autoattackDmg),
                new KeyValuePair<string, object>("skillDmg", skillDmg),
                new KeyValuePair<string, object>("summonDmg", summonDmg),
                new KeyValuePair<string, object>("bossDmg", bossDmg),
                new KeyValuePair<string, object>("trashDmg", trashDmg),
                new KeyValuePair<string, object>("minFramerate", minFramerate),
                new KeyValuePair<string, object>("maxFramerate", maxFramerate),
                new KeyValuePair<string, object>("avgFramerate", avgFramerate),
                new KeyValuePair<string, object>("medFramerate", medFramerate)
                                  );
        }
        
        /// <summary>
        /// Same fields as death plus reviveCost, sent under the name revive.
        /// </summary>
        private static void ReviveEvent_UbiServices( string levelID, int floorNb, int reviveCost, GearPlaystyle playStyle, GameModes levelType,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            SendCustomEvent_UbiServices("revive",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("floorNb", floorNb),
                new KeyValuePair<string, object>("reviveCost", reviveCost),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted)
                                  );
        }
        
        private static void DeathEvent_UbiServices(string levelID, int floorNb, GearPlaystyle playStyle, GameModes levelType,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            // Unlike levelEnd, it carries floorNb and has no endingHP.
            SendCustomEvent_UbiServices("death",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("floorNb", floorNb),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted)
                                  );
        }
        
        private static void LevelEndEvent_UbiServices(string levelID, GearPlaystyle playStyle, GameModes levelType, float endingHP,
            int playerHP, int metaScoreBase, int metaScoreAdjusted)
        {
            // Has no floorNb. endingHP is a float and stays numeric in the payload.
            SendCustomEvent_UbiServices("levelEnd",
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("playstyle", playStyle.ToString()),
                new KeyValuePair<string, object>("levelType", levelType.ToString()),
                new KeyValuePair<string, object>("endingHP", endingHP),
                new KeyValuePair<string, object>("playerHP", playerHP),
                new KeyValuePair<string, object>("metaScoreBase", metaScoreBase),
                new KeyValuePair<string, object>("metaScoreAdjusted", metaScoreAdjusted)
                                  );
        }
        
        private static void LootEvent_UbiServices(string source, int itemLevel, string itemID, string itemType, GearSlot itemSlot, string affixType)
        {
            // itemSlot is passed as the GearSlot enum, so it goes out as text, while itemLevel
            // stays a number.
            SendCustomEvent_UbiServices("loot",
                new KeyValuePair<string, object>("source", source),
                new KeyValuePair<string, object>("itemLevel", itemLevel),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("itemType", itemType),
                new KeyValuePair<string, object>("itemSlot", itemSlot),
                new KeyValuePair<string, object>("affixType", affixType)
                                  );
        }
        
        private static void GearEquipEvent_UbiServices(string source, int itemLevel, string itemID, GearSlot itemSlot,
            string affixName, int affixRank)
        {
            // Same key set as loot, but with affixName and affixRank in place of itemType and
            // affixType.
            SendCustomEvent_UbiServices("gearEquip",
                new KeyValuePair<string, object>("source", source),
                new KeyValuePair<string, object>("itemLevel", itemLevel),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("itemSlot", itemSlot),
                new KeyValuePair<string, object>("affixName", affixName),
                new KeyValuePair<string, object>("affixRank", affixRank)
                                  );
        }
        
        private static void GearUpgradeEvent_UbiServices(string source, int itemLevel, string itemID, GearSlot itemSlot,
            string affixName, int affixRank, string upgradeType, int upgradeCost)
        {
            // The gearEquip fields followed by upgradeType as text and upgradeCost as a number.
            SendCustomEvent_UbiServices("gearUpgrade",
                new KeyValuePair<string, object>("source", source),
                new KeyValuePair<string, object>("itemLevel", itemLevel),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("itemSlot", itemSlot),
                new KeyValuePair<string, object>("affixName", affixName),
                new KeyValuePair<string, object>("affixRank", affixRank),
                new KeyValuePair<string, object>("upgradeType", upgradeType),
                new KeyValuePair<string, object>("upgradeCost", upgradeCost)
                                  );
        }
        
        private static void MaterialsUsedEvent_UbiServices(MaterialType materialID, int materialQty, int materialBalance,
            string itemID, GearSlot itemSlot, string affixName, int affixRank)
        {
            // materialID is a MaterialType enum and, like itemSlot, is written as its name.
            // Quantity and balance stay ints.
            SendCustomEvent_UbiServices("materialsUsed",
                new KeyValuePair<string, object>("materialID", materialID),
                new KeyValuePair<string, object>("materialQty", materialQty),
                new KeyValuePair<string, object>("materialBalance", materialBalance),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("itemSlot", itemSlot),
                new KeyValuePair<string, object>("affixName", affixName),
                new KeyValuePair<string, object>("affixRank", affixRank)
                                  );
        }
        
        private static void MaterialsObtainedEvent_UbiServices(MaterialType materialID, int materialQty, int materialBalance, string source, string levelID, string levelType)
        {
            // levelType is already a string here, unlike the GameModes values that the level and
            // floor events convert.
            SendCustomEvent_UbiServices("materialsObtained",
                new KeyValuePair<string, object>("materialID", materialID),
                new KeyValuePair<string, object>("materialQty", materialQty),
                new KeyValuePair<string, object>("materialBalance", materialBalance),
                new KeyValuePair<string, object>("source", source),
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("levelType", levelType)
                                  );
        }
        
        private static void GearFusedEvent_UbiServices(int itemLevel, string itemID, string itemSlot, string affixName, int affixRank,
            int itemLevelFused, string itemIDFused, string itemSlotFused, string affixNameFused, int affixRankFused)
        {
            // Ten fields in two groups of five, the second group carrying the Fused suffix. Both
            // slots are plain strings.
            SendCustomEvent_UbiServices("gearFused",
                new KeyValuePair<string, object>("itemLevel", itemLevel),
                new KeyValuePair<string, object>("itemID", itemID),
                new KeyValuePair<string, object>("itemSlot", itemSlot),
                new KeyValuePair<string, object>("affixName", affixName),
                new KeyValuePair<string, object>("affixRank", affixRank),
                new KeyValuePair<string, object>("itemLevelFused", itemLevelFused),
                new KeyValuePair<string, object>("itemIDFused", itemIDFused),
                new KeyValuePair<string, object>("itemSlotFused", itemSlotFused),
                new KeyValuePair<string, object>("affixNameFused", affixNameFused),
                new KeyValuePair<string, object>("affixRankFused", affixRankFused)
                                  );
        }
        
        private static void SkillEquipEvent_UbiServices(string skillName, int skillLevel)
        {
            // The smallest custom payload, with two fields.
            SendCustomEvent_UbiServices("skillEquip",
                new KeyValuePair<string, object>("skillName", skillName),
                new KeyValuePair<string, object>("skillLevel", skillLevel)
                                  );
        }
        
        private static void SkillUsedEvent_UbiServices(string skillName, int skillLevel, int floorNb, string levelID, GearPlaystyle playstyle, GameModes levelType)
        {
            // playstyle and levelType are passed as enums, so they come out as the same names that
            // the ToString calls in the level events produce.
            SendCustomEvent_UbiServices("skillUsed",
                new KeyValuePair<string, object>("skillName", skillName),
                new KeyValuePair<string, object>("skillLevel", skillLevel),
                new KeyValuePair<string, object>("floorNb", floorNb),
                new KeyValuePair<string, object>("levelID", levelID),
                new KeyValuePair<string, object>("playstyle", playstyle),
                new KeyValuePair<string, object>("levelType", levelType)
                                  );
        }
        
        /// <summary>
        /// Uses a built-in localization event instead of SendCustomEvent_UbiServices, so it repeats
        /// the instance and client check itself.
        /// </summary>
        private static void LocalizationEvent_UbiServices()
        {
            if (!instance || instance.usTracking == null)
                return;
            
            // All four arguments are constants, so every call reports the same language and
            // subtitle values regardless of any game setting.
            EventInfoGameLocalization specificEvent = new EventInfoGameLocalization(
                LanguageId.Enum.LANGUAGE_EN_ID,
                LanguageId.Enum.LANGUAGE_EN_ID,
                LanguageId.Enum.LANGUAGE_RU_ID,
                SubtitlesActivation.Enum.SUBTITLES_FOR_AUDIO_DIALOGS);
            
            instance.usTracking.pushEvent(specificEvent);
        }
        
        #endregion
    }
}
