using System;

namespace WelroLor
{
    /// <summary>
    /// A reward as authored in data: a drop ID (gear, material or currency, see Drop.GetDrop) and
    /// its amount.
    /// </summary>
    [Serializable]
    public class SerializedDrop
    {
        public string ID;
        public uint Amount;
    }
}
