/*
 * Header that shows a level's city, number and star rating, or a loading label when no level info
 * is given. ActivateHeaderPanel fills the labels and then calls TransitionIn, which claims the
 * common camera. TransitionComplete releases the camera on the way out. RefreshStars either fills
 * stars at once, or clears all three and lets AnimateStars fill them one at a time with a tween
 * and a particle effect.
 */
using UnityEngine;
using System.Collections;

public class LevelHeaderPanel : GUIPanel
{
    [SerializeField] UILabel _cityLabel;
    [SerializeField] UILabel _levelNumberLabel;
    [SerializeField] UILabel _loadLabel;

    [SerializeField] GameObject _starsAnchor;
    [SerializeField] GameObject[] _starSprites;

    [SerializeField] ForceParticleAnimator[] _starEffects;
    [SerializeField] float _starDelay = 0.25f;

    /// <summary>
    /// Stars are shown or hidden only through alpha: 0 hides the white sprite, 1 shows it.
    /// </summary>
    Color starEmpty = new Vector4(1f, 1f, 1f, 0f);
    Color starFilled = new Vector4(1f, 1f, 1f, 1f);

    public override void TransitionIn()
    {
        CommonScreensMgr.Inst.SetCommonCamera(this.name, true);

        base.TransitionIn();
    }

    public override void TransitionComplete()
    {
        if (_transitionDir < 0)
            CommonScreensMgr.Inst.SetCommonCamera(this.name, false);

        base.TransitionComplete();
    }

    public void ActivateHeaderPanel(bool displayLevelInfo, LevelDef level = null)
    {
        if (displayLevelInfo)
        {
            _loadLabel.gameObject.SetActive(false);

            // With displayLevelInfo true but a null level, the load label is hidden while the
            // earlier labels and stars stay as they were.
            if (level != null)
            {
                string cityString = string.Empty;
                // City values not listed leave cityString empty.
                switch (level.City)
                {
                    case Defines.Cities.SanFrancisco:
                        cityString = "city_sanfrancisco";
                        break;
                    case Defines.Cities.SanFranciscoWater:
                        cityString = "city_sanfrancisco_water";
                        break;
                    case Defines.Cities.Tokyo:
                        cityString = "city_tokyo";
                        break;
                    case Defines.Cities.TokyoWater:
                        cityString = "city_tokyo_water";
                        break;
                }
                
                _cityLabel.text = Localization.Localize(cityString);
                // Drops the first five characters and then the leading zeros, so an ID ending
                // "…012" after five characters shows "12". A suffix made only of zeros shows
                // nothing.
                _levelNumberLabel.text = level.LevelID.Substring(5).TrimStart('0');

                _starsAnchor.SetActive(true);

                int levelScore = PlayerProfile.Inst.GetLevelScore(level.LevelID);
                // Each star fills when the score reaches its goal. With goals 1000/2000/3000 and a
                // score of 2500, the first two are filled.
                _starSprites[0].GetComponent<UISprite>().color = (levelScore >= level.FirstStarGoalScore) ? starFilled : starEmpty;
                _starSprites[1].GetComponent<UISprite>().color = (levelScore >= level.SecondStarGoalScore) ? starFilled : starEmpty;
                _starSprites[2].GetComponent<UISprite>().color = (levelScore >= level.ThirdStarGoalScore) ? starFilled : starEmpty;
            }
        }
        else
        {
            _loadLabel.gameObject.SetActive(true);

            _cityLabel.text = string.Empty;
            _levelNumberLabel.text = string.Empty;

            _starsAnchor.SetActive(false);
        }

        TransitionIn();
    }

    public void RefreshStars(int newStars, bool animate)
    {
        if (!animate)
        {
            // Only the first newStars sprites are filled and the rest keep their color. newStars
            // must not exceed the length of _starSprites.
            for (int i = 0; i < newStars; i++)
                _starSprites[i].GetComponent<UISprite>().color = starFilled;
        }
        else
        {
            // All three stars are cleared first so the animation starts from empty.
            for (int i = 0; i < 3; i++)
                _starSprites[i].GetComponent<UISprite>().color = starEmpty;

            StartCoroutine(AnimateStars(newStars));
        }
    }

    IEnumerator AnimateStars(int totalStars)
    {
        for (int i = 0; i < totalStars; i++)
        {
            // Real time is used so the delay still passes when Time.timeScale is 0. With the
            // default 0.25 s, the third star appears after about 0.75 s.
            float delay = Time.realtimeSinceStartup + _starDelay;
            while (Time.realtimeSinceStartup < delay)
                yield return null;

            TweenController tween = _starSprites[i].GetComponent<TweenController>();
            tween.ResetAndPlayAll(true, null);

            // The effect runs as its own coroutine, so the loop does not wait for it.
            StartCoroutine(_starEffects[i].PlayFX());
        }
    }
}
