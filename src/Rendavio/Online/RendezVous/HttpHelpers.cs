/*
 * Declares plain data types: a delta record holding a type, a parameters string and an int value,
 * and a serializable string-to-object dictionary with copy and empty constructors.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Rendavio.Online.RendezVous
{
    public class DungeonFinishedDelta
    {
        public string Type;
        public string Parameters;
        public int Value;
    }

    [Serializable]
    public class MetaDataCollection : Dictionary<string, System.Object>
    {
        public MetaDataCollection(Dictionary<string, System.Object> other)
            : base(other)
        {
        }

        public MetaDataCollection() : base()
        {
        }
    }
}
