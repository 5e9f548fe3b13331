/*
 * Serializable landmark placements, each a position, a rotation and an element index, held in a
 * list wrapper that can itself be serialized as a field.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace WelroLor
{
	[Serializable]
	public class LandmarkInfo
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public int PresetElementIndex;
	}

	[Serializable]
	public class LandmarkInfoList : IEnumerable<LandmarkInfo>
	{
		[SerializeField]
		private List<LandmarkInfo> m_landmarks = new List<LandmarkInfo>();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_landmarks.GetEnumerator();
		}

		public int Count
		{
			get { return m_landmarks.Count; }
		}

		public LandmarkInfo this[int index]
		{
			get { return m_landmarks[index]; }
			set { m_landmarks[index] = value; }
		}

		public void Add(LandmarkInfo info)
		{
			m_landmarks.Add(info);
		}

		/// <summary>
		/// Removes the first equal entry, which for this class means the same instance. An absent
		/// entry is ignored.
		/// </summary>
		public void Remove(LandmarkInfo info)
		{
			m_landmarks.Remove(info);
		}

		public IEnumerator<LandmarkInfo> GetEnumerator()
		{
			return m_landmarks.GetEnumerator();
		}

		/// <summary>
		/// The array is new, but its elements are the same LandmarkInfo objects that the list
		/// holds.
		/// </summary>
		public LandmarkInfo[] ToArray()
		{
			return m_landmarks.ToArray();
		}

	}
}
