/*
 * Shared infrastructure for the online layer: two singleton bases, logging helpers and a static
 * configuration. ManualSingleton records each constructed instance as its static Instance and logs
 * an error when one is already set, or when Instance is read before any exists. Singleton creates
 * its instance on first access and calls Init. Logger forwards to Unity's Debug log, and the
 * ILogger extensions add the caller's LogPrefix to every message. OnlineConfiguration holds static
 * flags and settings whose defaults come from its static constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Rendavio.Online
{
    // Keep Singleton class , Manual Singleton without lazy loading (or lazy loading inside instance itself)
    public abstract class SingletonInstance
    {

        protected SingletonInstance() { }
    }
    public class ManualSingleton<T>: SingletonInstance where T : SingletonInstance
    {
        private static T m_instance = null;

        /// <summary>
        /// The cast through object lets a base constructor store this as the derived T; it only
        /// succeeds when the constructed object is a T.
        /// </summary>
        public ManualSingleton() { ManualSingleton<T>.Instance = (T)(object)this; }

        public static T Instance
        {
            get
            {
                // Reading before any construction logs an error and returns null.
                if (ManualSingleton<T>.m_instance == null)
                {
                    Debug.LogError("Manual Singleton not initialized");
                }

                return ManualSingleton<T>.m_instance;
            }
            protected set
            {
                if (ManualSingleton<T>.m_instance != null)
                {
                    Debug.LogError("Manual Singleton already initialized");
                }
                // A second construction logs an error but still replaces the stored instance.
                ManualSingleton<T>.m_instance = value;
            }
        }
    }

    public class Singleton<T>: SingletonInstance where T : SingletonInstance, IService, new()
    {
        private static T m_instance = null;

        public static T Instance {
            get
            {
                // Init runs once, right after creation, on the thread that first reads Instance.
                if(m_instance == null)
                {
                    m_instance = new T();
                    m_instance.Init();
                }
                return m_instance;
            }
        }
    }

    public static class Logger
    {
        public static void LogWarning(string msg)
        {
            Debug.LogWarning(msg);
        }

        /// <summary>
        /// Plain messages are dropped; only warnings, errors and failed asserts reach the Unity
        /// log.
        /// </summary>
        public static void LogMessage(string msg)
        {
        }

        public static void LogError(string msg)
        {
            Debug.LogError(msg);
        }

        public static void LogAssert(bool condition, string msg)
        {
            if (!condition)
                Debug.LogError(msg);
        }
    }

    public static class OnlineServicesExtension
    {

        /// <summary>
        /// Each extension puts the instance's LogPrefix in front of the message, so an Async with
        /// Id 3 logs "Async[3] " followed by the text.
        /// </summary>
        static public void LogWarning(this ILogger instance, string msg)
        {
            Logger.LogWarning(instance.LogPrefix + msg);
        }

        static public void LogMessage(this ILogger instance, string msg)
        {
            Logger.LogMessage(instance.LogPrefix + msg);
        }

        static public void LogError(this ILogger instance, string msg)
        {
            Logger.LogError(instance.LogPrefix + msg);
        }

        static public void LogAssert(this ILogger instance, bool condition, string msg)
        {
            Logger.LogAssert(condition, instance.LogPrefix + msg);
        }

    }

	public class OnlineConfiguration
	{
        static public bool IsOffline	 { get; set; }
        public static int RequestTimout { get; set; }
        static public bool IsUsingHouston { get; set; }
        static public string HoustonVersion { get; set; }
        static public string HoustonPortal { get; set; }

        static public string ApplicationId { get; set; }
        static public bool IsProdUbiservicesEnvironment { get; set; }
        static public string BuildId { get; set; }


        static public bool IsUsingUbiServices { get; set; }
        static public bool IsUsingNativeUbiServices { get; set; }
        static public bool IsUsingRendezVous { get; set; }
        static public string RdvSandboxName { get; set; }
        static public bool RdvIsLocalhost { get; set; }	
        static public bool RdvUseUbiAuth { get; set; }
        /// <summary>
        /// Fixed at 3, with no setter.
        /// </summary>
        static public int MaxConnectionRetry { get { return 3; } }

        static public bool IsTestingGoogle { get; set; }

        /// <summary>
        /// Base address of the game's servers: the Houston configuration and the UbiServices REST
        /// sessions are asked here. The static constructor sets this machine's server,
        /// http://127.0.0.1:9115, as the default.
        /// </summary>
        static public string ServerBaseUrl { get; set; }

        /// <summary>
        /// Defaults for the settings. Properties not assigned here, such as ApplicationId, BuildId,
        /// ProxyName or UbiserviceDebugProfileIndex, start as null, false or zero.
        /// </summary>
        static OnlineConfiguration()
        {
            IsOffline = false;
            IsUsingHouston = false;
            HoustonVersion = "0.0.1";
            HoustonPortal = "All";

            IsUsingUbiServices = false;
            IsUsingNativeUbiServices = true;
            IsUsingRendezVous = false;

            RdvIsLocalhost = false;
            RdvSandboxName = string.Empty;
            IsProdUbiservicesEnvironment = false;
            AskForPlayerName = false;
            LogRequest = true;
            DisplayConnectionStep = false;

            IsUsingProxy = false;

            IsTestingGoogle = false;

            RequestTimout = 60000;

            ServerBaseUrl = "http://127.0.0.1:9115";

            UseDebugLogin = false;

            ResetAccount = false;
        }
        static public bool AskForPlayerName { get; set; }
        static public bool LogRequest { get; set; }
        static public bool DisplayConnectionStep { get; set; }

        static public bool ResetAccount { get; set; }

        static public int UbiserviceDebugProfileIndex { get; set; }

        static public bool IsUsingProxy { get; set; }
        static public string ProxyName { get; set; }

        static public bool UseDebugLogin { get; set; }
    
    }



}
