/*
 * Scene component holding a city's map node texture, level location transforms and scroll limits.
 */
using UnityEngine;

public class CityBackdrop : MonoBehaviour
{
	public Texture2D MapNodeTexture;
	public Transform[] LevelLocations;
    public int minScroll = 100;
    public int maxScroll = -3500;
}
