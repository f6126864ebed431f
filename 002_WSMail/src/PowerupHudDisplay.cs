using System;
using System.Collections;
using UnityEngine;

public class PowerupHudDisplay : MonoBehaviour
{
    [SerializeField] private UISprite iconSprite;
    [SerializeField] private UILabel quantityLabel;
    [SerializeField] private UISprite plusSprite;
    [SerializeField] private TweenController SparkleControl;
    [SerializeField] private float SparkleDelay;

    private bool DoingSparkle = false;
    private int SparkleLoop = 0;
    private Action AdditionalHintSparkleCallBack;

    public void UpdateAppearance(Defines.InventoryItem boost)
    {
        int lvlNum = 0;
        // Reads the level number after the first five characters of CurrentLevel, which must be at
        // least five long. Text that does not parse counts as 4, so the boost still shows when
        // unlocked.
        if (!int.TryParse(GameMgr.Inst.CurrentLevel.Substring(5), out lvlNum))
        {
            lvlNum = 4;
        }

        // Shown only for unlocked boosts from level 4 on.
        if (GameMgr.Inst.IsBoostUnlocked(boost) && lvlNum > 3)
        {
            this.gameObject.SetActive(true);
            int qty = PlayerProfile.Inst.GetInventoryQuantity(boost);
            bool hasQty = qty > 0;
            quantityLabel.gameObject.SetActive(hasQty);
            plusSprite.gameObject.SetActive(!hasQty);
            iconSprite.color = (hasQty) ? Color.white : Color.grey;
            
            if (hasQty)
            {
                quantityLabel.text = qty.ToString();
            }
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void ActivateHintSparkleEffects(bool active, Action AdditionalFeaturesCallBack = null)
    {
        // Starts only when no loop is running, so repeated calls never stack loops. A new loop
        // number retires a loop turned off whose wait has not run out yet. The callback is
        // replaced on every call, including when turning off, before the first sparkle uses it.
        AdditionalHintSparkleCallBack = AdditionalFeaturesCallBack;
        if (active && !DoingSparkle)
        {
            SparkleLoop++;
            PerformHintSparkleEffects();
        }

        DoingSparkle = active;
    }

    private IEnumerator WaitAndDoHintSparkleEffects(int loop)
    {
        float endTime = Time.fixedTime + SparkleDelay;
        while (Time.fixedTime < endTime)
        {
            yield return null;
        }

        // Clearing DoingSparkle, or starting a newer loop, ends this loop after the current wait
        // runs out.
        if (DoingSparkle && loop == SparkleLoop)
        {
            PerformHintSparkleEffects();
        }
    }

    private void PerformHintSparkleEffects()
    {
        SparkleControl.ResetAndPlayAll(true, null);

        if (AdditionalHintSparkleCallBack != null)
        {
            AdditionalHintSparkleCallBack();
        }

        // Runs on CoroutineMgr, so deactivating this object does not stop the loop.
        CoroutineMgr.Inst.StartCoroutine(WaitAndDoHintSparkleEffects(SparkleLoop));
    }
}
