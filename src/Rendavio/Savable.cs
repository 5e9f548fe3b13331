/*
 * Base class for objects that SaveManager writes and loads. A subclass converts itself to and from
 * SavableData and may override the hooks called before and after each write. IsDirty starts true
 * and is not serialized.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Rendavio
{
	public abstract class Savable
	{
		public bool IsDirty
		{
			get { return m_isDirty; }
			set { m_isDirty = value; }
		}

		public abstract SavableData GetSavableObject();
		public abstract void SetupFromSavableObject(SavableData source);

        public virtual void OnSaveStarted(string path, bool fileExist)
        {

        }

        public virtual void OnSaveEnded(string path, bool fileExist, SavableData objectToSave)
        {

        }

        [NonSerialized]
		private bool m_isDirty = true;
    }
}
