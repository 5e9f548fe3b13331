/*
 * Describes one profile property: each constructor stores the default value and sets the matching
 * ContentType, Int, Float or String.
 */
using System;

namespace WelroLor
{
	public class PropertyInfo {
		public PropertyInfo(int i)
		{
			ContentType = WelroLor.ContentType.Int;
			DefaultValue = i;
		}
		public PropertyInfo(float f)
		{
			ContentType = WelroLor.ContentType.Float;
			DefaultValue = f;
		}
		public PropertyInfo(string s)
		{
			ContentType = WelroLor.ContentType.String;
			DefaultValue = s;
		}
		public ContentType ContentType { get; set; }
		public object DefaultValue { get; set; }
	}
}
