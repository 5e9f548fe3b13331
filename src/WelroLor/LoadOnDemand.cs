/*
 * Attribute for fields only that stores one field name, read back through FieldName.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class LoadOnDemand : System.Attribute
	{
		string m_fieldName;
		public LoadOnDemand( string fieldName)
		{
			m_fieldName = fieldName;
		}
		public string FieldName {
			get { return m_fieldName; }
		}
	}
}
