using UnityEngine;

/// <summary>
/// A city's look and sound in the Game scene: its music and the lighting of units and monster.
/// </summary>
public class CitySettings : MonoBehaviour
{
	public Defines.Cities City;
	public string AmbientMusic = string.Empty;
	public Material GodzillaMaterial;
	public float UnitGlossiness;
	public Texture UnitDiffuseSky;
	public Texture UnitSpecularSky;
}
