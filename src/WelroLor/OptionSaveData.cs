/*
 * Holds login and online connection settings and saves them through custom serialization.
 * OnlineOption is a plain set of flags and names with defaults. LoginOptionData writes a version
 * string plus that OnlineOption under a fixed key, and reads the version back first when loaded.
 */
namespace WelroLor
{
    using System;
    using System.Runtime.Serialization;
    using Rendavio;
    using UnityEngine;

    [System.Serializable]
    public class OnlineOption
    {
        public bool Online;
        public int SandboxIndex;
        public bool UseFixedUbiTicket;
        public bool UseProxy;

        // Ubiservice components
        public bool IsUsingHouston = true;
        public bool IsUsingUbiservices = true;
        public bool IsUsingRendezVous = true;
        public bool IsUsingAutoLogin = true;
        public bool IsUsingNativeUbiservice = true;

        public string AutoLoginMethod = "Off";  

        // Proxy name
        public string ProxyName = "proxy.example:3128";
    }

    [Serializable]
    public class LoginOptionData : SavableData, ISerializable
    {
        private const string m_currentVersion = "0";

        public OnlineOption m_online = new OnlineOption();

        public LoginOptionData()
        {
        }

        public LoginOptionData(SerializationInfo info, StreamingContext context)
        {
            m_versionAtSave = info.GetString(VersionField);
            if (m_currentVersion != m_versionAtSave)
            {
                m_online = (OnlineOption)info.GetValue(Fields.Online, Types.Online);
            }
            else
            {
                m_online = new OnlineOption();
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The version goes under its own key so the loading constructor can read it before
            // anything else.
            info.AddValue(VersionField, m_versionAtSave);
            info.AddValue(Fields.Online, m_online, Types.Online);
        }

        /// <summary>
        /// Keeps the key's type in one place so saving and loading use the same pair with Fields.
        /// </summary>
        private static class Types
        {
            public static Type Online = typeof(OnlineOption);
        }

        private static class Fields
        {
            public const string Online = "Online";
        }
    }
}
