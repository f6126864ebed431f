using UnityEngine;

/// <summary>
/// Two-bar slider. The bar on the leading side jumps to the destination; the other follows it over
/// time. Rising, the bottom bar jumps and the top fills. Falling, the top drops and the bottom
/// drains.
/// </summary>
public class PredictiveSlider : MonoBehaviour
{
	[SerializeField] private UISprite TopBarSprite;
	[SerializeField] private UISprite BottomBarSprite;
	[SerializeField] private float FillTime = 0.25f;					// How long should the bars take to fill if we didn't use a duration in TweenToDestination?

	private float updateSpeed = 0.05f;
	private bool updateCurrent = false;
	
	[HideInInspector]
	public float width = 100f;											// make it so we know how wide to make change spread

	private float lastTime;
	private bool goingUp = true;

		// query functions
	public float CurrentValue { get; private set; }
	public float DestinationValue { get; private set; }
	public float SliderPosition	{ get { return BottomBarSprite.fillAmount * BottomBarSprite.width; } }		// How many pixels across do we fill?
	
	void Start()
	{
		lastTime = Time.realtimeSinceStartup;
		width = TopBarSprite.width;
	}
	
	public void Initialize(float pos)
	{
		CurrentValue = pos;
		DestinationValue = pos;
		updateCurrent = false;
		SetBackgroundSprite(pos);
		SetForegroundSprite(pos);
	}
	
	void Update()
	{
		if(updateCurrent)
		{
			// Real time keeps the fill moving when the time scale is zero. updateSpeed is negative
			// when falling.
			CurrentValue += (Time.realtimeSinceStartup - lastTime) * updateSpeed;
			
			if(goingUp)
			{
				if(CurrentValue > DestinationValue)				// check to see if we've hit our goal
				{
					CurrentValue = DestinationValue;
					updateCurrent = false;
				}
				SetForegroundSprite(CurrentValue);				// set our sprite
			}
			else
			{
				if(CurrentValue < DestinationValue)				// check to see if we've hit our goal
				{
					CurrentValue = DestinationValue;
					updateCurrent = false;
				}
				SetBackgroundSprite(CurrentValue);				// set our sprite
			}
		}
		
		// Updated even when idle, so the first step after TweenToDestination does not include idle
		// time.
		lastTime = Time.realtimeSinceStartup;
	}

	void SetForegroundSprite(float normalizedPos)
	{
		TopBarSprite.fillAmount = normalizedPos;
	}
	
	void SetBackgroundSprite(float normalizedPos)
	{
		BottomBarSprite.fillAmount = normalizedPos;
	}

	#region interface functions

	public void SetDestinationPos(float relPos)								// percentage, 0-1, of where we should go
	{
		// Values outside 0-1 are clamped, so 1.4 fills fully.
		relPos = Mathf.Clamp01(relPos);
		
		goingUp = relPos > CurrentValue;
		DestinationValue = relPos;
		
		if(relPos == CurrentValue)
		{
			SetBackgroundSprite(relPos);
			SetForegroundSprite(relPos);
		}
		else if(goingUp)
		{
			SetBackgroundSprite(relPos);
		}
		else
		{
			SetForegroundSprite(relPos);
		}
	}
	
	public void ResetVirtualPos()												// a way to set where we're going equal to where we are
	{
		DestinationValue = CurrentValue;

		if(goingUp)
		{
			SetBackgroundSprite(CurrentValue);
		}
		else
		{
			SetForegroundSprite(CurrentValue);
		}
	}
	
	public void TweenToDestination(float tweenDuration = -1)
	{
		if(tweenDuration <= 0)
		{
			if(FillTime > 0)
			{
				// From 0.2 to 0.7 with FillTime 0.25 gives a speed of 2 per second. With no
				// duration and FillTime 0 or less, the previous speed is kept, turned toward the
				// destination.
				updateSpeed = (DestinationValue - CurrentValue) / FillTime;
			}
			else
			{
				updateSpeed = Mathf.Sign(DestinationValue - CurrentValue) * Mathf.Abs(updateSpeed);
			}
		}
		else
		{
			updateSpeed = (DestinationValue - CurrentValue) / tweenDuration;
		}
		
		if(CurrentValue != DestinationValue)
		{
			updateCurrent = true;
		}
	}
	
	#endregion
}
