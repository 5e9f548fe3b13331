/*
 * Turns parameter dictionaries into JSON text or URL query strings and maps default values to
 * null. JSONEncode walks the top-level pairs and hands nested string or object dictionaries to
 * JSONEncodeImpl. URLEncode writes escaped key=value pairs joined by '&'. Every encoder skips null
 * values, so a null returned by the NullIf helpers makes that field disappear from the output.
 * Values of a type an encoder does not handle are reported through the RendezVous service's
 * LogAssert.
 */
using System.Collections.Generic;
using SimpleJSON;
using System.Text;

namespace Rendavio.Online.RendezVous.Http
{
    internal static class Helper
    {
        public static object FieldsOrNull(object fields)
        {
            return fields;
        }

        /// <summary>
        /// Returns null when i equals the sentinel value and otherwise the boxed int. For example,
        /// NullIfEqual(0, 0) gives null, so the encoders drop the field, while NullIfEqual(5, 0)
        /// gives 5.
        /// </summary>
        public static object NullIfEqual(int i, int value)
        {
            if (i == value)
            {
                return null;
            }
            return i;
        }

        /// <summary>
        /// Uses ordinal string equality, so two nulls also count as equal and give null.
        /// </summary>
        public static object NullIfEqual(string s, string value)
        {
            if (s == value)
            {
                return null;
            }
            return s;
        }

        /// <summary>
        /// An empty list becomes null, a null list stays null, and a list with items is returned
        /// unchanged.
        /// </summary>
        public static object NullIfEmpty<T>(List<T> l)
        {
            if (l != null && l.Count == 0)
            {
                return null;
            }
            return l;
        }

        public static MetaDataCollection DictOrNull(MetaDataCollection p)
        {
            return p;
        }

        /// <summary>
        /// Builds a flat JSON object from string pairs and leaves out pairs whose value is null.
        /// The dictionary itself must not be null, because the foreach would throw.
        /// </summary>
        public static JSONClass JSONEncodeImpl(Dictionary<string, string> parameters)
        {
            JSONClass node = new JSONClass();
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                if (pair.Value != null)
                {
                    node.Add(pair.Key, new SimpleJSON.JSONData(pair.Value));
                }
            }
            return node;
        }

        /// <summary>
        /// Nested encoder for object dictionaries that writes int and string values only. Lists,
        /// longs and nested dictionaries inside it reach the LogAssert branch.
        /// </summary>
        public static JSONClass JSONEncodeImpl(Dictionary<string, object> parameters)
        {
            JSONClass node = new JSONClass();

            foreach(KeyValuePair<string, object> pair in parameters)
            {
                if (pair.Value != null)
                {
                    if (pair.Value is int)
                    {
                        node.Add(pair.Key, new SimpleJSON.JSONData((int)pair.Value));
                        // The continue statements keep handled values away from the LogAssert
                        // below; if LogAssert returns, an unhandled key gets no entry.
                        continue;
                    }
                    if (pair.Value is string)
                    {
                        node.Add(pair.Key, new SimpleJSON.JSONData((string)pair.Value));
                        continue;
                    }
                    ManualSingleton<RendezVousService>.Instance.LogAssert(false, "OnlineServices.RendezVous.Http.Helper.JSONEncodeImpl: Unhandled type");
                }
            }

            return node;
        }

        /// <summary>
        /// A null dictionary yields the text of an empty JSON object rather than throwing.
        /// Otherwise each non-null pair is converted by type and added under its key.
        /// </summary>
        public static string JSONEncode(Dictionary<string, object> parameters)
        {
            if(parameters == null)
            {
                return "{}";
            }

            JSONClass node = new JSONClass();
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                if (pair.Value != null)
                {
                    SimpleJSON.JSONNode jsonnode = null;

                    if (pair.Value is string)
                    {
                        jsonnode = new SimpleJSON.JSONData((string)pair.Value);
                    }
                    else if (pair.Value is int)
                    {
                        jsonnode = new SimpleJSON.JSONData((int)pair.Value);
                    }
                    else if (pair.Value is List<string>)
                    {
                        // A string list becomes one comma-joined string rather than a JSON array,
                        // so ["a","b"] is sent as "a,b".
                        jsonnode = new SimpleJSON.JSONData(string.Join(",", (pair.Value as List<string>).ToArray()));
                    }
                    else if (pair.Value is Dictionary<string, string>)
                    {
                        jsonnode = JSONEncodeImpl(pair.Value as Dictionary<string, string>);
                    }
                    else if (pair.Value is Dictionary<string, object>)
                    {
                        jsonnode = JSONEncodeImpl(pair.Value as Dictionary<string, object>);
                    }
                    else
                    {
                        ManualSingleton<RendezVousService>.Instance.LogAssert(false, "OnlineServices.RendezVous.Http.Helper.JSONEncode: Unhandled type");
                    }

                    // jsonnode stays null only in the unhandled-type branch, so such keys are not
                    // added.
                    if (jsonnode != null)
                    {
                        node.Add(pair.Key, jsonnode);
                    }
                }
            }
            return node.ToString();
        }

        /// <summary>
        /// Keys and string values, including each list item, are escaped as UTF-8, and ints and
        /// longs are written as decimals. Unlike JSONEncode, there is no null guard on the
        /// dictionary. For example, {a:"x", n:3, skip:null, tags:["p","q"]} gives
        /// "a=x&amp;n=3&amp;tags=p,q".
        /// </summary>
        public static string URLEncode(Dictionary<string, object> parameters)
        {
            bool first = true;
            StringBuilder urlBuilder = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                if (pair.Value == null)
                {
                    continue;
                }
            
                // first is cleared only when a pair is actually written, so a skipped null pair
                // leaves no stray '&' at the start.
                if (first)
                {
                    first = false;
                }
                else
                {
                    urlBuilder.Append("&");
                }
            
                urlBuilder.Append(UnityEngine.WWW.EscapeURL(pair.Key, System.Text.Encoding.UTF8));
                urlBuilder.Append("=");
            
                if (pair.Value is string)
                {
                    urlBuilder.Append(UnityEngine.WWW.EscapeURL((string)pair.Value, System.Text.Encoding.UTF8));
                }
                else if (pair.Value is int)
                {
                    urlBuilder.Append((int)pair.Value);
                }
                else if (pair.Value is long)
                {
                    urlBuilder.Append((long)pair.Value);
                }
                else if (pair.Value is List<string>)
                {
                    List<string> values = (List<string>)pair.Value;
                    bool innerfirst = true;
                    // Items are escaped one by one while the commas between them are literal, so a
                    // comma inside an item is escaped and stays apart from the separators.
                    foreach (string value in values)
                    {
                        if (innerfirst)
                        {
                            innerfirst = false;
                        }
                        else
                        {
                            urlBuilder.Append(",");
                        }
                        urlBuilder.Append(UnityEngine.WWW.EscapeURL(value, System.Text.Encoding.UTF8));
                    }
                }
                else
                {
                    // The key and '=' were already appended above, so if LogAssert returns, the
                    // key is left with an empty value.
                    ManualSingleton<RendezVousService>.Instance.LogAssert(false, "OnlineServices.RendezVous.Http.Helper.URLEncode: Unhandled type");
                }
            }

            return urlBuilder.ToString();
        }

        public static object Role(string role)
        {
            return string.Empty;
        }
    }
}
