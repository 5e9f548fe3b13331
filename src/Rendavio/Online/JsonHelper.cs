/*
 * Converts between JSON text and objects, picking SimpleJSON nodes or Unity's JsonUtility by type.
 * FromJson checks the requested type at runtime and dispatches on it. Object yields default, and
 * JSONNode and JSONArray are parsed directly. Other JSONNode subclasses are copied key by key into
 * a new instance. Arrays are split by SimpleJSON and each element is decoded again through
 * FromJson. Every other type goes to JsonUtility.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Rendavio.Online
{
    [Serializable]
    public class Wrapper<T>
    {
        public T[] Items;
    }

    public static class JsonHelper
    {
    	
        /// <summary>
        /// SimpleJSON nodes serialize themselves; other objects go through JsonUtility without
        /// pretty printing.
        /// </summary>
        public static string ToJson(object obj)
        {
        if (obj is JSONNode)
        {
            return ((JSONNode)obj).ToString();
            }
            else
            {
                return JsonUtility.ToJson(obj, false);
            }
        }

        public static T FromJsonObject<T>(string arg)
        {
            return JsonUtility.FromJson<T>(arg);
	    }

        public static T[] FromJsonArray<T>(string arg)
        {
            JSONNode jsonArray = JSON.Parse(arg);
            // Each child is written back to text as an object and decoded on its own, so
            // [{"a":1},{"a":2}] with a class T yields two instances. Elements are read through
            // AsObject, so they are expected to be JSON objects.
            T[] result = new T[jsonArray.Count];
            int i = 0;
            foreach(JSONNode x in jsonArray.Children)
            {
                result[i++] = FromJson<T>(x.AsObject.ToString());
            }
            return result;
        }


    public static T FromJsonJSONNodeToJSONClass<T>(JSONNode node) where T : JSONClass, new()
    {
            T fromUT = new T();
            JSONClass data = node.AsObject;
            // Copies the parsed node's top-level pairs into a new T, so the result has the
            // caller's JSONClass subtype rather than the type the parser created.
            foreach(KeyValuePair<string, JSONNode> pair in data) {
                fromUT.Add(pair.Key, pair.Value);
            }

        return fromUT;
    }

    public static T FromJsonStringToJSONClass<T>(string arg) where T : JSONClass, new()
    {
            JSONClass node = (JSONClass) JSON.Parse(arg);
            return FromJsonJSONNodeToJSONClass<T>(node);
    }
    public static T FromJson<T>(string arg)
    {
            
            System.Type type = typeof(T);

            if (type == typeof(object)){

                return default(T);
            }
            if (type == typeof(JSONNode) || type == typeof(JSONArray)) {
                return (T) typeof(JSON).GetMethod("Parse").Invoke(null, new object[]{arg});                
            }
            if (type.IsSubclassOf(typeof(JSONNode)))
            {
                System.Type parameterUbiserviceBaseMessageType = typeof(T);
                // An unconstrained T cannot satisfy the JSONClass and new() constraints of
                // FromJsonStringToJSONClass, so that method is closed over T by reflection at
                // runtime.
                MethodInfo method = typeof(JsonHelper).GetMethod("FromJsonStringToJSONClass");
                MethodInfo genericMethod = method.MakeGenericMethod(parameterUbiserviceBaseMessageType);
                return (T) genericMethod.Invoke(null, new object[] { arg });
            }
            if (type.IsArray) {
                System.Type parameterUbiserviceBaseMessageType = typeof(T).GetElementType();
                MethodInfo method = typeof(JsonHelper).GetMethod("FromJsonArray");
                MethodInfo genericMethod = method.MakeGenericMethod(parameterUbiserviceBaseMessageType);
                return (T)genericMethod.Invoke(null, new object[] { arg });
            }
            return FromJsonObject<T>(arg);
    }

    }
}
