using UnityEngine;

/// <summary>
/// This class defines the display for a powerup.
/// </summary>
public class PowerupDisplay : MonoBehaviour
{
    //Variables
    [SerializeField] private UISprite iconSprite;               //icon sprite shown for the powerup
    [SerializeField] private UISprite buttonSprite;             //The button sprite on the world map
    [SerializeField] private Color ButtonFadeColor;
    [SerializeField] private UILabel quantityLabel;             //Label that shows the quantity of the powerup
    [SerializeField] private UISprite checkMarkSprite;          //check mark sprite to show this will be requested in MatchScreen
    [SerializeField] private UISprite plusSprite;
    [SerializeField] private UILabel iconLabel;                 //Label of a fixed amount, not influenced by Quantity
    [SerializeField] private GameObject lockButton;
    [SerializeField] private GameObject quantityGroup;

    private Defines.InventoryItem myItem;
    private int quantity;

    //This method will Bind To inventory plus
    public void BindTo(Defines.InventoryItem item)
    {
        // Kept for Reset, which needs BindTo to have run first.
        myItem = item;
        iconSprite.spriteName = PlayerProfile.Inst.GetLevelBoostCommonIcon(item);
        iconSprite.MakePixelPerfect();
        // Hidden by default; only the two items below show a fixed bonus amount that does not
        // depend on quantity.
        iconLabel.gameObject.SetActive(false);

        switch (item)
        {
            case Defines.InventoryItem.ExtraMatches:
                iconLabel.gameObject.SetActive(true);
                iconLabel.text = "+" + PlayerProfile.Inst.MatchesBoostQuantity.ToString();
                break;
            case Defines.InventoryItem.ExtraTime:
                iconLabel.gameObject.SetActive(true);
                iconLabel.text = "+:" + PlayerProfile.Inst.TimeBoostQuantity.ToString();
                break;
        }

        SetQuantity(PlayerProfile.Inst.GetInventoryQuantity(item));
        // Rebinding always clears any earlier request check mark.
        checkMarkSprite.gameObject.SetActive(false);

        // Locked boosts hide the quantity, show the lock and tint both sprites with
        // ButtonFadeColor; unlocking restores white.
        if (GameMgr.Inst.IsBoostUnlocked(item))
        {
            lockButton.SetActive(false);
            quantityGroup.SetActive(true);
            iconSprite.color = Color.white;
            buttonSprite.color = Color.white;
        }
        else
        {
            lockButton.SetActive(true);
            quantityGroup.SetActive(false);

            iconSprite.color = ButtonFadeColor;
            buttonSprite.color = ButtonFadeColor;
        }
    }

    //Method to Set Quantity
    public void SetQuantity(int value)
    {
        quantity = value;
        // Zero or a negative value shows the plus sprite instead of a count.
        bool hasQty = value > 0;
        quantityLabel.gameObject.SetActive(hasQty);
        plusSprite.gameObject.SetActive(!hasQty);
        
        if (hasQty)
        {
            quantityLabel.text = value.ToString();
        }
    }

    //This method will Reset
    public void Reset()
    {
        SetQuantity(PlayerProfile.Inst.GetInventoryQuantity(myItem));
    }

    //This Method will Disable Request
    public void DisableRequest()
    {
        checkMarkSprite.gameObject.SetActive(false);
    }

    //This Method will Request powerup
    public bool RequestPowerup()
    {
        // Uses the stored quantity, not live inventory. Returning false leaves the check mark as
        // it was.
        if (quantity > 0)
        {
            checkMarkSprite.gameObject.SetActive(true);
            return true;
        }

        return false;
    }
}
