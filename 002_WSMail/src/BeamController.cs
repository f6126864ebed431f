/*
 * Draws a timed beam with the LineRenderer that Start fetches and hides. StartBeam plays the
 * source particles, waits beamDelay, then for duration seconds grows the line toward the target
 * and widens it, and finally starts EndBeam. EndBeam stops both particle systems, slides the
 * line's start forward and narrows it, then hides the renderer. Both coroutines share _endPoint,
 * taken once, so later target movement is not followed. StartBeam must be run through
 * StartCoroutine after Start.
 */
using UnityEngine;
using System.Collections;

public class BeamController : MonoBehaviour
{
	private LineRenderer beam;


	
	[SerializeField]
	private Transform startPoint;

	[SerializeField]
	private ParticleSystem sourceEffect;

	[SerializeField]
	private ParticleSystem hitEffect;

	private Vector3 _endPoint;

	[SerializeField]
	private float width = 5f;

	[SerializeField]
	private float widthDif = 1.5f;

	[SerializeField]
	private float length = 1000f;

	[SerializeField]
	private int numPos = 5;

	[SerializeField]
	private float speed = 1f;

	[SerializeField]
	private float growRate = 2f;

	[SerializeField]
	private float shrinkRate = 2f;

	[SerializeField]
	private float duration = 3f;

	[SerializeField]
	private float beamDelay = 1f;


	// Use this for initialization
	void Start ()
	{
		beam = gameObject.GetComponent<LineRenderer>();
		beam.enabled = false;
	}
	
	public void StopHitEffect()
	{
		hitEffect.Stop();
	}
	
	public IEnumerator StartBeam(Transform target_point)
	{
		sourceEffect.Play();
		yield return new WaitForSeconds(beamDelay);
		
		_endPoint = target_point.position;
	    
		float startTime = Time.time;
		float endTime = Time.time + duration;

		beam.enabled = true;
		
		hitEffect.Play();
		hitEffect.transform.position = target_point.position;

		while (Time.time <= endTime)
		{
			// With speed 1, the tip reaches full length one second after the beam appears.
			float curEndPos = (Time.time - startTime) * speed;

			if (curEndPos > 1)
			{
				curEndPos = 1f;
			}

			float curWidthTime = (Time.time - startTime) * growRate;
			float curWidth = Mathf.Lerp(0f, width, curWidthTime);

			if (curWidth > width)
			{
				curWidth = width;
			}

			beam.SetPosition(0, startPoint.position);

			for (int i = 1; i < numPos; i++)
			{
				// The beam always points along the target direction for length units, not just to
				// the target; with numPos 5 and curEndPos 0.5, point i sits at fraction 0.125·i.
				beam.SetPosition(i, Vector3.Lerp(startPoint.position, startPoint.position + (_endPoint - startPoint.position).normalized * length, (curEndPos / (numPos - 1)) * i));
			}

			// With width 5 and widthDif 1.5, the start end is about 3.33 wide and the far end 5.
			beam.SetWidth(curWidth / widthDif, curWidth);

			yield return null;
		}

		StartCoroutine(EndBeam(target_point));
	}
	
	public IEnumerator EndBeam(Transform target_point)
	{
		float startTime = Time.time;
		// Lasts 1/speed seconds, long enough for the start point to cover the full length.
		float endTime = Time.time + ((1 / speed));

		sourceEffect.Stop();
		hitEffect.Stop();

		while (Time.time <= endTime)
		{
			float curStartPos = (Time.time - startTime) * speed;
			float curWidthTime = (Time.time - startTime) * shrinkRate;
			float curWidth = Mathf.Lerp(width, 0f, curWidthTime);

			beam.SetPosition(0, Vector3.Lerp(startPoint.position, startPoint.position + (_endPoint - startPoint.position).normalized * length, curStartPos));


			for (int i = 1; i < numPos; i++)
			{
				// Vector3.Lerp clamps above 1, so points ahead of the moving start collect at the
				// far end.
				beam.SetPosition(i, Vector3.Lerp(startPoint.position, startPoint.position + (_endPoint - startPoint.position).normalized * length, curStartPos + ((1f / (numPos - 1)) * i)));
			}

			beam.SetWidth(curWidth / widthDif, curWidth);

			yield return null;
		}

		beam.enabled = false;
	}
	
}
