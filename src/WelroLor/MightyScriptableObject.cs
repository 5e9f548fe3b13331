/*
 * Base ScriptableObject with Name and Guid that keeps references to other such objects as Guid
 * strings. A private field tagged LoadOnDemand names a public reference field through the
 * attribute's FieldName: OnBeforeSerialize writes the referenced object's Guid into the private
 * field, Load resolves that Guid through the asset database back into the reference, and Unload
 * clears the reference while the Guid string stays, so Load can run again.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace WelroLor {
	public abstract class MightyScriptableObject : ScriptableObject, ISerializationCallbackReceiver
	{
		public string Name;
		public string Guid;

		public virtual void OnBeforeSerialize ()
		{
			FieldInfo[] fields = GetType().GetFields(BindingFlags.NonPublic |BindingFlags.Instance);

			foreach (var field in fields) {
				object[] atts = field.GetCustomAttributes (typeof(LoadOnDemand), true);
				// GetField(string) finds only public members, so the field the attribute names
				// must be public.
				if (atts.Length == 1) {
					LoadOnDemand att = (LoadOnDemand)atts[0];
					FieldInfo referenceField = GetType ().GetField (att.FieldName);

					MightyScriptableObject referenceValue =
						(MightyScriptableObject)referenceField.GetValue(this);

					// A null reference leaves the stored Guid untouched, so an unloaded reference
					// keeps its key.
					if(referenceValue != null)
					{
						field.SetValue(this, referenceValue.Guid);
					}
				}
			}
		}
		
		public virtual void OnAfterDeserialize ()
		{
		}

		public void Load()
		{
			FieldInfo[] fields = GetType().GetFields(BindingFlags.NonPublic |BindingFlags.Instance);

			foreach (var field in fields) {
				object[] atts = field.GetCustomAttributes (typeof(LoadOnDemand), true);
				if (atts.Length == 1) {
					LoadOnDemand att = (LoadOnDemand)atts[0];
					FieldInfo referenceField = GetType().GetField (att.FieldName);
					
					// Throws when the stored Guid is not in the asset database.
					referenceField.SetValue(this, MightyDatabase<string, string, MightyScriptableObject>.GetAsset((string)field.GetValue (this), MightyAssetDatabase.c_objectResourcePath));
				}
			}
		}

		public void Unload()
		{
			FieldInfo[] fields = GetType ().GetFields (BindingFlags.NonPublic | BindingFlags.Instance);
			
			foreach (var field in fields) {
				object[] atts = field.GetCustomAttributes (typeof(LoadOnDemand), true);
				if (atts.Length == 1) {
					LoadOnDemand att = (LoadOnDemand)atts [0];
					FieldInfo referenceField = GetType ().GetField (att.FieldName);
					
					referenceField.SetValue (this, null);
				}
			}
		}
	}
}
