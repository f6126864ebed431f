using UnityEngine;

/// <summary>
/// Counts the number shown by this object's UILabel towards a destination, in real time so it
/// also runs while the game is paused. MinDigits pads with leading zeros.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class NumberAnimation : MonoBehaviour
{
	public float Duration = 0.5f;
	public int MinDigits = 0;
	public float CurrentNumber;

	private float _from, _to, _duration, _time, _lastTime;
	private bool _paused;
	private System.Action _finished;
	private UILabel _label;

	private UILabel Label { get { if (_label == null) _label = GetComponent<UILabel>(); return _label; } }

	public int width { get { return Label.width; } }

	public void SetupAnimation(float from, float to, float duration, System.Action finished)
	{
		CurrentNumber = _from = from;
		_to = to;
		_duration = duration;
		_time = 0;
		_finished = finished;
		_paused = false;
		_lastTime = Time.realtimeSinceStartup;
		Refresh();
	}

	// Counts from the number shown now, or jumps there when animate is false.
	public void UpdateDestinationDynamically(int destination, bool animate = true)
	{
		SetupAnimation(animate ? CurrentNumber : destination, destination, animate ? Duration : 0, null);
	}

	public void Pause()
	{
		_paused = true;
	}

	public void Resume()
	{
		_paused = false;
		_lastTime = Time.realtimeSinceStartup;
	}

	public void Refresh()
	{
		Label.text = ((int)CurrentNumber).ToString("D" + MinDigits);
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup, elapsed = now - _lastTime;
		_lastTime = now;
		if (_paused || (CurrentNumber == _to && _finished == null))
			return;
		_time += elapsed;
		CurrentNumber = _time >= _duration ? _to : Mathf.Lerp(_from, _to, _time / _duration);
		Refresh();
		if (CurrentNumber == _to && _finished != null)
		{
			System.Action finished = _finished;
			_finished = null;
			finished();
		}
	}
}
