using UnityEngine;
using System.Collections;

/// <summary>
/// Plays "levelUp_bar_anim" by hand from real time, so it runs even with Time.timeScale at 0. The
/// public offset, tint and colour fields are pushed to the material and widgets on every tick.
/// </summary>
public class LevelUpBar : MonoBehaviour {

	private Material mat;
	public float xOffset;
	public Color tint;
	
	[SerializeField]
	private UISprite star;
	public Color starColor;
	[SerializeField]
	private UILabel[] starText;
	public Color starTextColor;
	
	[SerializeField]
	private UILabel levelText;
	public Color levelTextColor;
	
	[SerializeField]
	private UISlider slider;
	[SerializeField]
	private GameObject[] par;
	
	[SerializeField]
	private float ScoreAnimDelay;
	
	private int updateLvl;
	
	private AnimationState anim; //used for fixed animation
	
	bool[] playedEvent = new bool[4];
	
	// Use this for initialization
	void Start () {
		mat = this.gameObject.GetComponent<MeshRenderer>().material;
		anim = this.animation["levelUp_bar_anim"];
	}
	
	public IEnumerator PlayLevelUp(int newLvl){
		// Sets the starting offset before the first animated frame, and each level-up plays its
		// effects again.
		xOffset = 0.9f;
		playedEvent = new bool[4];
		mat.SetTextureOffset("_MainTex", new Vector2(xOffset, 0));
		
		if(slider){
			slider.value = 1;
		}
		
		updateLvl = newLvl;
		levelText.text = Localization.Localize("title_level")+" "+updateLvl.ToString();
		
		yield return StartCoroutine(FixedAnimation());
	}
	
	IEnumerator FixedAnimation() {
        float totalTime = 0;
        anim.time = 0;
        anim.enabled = true;
        float lastTime = Time.realtimeSinceStartup;
        yield return null;
        animation.Play();
        // The clip time comes from realtimeSinceStartup through normalizedTime. The slider is
        // zeroed once ScoreAnimDelay seconds have elapsed.
        while (anim.time <= ScoreAnimDelay) {
            FixedAnimLoop(ref totalTime, ref lastTime);
            yield return new WaitForEndOfFrame();
        }
		SetValues();
        // The rest of the clip runs as a separate coroutine, so PlayLevelUp's caller resumes at
        // ScoreAnimDelay, not at the end of the clip.
        StartCoroutine(FinishAnimation(totalTime, lastTime));
    }

	IEnumerator FinishAnimation(float totalTime, float lastTime) {
		while (anim.time <= anim.length) {
			FixedAnimLoop(ref totalTime, ref lastTime);
			yield return new WaitForEndOfFrame();
		}
		anim.enabled = false;
	}
	
	void FixedAnimLoop(ref float totalTime, ref float lastTime) {
        totalTime += (Time.realtimeSinceStartup - lastTime);
        anim.normalizedTime = totalTime / anim.length;
        lastTime = Time.realtimeSinceStartup;
		
		// playedEvent is reset by PlayLevelUp, so each effect plays once per level-up. Effects 2
		// and 0 fire on the first tick and effect 1 after 0.4 s; index 3 only marks 1 s and plays
		// nothing.
		if(!playedEvent[2]){
			startEffect(2);
			playedEvent[2] = true;
		}
		if(!playedEvent[1] && totalTime >= 0.4f){
			startEffect(1);
			playedEvent[1] = true;
		}
		if(!playedEvent[0]){
			startEffect(0);
			playedEvent[0] = true;
		}
		if(!playedEvent[3] && totalTime >= 1){
			playedEvent[3] = true;
		}
		
		mat.SetTextureOffset("_MainTex", new Vector2(xOffset, 0));
		mat.SetColor("_TintColor", tint);
		
		star.color = starColor;
		foreach(UILabel label in starText){
			label.color = starTextColor;
		}
		levelText.color = levelTextColor;
    }
	
	void SetValues(){
		//important: set the value to zero so that they don't animation from 1-0
		if(slider){
			slider.value = 0;
		}
	}
	
	/// <summary>
	/// Activates the effect object and its direct children before playing. Null entries are
	/// skipped, and each entry needs a ForceParticleAnimator.
	/// </summary>
	private void startEffect(int i){
		if(par[i]){
			if(!par[i].activeSelf){
				par[i].SetActive(true);
				for(int x = 0; x < par[i].transform.childCount; x++){
					par[i].transform.GetChild(x).gameObject.SetActive(true);
				}
			}

			StartCoroutine(par[i].GetComponent<ForceParticleAnimator>().PlayFX());
		}
	}
}
