using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Dictionary that Unity can serialize: before serialization the pairs are copied into two
/// parallel lists, and after deserialization the dictionary is rebuilt from them. It also keeps
/// the dictionary's own binary serialization, so it can sit in saved profile data.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> m_keys = new List<TKey>();

    [SerializeField]
    private List<TValue> m_values = new List<TValue>();

    public SerializableDictionary()
    {
    }

    public SerializableDictionary(int capacity) : base(capacity)
    {
    }

#pragma warning disable SYSLIB0051
    protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
#pragma warning restore SYSLIB0051

    public void OnBeforeSerialize()
    {
        m_keys.Clear();
        m_values.Clear();
        foreach (KeyValuePair<TKey, TValue> pair in this)
        {
            m_keys.Add(pair.Key);
            m_values.Add(pair.Value);
        }
    }

    /// <summary>
    /// Pairs beyond the shorter list are dropped, and a repeated key keeps its last value.
    /// </summary>
    public void OnAfterDeserialize()
    {
        Clear();
        if (m_keys == null || m_values == null)
        {
            return;
        }

        int count = Math.Min(m_keys.Count, m_values.Count);
        for (int i = 0; i < count; ++i)
        {
            this[m_keys[i]] = m_values[i];
        }
    }
}
