using UnityEngine;
using System.Xml.Serialization;

// TilePoint is a x, y grid location struct
public struct TilePoint
{
	public int	x;
	public int y;
	
	public TilePoint(int px, int py)
	{
		x = px;
		y = py;
	}
	
	/// <summary>
	/// TilePoint(3, 4) prints "(3, 4)".
	/// </summary>
	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
