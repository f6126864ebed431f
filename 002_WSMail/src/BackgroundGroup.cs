using UnityEngine;

/// <summary>
/// The Game scene's backgrounds, one CitySettings child per city. Only the level's city is shown,
/// and it scrolls with the enemy groups at ScrollFactor of their speed.
/// </summary>
public class BackgroundGroup : MonoBehaviour
{
	[SerializeField] private Transform _follow;
	[SerializeField] private float ScrollFactor = 1.0f;

	private CitySettings _current;

	// The level's city, or the first city when none matches.
	public CitySettings GetCitySettings()
	{
		CitySettings[] cities = GetComponentsInChildren<CitySettings>(true);
		foreach (CitySettings city in cities)
		{
			if (GameMgr.Inst.Level != null && city.City == GameMgr.Inst.LevelCity)
				return city;
		}
		return cities.Length > 0 ? cities[0] : null;
	}

	public void InitializeBackground()
	{
		_current = GetCitySettings();
		foreach (CitySettings city in GetComponentsInChildren<CitySettings>(true))
			city.gameObject.SetActive(city == _current);
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		if (_current == null || _follow == null)
			return;
		Vector3 pos = _current.transform.localPosition;
		pos.x = _follow.position.x * ScrollFactor;
		_current.transform.localPosition = pos;
	}
}
