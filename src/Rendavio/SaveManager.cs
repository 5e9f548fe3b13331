/*
 * Writes and reads Savable objects as binary-serialized SavableData files, one file per Savable
 * type. Each path comes from the SavableFileNameAttribute on that type. Registered savables are
 * written by SaveAll, and Save skips objects that are not dirty unless forced. loadSavable fills a
 * caller-supplied instance from its file, or marks it dirty when no file exists. One
 * BinaryFormatter instance is shared by every save and load.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Rendavio
{
	/// <summary>
	/// A Singleton class used to handle the save operations.
	/// </summary>
	public class SaveManager : SingletonMonoBehaviour<SaveManager>
	{
		private List<Savable> m_savableList = new List<Savable>();

        private BinaryFormatter m_formater = new BinaryFormatter();

		public void RegisterSavable(Savable s)
		{
			m_savableList.Add(s);
		}

		public void UnregisterSavable(Savable s)
		{
			m_savableList.Remove(s);
		}

        /// <summary>
        /// The type must carry SavableFileNameAttribute, because GetCustomAttributes otherwise
        /// returns an empty array and indexing [0] throws. The true argument makes inherited
        /// attributes count.
        /// </summary>
        public bool IsSaveExisting<T>()
        {
            var savableFileName = typeof(T).GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]
                as SavableFileNameAttribute;

            return File.Exists(savableFileName.m_filePath);
        }

		/// <summary>
		/// Returns true only when a write happened and the file already existed before it; a
		/// skipped save or a first save returns false.
		/// </summary>
		public bool Save(Savable s, bool force)
		{
            bool fileExist = false;

            if (force || s.IsDirty)
            {
                // Save
                var savableFileName = s.GetType().GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]
                    as SavableFileNameAttribute;

                // Checked before File.Open with FileMode.Create, which creates or truncates the
                // file, so both hooks learn whether a previous save was there.
                bool fileExisting = File.Exists(savableFileName.m_filePath);

                s.OnSaveStarted(savableFileName.m_filePath, fileExisting);

                // Serialize the object
                var file = File.Open(savableFileName.m_filePath, FileMode.Create);

                // get the objectToSave
                var objectToSave = s.GetSavableObject();
                // Stamps the running application version into the data just before it is written.
                objectToSave.m_versionAtSave = Application.version;
                m_formater.Serialize(file, objectToSave);

                file.Close();

                s.IsDirty = false;

                fileExist = fileExisting;

                s.OnSaveEnded(savableFileName.m_filePath, fileExist, objectToSave);
            }

            return fileExist;
        }

        public bool Save(Savable s)
        {
            return Save(s, false);
        }

        public void SaveAll()
        {
            for (int i = 0; i < m_savableList.Count; ++i)
            {
                Savable savable = m_savableList[i];
                Save(savable);
            }
        }

        /// <summary>
        /// Fills target in place and returns it. With a file, IsDirty is cleared before
        /// SetupFromSavableObject, so any dirty flag the setup sets survives. Without a file,
        /// IsDirty is set so the next Save writes it.
        /// </summary>
        public T loadSavable<T>(T target) where T : Savable, new()
        {
            var savableFileName = typeof(T).GetCustomAttributes(typeof(SavableFileNameAttribute), true)[0]
                    as SavableFileNameAttribute;

            if (File.Exists(savableFileName.m_filePath))
            {
                // Deserialize the profile
                var file = File.Open(savableFileName.m_filePath, FileMode.Open);

                var savedData = (SavableData)m_formater.Deserialize(file);

                file.Close();

                target.IsDirty = false;
                target.SetupFromSavableObject(savedData);
            }
            else
            {
                target.IsDirty = true;
            }

            return target;
        }
    }

    [Serializable]
    public class SavableData
    {
        protected const string VersionField = "SavedVersion";

        [SerializeField]
        public string m_versionAtSave = "None";
    }

    public class SavableFileNameAttribute : Attribute
    {
        public readonly string m_fileName;
        public readonly string m_filePath;

        public SavableFileNameAttribute(string fileName)
        {
            m_fileName = fileName;
            // The full path is fixed when the attribute is constructed, under Unity's persistent
            // data folder.
            m_filePath = Application.persistentDataPath + "/" + fileName;
        }
    }
}
