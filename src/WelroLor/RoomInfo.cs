/*
 * Room asset: pivot, tile size, entrance and exit placements, environment and collision-box lists,
 * and a shape value; HasEntrance and HasExit test the entrance and exit tile indices against the
 * grid's outer rows and columns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor {
[Serializable]
public class RoomInfo : MightyScriptableObject
{
	/// <summary>
	/// Apart from Null, each value is a distinct bit, so values can be combined bitwise.
	/// </summary>
	public enum RoomShapeType
	{
		Null = 0,
		Small = 1,
		Big = 2,
		WithWalls = 4,
		WithoutWalls = 8,
	}
	
	public Vector3 Pivot;
	public IntVector2 Size;
	
	public RoomEntranceInfo Entrance;
	public RoomExitInfo Exit;

	public List<EnvironmentInfo> Environments;
	public List<CollisionBoxInfo> CollisionBoxes;

	public RoomShapeType RoomShape;
	
	public RoomInfo()
	{
		Name = "New Room";
		Pivot = default(Vector3);
		Size = IntVector2.One;
		Entrance = new RoomEntranceInfo();
		Exit = new RoomExitInfo();
		Environments = new List<EnvironmentInfo>();
		CollisionBoxes = new List<CollisionBoxInfo>();	
	}

	/// <summary>
	/// True only when the index lies on an outer column or row; interior and out-of-range indices
	/// give false. E.g. Size 5x4: (0,2) and (2,0) are true, (2,2) and (0,0) false.
	/// </summary>
	public bool HasEntrance()
	{
		IntVector2 index = this.Entrance.Transform.TileIndex;
		bool isValid = false;
		
		if(index.x == 0 || index.x == this.Size.x-1)
			isValid = (index.y > 0 && index.y < this.Size.y);
		else if(index.y == 0 || index.y == Size.y-1)
			isValid = (index.x > 0 && index.x < this.Size.x);
		
		return isValid;
	}
	
	/// <summary>
	/// Same test as HasEntrance, applied to the exit tile.
	/// </summary>
	public bool HasExit()
	{
		IntVector2 index = this.Exit.Transform.TileIndex;
		bool isValid = false;
		
		if(index.x == 0 || index.x == this.Size.x-1)
			isValid = (index.y > 0 && index.y < this.Size.y);
		else if(index.y == 0 || index.y == Size.y-1)
			isValid = (index.x > 0 && index.x < this.Size.x);
		
		return isValid;
	}
}
}
