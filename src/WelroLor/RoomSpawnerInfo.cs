/*
 * Serializable spawner data for rooms, each type marked Obsolete without error: a spawner asset
 * with waves, start condition and random chance, a per-room instance pairing such an asset with a
 * tile transform and power level, and a list wrapper for those instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor {
[System.Obsolete("Related to the old spawner system", false)]
[Serializable]
public class RoomSpawnerInfo : MightyScriptableObject
{
	public MightySpawnerWave[] SpawnerWaves;
	public SpawnerStartCondition StartCondition;
	[Range(0.0f,1.0f)]
	public float RandomChance;
	
	public RoomSpawnerInfo()
	{
	}
}

[System.Obsolete("Related to the old spawner system", false)]
[Serializable]
public class RoomSpawnerInstanceInfo : IRoomGameEvent
{
	public MightyTileTransform Transform;
	public RoomSpawnerInfo Spawner;
	public float PowerLevel = 1;
	
	public RoomSpawnerInstanceInfo()
	{
		this.Transform = new MightyTileTransform();
		this.PowerLevel = 1;
	}
	
	public RoomGameEventType GetGameEventType()
	{
		return RoomGameEventType.Spawn;
	}
}

[System.Obsolete("Related to old spawners", false)]
[Serializable]
public class SpawnerInstanceList
{
	public List<RoomSpawnerInstanceInfo> SpawnerList;

	public SpawnerInstanceList()
	{
		this.SpawnerList = new List<RoomSpawnerInstanceInfo>();
	}
}

}
