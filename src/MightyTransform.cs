/*
 * Serializable local position, orientation and scale, plus a tile-grid index in the subclass; the
 * copy constructors copy every field, so a copy shares no state with its source.
 */
using UnityEngine;
using System;

[Serializable]
public class MightyTransform
{
	public Vector3 LocalPosition = Vector3.zero;
	public Quaternion LocalOrientation = Quaternion.identity;
	public Vector3 LocalScale = Vector3.one;
	
	public MightyTransform()
	{
		
	}
	
	public MightyTransform(MightyTransform other)
	{
		LocalPosition = other.LocalPosition;
		LocalOrientation = other.LocalOrientation;
		LocalScale = other.LocalScale;
	}
}

[Serializable]
public class MightyTileTransform : MightyTransform
{
	public IntVector2 TileIndex = new IntVector2(0,0);
	
	public MightyTileTransform()
	{
		
	}
	
	/// <summary>
	/// Only the tile index is set; position, orientation and scale keep their defaults.
	/// </summary>
	public MightyTileTransform(IntVector2 tileIndex)
	{
		TileIndex = new IntVector2(tileIndex.x,tileIndex.y);
	}
	
	public MightyTileTransform(MightyTileTransform other) : base(other)
	{
		TileIndex = new IntVector2(other.TileIndex.x, other.TileIndex.y);
	}
	
	/// <summary>
	/// Prints just the tile index, without position, orientation or scale.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}", TileIndex);
	}
}
