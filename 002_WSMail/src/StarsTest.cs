using UnityEngine;
using System.Collections;

public class StarsTest : MonoBehaviour
{
	[SerializeField]
	private TweenController [] stars;

	[SerializeField]
	private GameObject [] effects;

	[SerializeField]
	private float initialDelay = 0.25f;

	[SerializeField]
	private float starDelay = 0.25f;

	[SerializeField]
	private float effectDelay = 0.5f;

	// Use this for initialization
	void Start () 
	{		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown("1"))
		{
			StartCoroutine(StarStart(1));
		}
		else if (Input.GetKeyDown("2"))
		{
			StartCoroutine(StarStart(2));
		}
		else if (Input.GetKeyDown("3"))
		{
			StartCoroutine(StarStart(3));
		}
	}

	// Each sequence takes a new id; an older one stops once the id has moved on.
	private int starRun;

	IEnumerator StarStart(int starCount)
	{
		int run = ++starRun;
		// Resets every star so a new key press restarts the sequence.
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].ResetAll();
		}

		yield return new WaitForSeconds(initialDelay);		

		// starCount must not exceed the length of stars or effects.
		for (int i = 0; i < starCount && run == starRun; i++)
		{
			if (stars[i] != null)
			{
				stars[i].ResetAndPlayAll(true, null);
			}

			// Star i starts after initialDelay + i*starDelay; star 1's effect fires at
			// 0.25+0.25+0.5 = 1.0s.
			StartCoroutine(StartEffect(i, run));

			yield return new WaitForSeconds(starDelay);
		}
	}

	IEnumerator StartEffect(int starIndex, int run)
	{
		yield return new WaitForSeconds(effectDelay);

		if (run == starRun && effects[starIndex] != null)
		{
			effects[starIndex].SetActive(true);
			effects[starIndex].GetComponent<ParticleSystem>().Play();			
		}
	}
}
