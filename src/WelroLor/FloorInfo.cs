/*
 * Stores one floor's bounds, rooms and per-preset landmark lists. FloorLandmarkInfo maps a preset
 * name to its landmark list and creates that list on the first add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelroLor
{
    public class FloorInfo : MightyScriptableObject
    {
        public Rect BoundingBox;
        public List<RoomInFloorInfo> Rooms;
        public FloorLandmarkInfo Landmarks;

        public FloorInfo()
        {
            BoundingBox = new Rect();
            Rooms = new List<RoomInFloorInfo>();
            Landmarks = new FloorLandmarkInfo();
        }

        public LandmarkInfoList GetLandmarks(PresetInfo preset)
        {
            LandmarkInfoList list;
            // A missing preset gives a fresh empty list that is not stored, so adding to it does
            // not change the floor; FloorLandmarkInfo.AddLandmark is what stores a new list.
            if (!Landmarks.TryGetValue(preset.Name, out list))
				{
                list = new LandmarkInfoList();
				}

            return list;
			}
    }
    [Serializable]
	public class FloorLandmarkInfo : SerializableDictionary<string, LandmarkInfoList>
	{
		public void AddLandmark(string presetName, LandmarkInfo info)
		{
			LandmarkInfoList infoList;
			if (!TryGetValue(presetName, out infoList))
			{
				infoList = new LandmarkInfoList();
				Add(presetName, infoList);
			}

			infoList.Add(info);
		}

		public void RemoveLandmark(string presetName, LandmarkInfo info)
		{
			LandmarkInfoList infoList;
            if (TryGetValue(presetName, out infoList))
            {
                infoList.Remove(info);
            }
        }

		public LandmarkInfo[] GetLandmarks(string presetName)
		{
            LandmarkInfoList infoList;

            // Covers both an absent preset and one stored with a null list, returning an empty
            // array in either case.
            if (!TryGetValue(presetName, out infoList) || infoList == null)
            {
                infoList = new LandmarkInfoList();
			}

            return infoList.ToArray();
		}
    }

}
