using UnityEngine;
using System.Collections;

/// <summary>
/// The world map's globe: turns about its vertical axis so one city at a time faces WorldCam.
/// City i sits CityAngle * i degrees round the globe; its button anchor is WorldMapButtonAnchors[i].
/// </summary>
public class CameraRotate : MonoBehaviour
{
	public Camera WorldCam;
	public Transform[] WorldMapButtonAnchors = new Transform[0];
	public bool AllowInput = true;
	[SerializeField] private float CityAngle = 60.0f;
	[SerializeField] private float TweenTime = 1.0f;
	[SerializeField] private float DragSpeed = 0.1f;
	[SerializeField] private WorldMap Map;

	private float _angle;

	public void ActivateCamera(bool active)
	{
		WorldCam.enabled = active;
	}

	public void Reset()
	{
		FocusCity(0);
	}

	public void FocusCity(int city)
	{
		SetAngle(city * CityAngle);
	}

	public IEnumerator TweenToCity(int city)
	{
		float from = _angle;
		for (float t = 0; t < TweenTime; t += Time.deltaTime)
		{
			SetAngle(Mathf.Lerp(from, city * CityAngle, t / TweenTime));
			yield return null;
		}
		FocusCity(city);
		// The map's city buttons follow the city that now faces the camera.
		Map.UpdateButtonScaling();
	}

	// The player's horizontal drag turns the globe, between the first city and the last.
	public void OnDrag(Vector2 delta)
	{
		if (!AllowInput) return;
		SetAngle(Mathf.Clamp(_angle - delta.x * DragSpeed, 0, CityAngle * (WorldMapButtonAnchors.Length - 1)));
		Map.UpdateButtonScaling();
	}

	// On release the globe settles on the nearest city.
	public void OnPress(bool isDown)
	{
		int city = Mathf.RoundToInt(_angle / CityAngle);
		if (!isDown && AllowInput && _angle != city * CityAngle)
			StartCoroutine(TweenToCity(city));
	}

	// 1 for the city facing the camera, falling to 0 a quarter turn away.
	public float GetButtonRadialFactor(int city)
	{
		return Mathf.Clamp01((float)System.Math.Cos((city * CityAngle - _angle) * System.Math.PI / 180));
	}

	private void SetAngle(float angle)
	{
		_angle = angle;
		transform.localRotation = Quaternion.Euler(0, -angle, 0);
	}
}
