/*
 * A purchase dialog panel that sets itself up for one-item, three-tier powerup, continue and
 * reset-upgrades purchases, asks the store for prices and shows them, then forwards a chosen offer
 * to the purchase flow. Each public Setup method stores the result callback and goes through
 * SetupDialog or SetupVariableChoiceDialogue. These reset the layout from defaults recorded in
 * Awake, list the expected purchase names, subscribe UpdateSkuCallback, request SKU data and
 * transition in. UpdateSkuCallback fills the _skus slots in the order of _expectedSkuIds and
 * reveals the buttons once every slot is filled. ButtonClicked hands the slot's SKU to the
 * notification dialog, and ActivatePurchase or ResetPurchase reports the outcome and closes the
 * panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseScreen : GUIPanel 
{
    #region Members
    [SerializeField] UILocalize _titleLabel;
    /// <summary>
    /// One button per price tier; index i pairs with _priceLabels[i], _varQuantityItems[i] and
    /// _skus[i], and the buttons' parent objects are what get shown, hidden and moved.
    /// </summary>
    [SerializeField]  UISprite[]	_purchaseButtons;
    [SerializeField]  UILabel[]	_priceLabels;
    /// <summary>
    /// Horizontal distance between the centres of neighbouring buttons, used by PlaceButtons.
    /// </summary>
    [SerializeField] float _purchaseBtnSpacing;
    [SerializeField] UILabel _messageLabel;
    [SerializeField] UISprite _backgroundSprite;
    [SerializeField] GameObject _storeFailLabel;
    [SerializeField] GameObject[] _loadingSpinners;
    [SerializeField] GameObject _closeGroup;
    [SerializeField] GameObject _backgroundGroup;
    [SerializeField] GameObject _dividerGroup;
    [SerializeField] GameObject _purchaseGroup;
    [SerializeField] GameObject _upsellGroup;
    [SerializeField] GameObject _stableQuantityGroup;
    [SerializeField] GameObject _item1Group;
    [SerializeField] UISprite _item1Sprite;
    [SerializeField] UILabel _item1SpriteLabel;
    [SerializeField] UILabel _item1QuantityLabel;
    [SerializeField] GameObject _item1QuantityBackground;
    [SerializeField] GameObject _item2Group;
    [SerializeField] UISprite _item2Sprite;
    [SerializeField] UILabel _item2SpriteLabel;
    [SerializeField] UILabel _item2QuantityLabel;
    [SerializeField] GameObject _item2QuantityBackground;
    [SerializeField] GameObject _varQuantityRoot;
    [SerializeField] Transform[] _varQuantityItems;
    [SerializeField] UILabel[] _varQuantityLabels;
    [SerializeField] UILabel[] _varQuantityItemLabels;
    /// <summary>
    /// Filled in Awake from the MainSprite child of every variable-quantity item, so that one icon
    /// can be set on all tiers at once.
    /// </summary>
    List<UISprite> _varQuantitySprites;
    /// <summary>
    /// Used twice over for the background height and once for each moved element when the
    /// single-item dialog has no icons.
    /// </summary>
    [SerializeField] int _heightOffset;
    [SerializeField] int _varQuantityHeightOffset;
    [SerializeField] int _stableIconsHeightOnCont;
    [SerializeField] int _stableMessageHeightOnCont;
    [SerializeField] int _widthOffset;
    [SerializeField] int _continueButtonWidth;
    [SerializeField] Vector3 _continuePosition;
    /// <summary>
    /// The defaults below are taken from the prefab in Awake. Each setup restores from them, so
    /// repeated openings do not stack offsets.
    /// </summary>
    private int _defaultHeight;
    private Vector3 _defaultTitlePos;
    private Vector3 _defaultMessagePos;
    private Vector3 _defaultClosePos;
    private Vector3 _defaultDividerPos;
    private Vector3 _defaultPurchaseGroupPos;
    private Vector3 _defaultStablePurchasePos;
    private int _defaultButtonWidth;
    /// <summary>
    /// Real time of the last spinner update, used as the start of the next rotation step.
    /// </summary>
    private float _prevTime;
    /// <summary>
    /// Called with (true, quantity) after a completed purchase, or with (false, 0) when the panel
    /// closes without one.
    /// </summary>
    public System.Action<bool, int> _purchaseCompleteCallback;
    /// <summary>
    /// The order of these purchase names decides which _skus slot, and so which button, each SKU
    /// fills.
    /// </summary>
    List<string> _expectedSkuIds = new List<string>();
    /// <summary>
    /// Three slots, which is the most tiers the panel can show; a null slot means its price has not
    /// arrived yet.
    /// </summary>
    WSAppSku[] _skus = new WSAppSku[3];
    #endregion
    #region Methods	
    /// <summary>
    /// Captures the layout as authored, so it must run before any Setup method. The width of button
    /// 0 is used later as the default width for every button.
    /// </summary>
    void Awake()
    {
        _defaultHeight = _backgroundSprite.height;
        _defaultTitlePos = _titleLabel.transform.localPosition;
        _defaultMessagePos = _messageLabel.transform.localPosition;
        _defaultClosePos = _closeGroup.transform.localPosition;
        _defaultDividerPos = _dividerGroup.transform.localPosition;
        _defaultPurchaseGroupPos = _purchaseGroup.transform.localPosition;
        _defaultStablePurchasePos = _stableQuantityGroup.transform.localPosition;
        _defaultButtonWidth = _purchaseButtons[0].width;
        _varQuantitySprites = new List<UISprite>();
        for(int i =0; i < _varQuantityItems.Length; ++i)
        {
            // GetComponentsInChildren returns the MainSprite's own sprite as well as any nested
            // ones, and all of them are added to the list.
            _varQuantitySprites.AddRange((_varQuantityItems[i].transform.FindChild("MainSprite")).GetComponentsInChildren<UISprite>());
        }
    }
    public override void TransitionIn()
    {
        // Restarting the clock here makes the first rotation in Update measure from the moment of
        // opening.
        _prevTime = Time.realtimeSinceStartup;
		// The common camera is switched on under this panel's name; TransitionComplete switches it
		// off only when closing.
		CommonScreensMgr.Inst.SetCommonCamera(name, true);
        _upsellGroup.SetActive(false);
        base.TransitionIn();
    }

    public override void TransitionComplete()
    {
        // A negative direction means the panel has just finished transitioning out.
        if (_transitionDir < 0)
		{
			CommonScreensMgr.Inst.SetCommonCamera(name, false);
		}
        base.TransitionComplete();
    }

    void Update()
    {
        // Spinners turn by the constant times the elapsed real seconds, so the rate stays the same
        // whatever the frame rate and is not affected by Time.timeScale.
        foreach (GameObject go in _loadingSpinners)
        {
            if (go.activeSelf)
            {
                go.transform.Rotate(new Vector3(0f, 0f, -M3Constants.k360RotationDegrees * (Time.realtimeSinceStartup - _prevTime)));
            }
        }
        _prevTime = Time.realtimeSinceStartup;
    }

	#region SetupDialogue
    /// <summary>
    /// Sets up the single-SKU layout. icon1 and icon2 choose the visible item groups, quantity1 and
    /// quantity2 their count badges, and spriteLabel the text over item 1. An empty string hides
    /// the matching element.
    /// </summary>
    private void SetupDialog(string purchaseID, string icon1,string icon2 , string title, string message, string price, string quantity1, string quantity2, string spriteLabel)
	{
        // Everything that a previous opening may have changed is cleared first: the failure label,
        // the prices, the tier labels, and the buttons until prices arrive.
        _storeFailLabel.SetActive(false);
        _purchaseGroup.SetActive(false);
        foreach (GameObject go in _loadingSpinners)
        {
            go.SetActive(true);
        }
        foreach (UILabel l in _priceLabels)
        {
            l.text = string.Empty;
        }
        foreach (UILabel l in _varQuantityLabels)
        {
            l.text = string.Empty;
            l.transform.parent.gameObject.SetActive(false);
        }
        // The handler is subscribed before the request, so a reply raised while UpdateSku runs is
        // still received.
        WSApp.Inst.UpdateSkuEvent += UpdateSkuCallback;
        for(int i =0; i< _skus.Length; ++i)
        {
            _skus[i] = null;
        }
        // Only one name is expected, so only slot 0 can be filled and one price shown.
        _expectedSkuIds.Clear();
        _expectedSkuIds.Add(purchaseID);
        WSApp.Inst.UpdateSku(new WSAppSku[] { WSApp.Inst.GetSkuByPurchaseName(purchaseID) }, false);
        //if there are no icons in use
        if (icon1 == string.Empty && icon2 == string.Empty)
        {
            // Compact layout with no icons. For example, a default height of 400 and an offset of
            // 50 give 350 - 100 = 300 for the background. Title, close and divider move down 50,
            // while message and purchase group move up 50.
            _backgroundSprite.height = _defaultHeight - _heightOffset * 2;
            _titleLabel.transform.localPosition = new Vector3(_defaultTitlePos.x, _defaultTitlePos.y - _heightOffset, _defaultTitlePos.z);
            _messageLabel.transform.localPosition = new Vector3(_defaultMessagePos.x, _defaultMessagePos.y + _heightOffset, _defaultMessagePos.z);
            _closeGroup.transform.localPosition = new Vector3(_defaultClosePos.x, _defaultClosePos.y - _heightOffset, _defaultClosePos.z);
            _dividerGroup.transform.localPosition = new Vector3(_defaultDividerPos.x,  _defaultDividerPos.y - _heightOffset, _defaultDividerPos.z);
            _purchaseGroup.transform.localPosition = new Vector3(_defaultPurchaseGroupPos.x, _defaultPurchaseGroupPos.y + _heightOffset, _defaultPurchaseGroupPos.z);
        }
        else
        {
            _backgroundSprite.height = _defaultHeight;
            _titleLabel.transform.localPosition = _defaultTitlePos;
            _messageLabel.transform.localPosition = _defaultMessagePos;
            _closeGroup.transform.localPosition = _defaultClosePos;
            _dividerGroup.transform.localPosition = _defaultDividerPos;
            _purchaseGroup.transform.localPosition = _defaultPurchaseGroupPos;
        }
        // Always restored, because the continue setup moves this group to an absolute height.
        _stableQuantityGroup.transform.localPosition = _defaultStablePurchasePos;
		// PlaceButtons lays out as many buttons as there are expected names, which is one here.
		PlaceButtons(1);
		_varQuantityRoot.gameObject.SetActive(false);

        if (icon1 == string.Empty)
        {
            _item1Group.SetActive(false);
        }
        else
        {
            _item1Group.SetActive(true);
            Vector3 newPos = _item1Group.transform.localPosition;
            // Item 1 is centred when it is alone. With a second icon it moves to -_widthOffset and
            // item 2 to +_widthOffset; for example, 80 gives -80 and 80.
            newPos.x = icon2 == string.Empty ? 0 : -_widthOffset;
            _item1Group.transform.localPosition = newPos;
            _item1Sprite.spriteName = icon1;
        }
        if (icon2 == string.Empty)
        {
            _item2Group.SetActive(false);
        }
        else 
        {
            _item2Group.SetActive(true);
            Vector3 newPos = _item2Group.transform.localPosition;
            newPos.x = _widthOffset;
            _item2Group.transform.localPosition = newPos;
            _item2Sprite.spriteName = icon2;
        }
        // The title is given as a localization key and localized here, while the message arrives
        // already localized.
        _titleLabel.key = title;
        _titleLabel.Localize();
        _messageLabel.text = message;
        

        if (quantity1 == string.Empty)
        {
            _item1QuantityBackground.SetActive(false);
            _item1QuantityLabel.gameObject.SetActive(false);
        }
        else 
        {
            _item1QuantityBackground.SetActive(true);
            _item1QuantityLabel.gameObject.SetActive(true);
            _item1QuantityLabel.text = quantity1;
        }
        if (quantity2 == string.Empty)
        {
            _item2QuantityBackground.SetActive(false);
            _item2QuantityLabel.gameObject.SetActive(false);
        }
        else 
        {
            _item2QuantityBackground.SetActive(true);
            _item2QuantityLabel.gameObject.SetActive(true);
            _item2QuantityLabel.text = quantity2;
        }
        if (spriteLabel == string.Empty)
        {
            _item1SpriteLabel.gameObject.SetActive(false);
        }
        else
        {
            _item1SpriteLabel.gameObject.SetActive(true);
            _item1SpriteLabel.text = spriteLabel;
        }
        // The transition starts only after the whole layout is set.
        TransitionIn();
	}
	/// <summary>
	/// Sets up a choice between up to three tiers of the same item. All tiers share spriteName, and
	/// spriteLabel, if not empty, is shown on every tier.
	/// </summary>
	void SetupVariableChoiceDialogue(List<string> purchaseIDs, string spriteName ,string title, string message, string spriteLabel) 
	{
        _storeFailLabel.SetActive(false);
        _purchaseGroup.SetActive(false);
        // Puts the panel back at the origin and shows the close and background groups, which the
        // continue layout hides.
        ResetScreenPosition();
        foreach (GameObject go in _loadingSpinners)
        {
            go.SetActive(true);
        }
        foreach (UILabel l in _priceLabels)
        {
            l.text = string.Empty;
        }
        foreach (UILabel l in _varQuantityLabels)
        {
            l.text = string.Empty;
            l.transform.parent.gameObject.SetActive(false);
        }
        WSApp.Inst.UpdateSkuEvent += UpdateSkuCallback;
        for (int i = 0; i < _skus.Length; ++i)
        {
            _skus[i] = null;
        }
        _expectedSkuIds.Clear();
        // The order of purchaseIDs becomes the slot and button order, left to right.
        _expectedSkuIds.AddRange(purchaseIDs);
        _backgroundSprite.height = _defaultHeight;
        _titleLabel.transform.localPosition = _defaultTitlePos;
        // Only the message is shifted, by _varQuantityHeightOffset; everything else keeps its
        // prefab position.
        _messageLabel.transform.localPosition = new Vector3(_defaultMessagePos.x, _defaultMessagePos.y + _varQuantityHeightOffset, _defaultMessagePos.z);
        _closeGroup.transform.localPosition = _defaultClosePos;
        _dividerGroup.transform.localPosition = _defaultDividerPos;
        _purchaseGroup.transform.localPosition = _defaultPurchaseGroupPos;
		// This must follow the filling of _expectedSkuIds, because PlaceButtons counts that list.
		PlaceButtons(purchaseIDs.Count);
        _item1Group.SetActive(false);
        _item2Group.SetActive(false);
        _titleLabel.key = title;
        _titleLabel.Localize();
        _messageLabel.text = message;
		_varQuantityRoot.SetActive(true);
		foreach (UISprite sprite in _varQuantitySprites)
		{
			sprite.spriteName = spriteName;
		}
		// Tier quantity panels stay hidden until UpdateSkuCallback has every price.
		foreach (UILabel label in _varQuantityLabels)
		{
			label.transform.parent.gameObject.SetActive(false);
		}
        if (spriteLabel == string.Empty)
        {
            foreach (UILabel label in _varQuantityItemLabels)
            {
                label.gameObject.SetActive(false);
            }
        }
        else 
        {
            foreach (UILabel label in _varQuantityItemLabels)
            {
                label.gameObject.SetActive(true);
                label.text = spriteLabel;
            }
        }
        // One request covers all tiers, and each SKU then comes back through UpdateSkuCallback.
        List<WSAppSku> queryList = new List<WSAppSku>();
        foreach (string purchaseName in purchaseIDs)
        {
            queryList.Add(WSApp.Inst.GetSkuByPurchaseName(purchaseName));
        }
        WSApp.Inst.UpdateSku(queryList.ToArray(), false);

        TransitionIn();
    }

    /// <summary>
    /// Status codes ordered above SUCCESS are ignored, which leaves the spinners running and the
    /// handler subscribed. SUCCESS stores the SKU, and any lower code is treated as a store
    /// failure.
    /// </summary>
    public void UpdateSkuCallback(WSAppSku sku, WSApp.StatusCode status_code)
    {
        if (status_code > WSApp.StatusCode.SUCCESS)
        {
            return;
        }
        else if (status_code == WSApp.StatusCode.SUCCESS)
        {
            // An arriving SKU fills every slot whose expected name matches its PurchaseName. A SKU
            // that matches no name changes nothing.
            for (int i = 0; i < _expectedSkuIds.Count; ++i)
            {
                if (i < _skus.Length && _expectedSkuIds[i] == sku.PurchaseName)
                {
                    _skus[i] = sku;
                }
            }
            // The count of filled slots is taken from the expected total. For example, 3 expected
            // and 2 filled leave 1, so the panel keeps waiting.
            int remaining = _expectedSkuIds.Count;
            for (int i = 0; i < _skus.Length; ++i)
            {
                if (_skus[i] != null)
                {
                    remaining--;
                }
            }
            if (remaining == 0)
            {
                foreach (GameObject go in _loadingSpinners)
                {
                    go.SetActive(false);
                }
                // The handler is removed here, in the failure branch and when the dialog is reset.
                // Later store updates will not overwrite the labels once all prices are shown.
                WSApp.Inst.UpdateSkuEvent -= UpdateSkuCallback;
                // Buttons appear only now, so a press can never find an empty slot among the shown
                // tiers.
                _purchaseGroup.SetActive(true);
                for (int i = 0; i < _expectedSkuIds.Count; ++i)
                {
                    if (i < _skus.Length)
                    {
                        // Each slot fills both its button price and its tier quantity. In the
                        // single-item dialog the tier root stays inactive, so only the price is
                        // seen.
                        _priceLabels[i].text = _skus[i].Price;
                        _varQuantityLabels[i].text = _skus[i].Quantity.ToString();
                        _varQuantityLabels[i].transform.parent.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // On failure the failure label is shown and every purchase button is hidden, so
            // nothing can be bought from stale data.
            WSApp.Inst.UpdateSkuEvent -= UpdateSkuCallback;
            _storeFailLabel.SetActive(true);
            foreach (UISprite sprite in _purchaseButtons)
            {
                sprite.transform.parent.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Centres the buttons for the expected names around x = 0 and moves each tier item to the same
    /// x. Buttons past that count are hidden, and all widths go back to the default.
    /// </summary>
    private void PlaceButtons(int numBtns)
	{
        for (int i = 0; i < _expectedSkuIds.Count; ++i)
        {
            _purchaseButtons[i].transform.parent.gameObject.SetActive(true);
            // The first button starts at -(count-1)/2 spacings. For example, a spacing of 200
            // gives -200, 0 and 200 for three buttons, -100 and 100 for two, and 0 for one.
            float pos = (_expectedSkuIds.Count - 1) * -.5f * _purchaseBtnSpacing + i * _purchaseBtnSpacing;
            Vector3 prevPos = _purchaseButtons[i].transform.parent.localPosition;
            prevPos.x = pos;
            _purchaseButtons[i].transform.parent.localPosition = prevPos;
			prevPos = _varQuantityItems[i].localPosition;
			prevPos.x = pos;
			_varQuantityItems[i].localPosition = prevPos;
        }
        for (int i = _expectedSkuIds.Count; i < _purchaseButtons.Length; ++i)
        {
            _purchaseButtons[i].transform.parent.gameObject.SetActive(false);
        }
        // Widths are reset for every button, which undoes the wider continue button from an
        // earlier opening.
        for (int i = 0; i < _purchaseButtons.Length; ++i)
        {
            ResizeButton(i, _defaultButtonWidth);
        }
	}
    /// <summary>
    /// The box collider is resized with the sprite so the touch area matches what is drawn. The
    /// highlight child is set to half the width.
    /// </summary>
    private void ResizeButton(int index, int width)
    {
        _purchaseButtons[index].width = width;
        Vector3 colliderSize = _purchaseButtons[index].GetComponent<BoxCollider>().size;
        colliderSize.x = width;
        _purchaseButtons[index].GetComponent<BoxCollider>().size = colliderSize;
        _purchaseButtons[index].transform.parent.FindChild("PurchaseHighlight").GetComponent<UISprite>().width = width/2;
    }
  
	#region SetupDialogue: Powerups
	/// <summary>
	/// Each item maps to three purchase names, a base one plus _Med and _Lrg, and to its own icon,
	/// title key and message. An item not listed here opens no dialog, but the callback is still
	/// stored.
	/// </summary>
	public void SetupPowerupPurchase(Defines.InventoryItem item, int quantity, System.Action<bool, int> CallBack = null)
	{
        _purchaseCompleteCallback = CallBack;
        ResetScreenPosition();
		List<string> purchaseIDs = new List<string>();
		switch(item)
		{
		case Defines.InventoryItem.ClearRubble:
            purchaseIDs.Add("Demolition");
            purchaseIDs.Add("Demolition_Med");
            purchaseIDs.Add("Demolition_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_demo", "powerup_rubbleclear", Localization.Localize("purchase_rubbleclear"), string.Empty);
			break;
		case Defines.InventoryItem.ScoreBoost:
            purchaseIDs.Add("ScoreBoost");
            purchaseIDs.Add("ScoreBoost_Med");
            purchaseIDs.Add("ScoreBoost_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_crit", "powerup_scoreboost", Localization.Localize("purchase_scoreboost"), string.Empty);
			break;
		case Defines.InventoryItem.FullAtomic:
            purchaseIDs.Add("InstantNuclear");
            purchaseIDs.Add("InstantNuclear_Med");
            purchaseIDs.Add("InstantNuclear_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_instant", "powerup_fullatomic", Localization.Localize("purchase_fullatomic"), string.Empty);
			break;
		case Defines.InventoryItem.StunRoar:
            purchaseIDs.Add("StunRoar");
            purchaseIDs.Add("StunRoar_Med");
            purchaseIDs.Add("StunRoar_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_atomicroar", "powerup_atomicroar", Localization.Localize("purchase_atomicroar"), string.Empty);
			break;
		case Defines.InventoryItem.LifeSteal:
            purchaseIDs.Add("LifeSteal");
            purchaseIDs.Add("LifeSteal_Med");
            purchaseIDs.Add("LifeSteal_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_healsteal", "powerup_lifesteal", Localization.Localize("purchase_lifesteal"), string.Empty);
			break;
		case Defines.InventoryItem.WildCard:
            purchaseIDs.Add("WildTiles");
            purchaseIDs.Add("WildTiles_Med");
            purchaseIDs.Add("WildTiles_Lrg");
			SetupVariableChoiceDialogue(purchaseIDs, "icon_wild", "powerup_wildcard", Localization.Localize("purchase_wildcard"), string.Empty);
			break;
        case Defines.InventoryItem.BlastTiles:
            purchaseIDs.Add("BlastTiles");
            purchaseIDs.Add("BlastTiles_Med");
            purchaseIDs.Add("BlastTiles_Lrg");
            // The localized message is used as a format string, with the profile's boost quantity
            // filling its placeholder.
            SetupVariableChoiceDialogue(
                purchaseIDs, 
                "icon_powernode", 
                "powerup_blasttiles", 
                string.Format(Localization.Localize("purchase_blasttiles"), PlayerProfile.Inst.BlastBoostQuantity.ToString()),
                string.Empty);
            break;
		case Defines.InventoryItem.ExtraMatches:
            purchaseIDs.Add("ExtraMatches");
            purchaseIDs.Add("ExtraMatches_Med");
            purchaseIDs.Add("ExtraMatches_Lrg");
			// Extra matches and extra time also label each tier with "+" and the boost amount.
			SetupVariableChoiceDialogue(
                purchaseIDs, 
                "icon_extramoves", 
                "powerup_extramoves", 
                string.Format(Localization.Localize("purchase_extramoves"), PlayerProfile.Inst.MatchesBoostQuantity.ToString()), 
                "+"+PlayerProfile.Inst.MatchesBoostQuantity);
			break;
		case Defines.InventoryItem.ExtraTime:
            purchaseIDs.Add("ExtraTime");
            purchaseIDs.Add("ExtraTime_Med");
            purchaseIDs.Add("ExtraTime_Lrg");
			SetupVariableChoiceDialogue(
                purchaseIDs, 
                "icon_extratime", 
                "powerup_extratime", 
                string.Format(Localization.Localize("purchase_extratime"), PlayerProfile.Inst.TimeBoostQuantity.ToString()),
                "+" + PlayerProfile.Inst.TimeBoostQuantity);
			break;
        case Defines.InventoryItem.FreeBlast:
            purchaseIDs.Add("FreeBlast");
            purchaseIDs.Add("FreeBlast_Med");
            purchaseIDs.Add("FreeBlast_Lrg");
            SetupVariableChoiceDialogue(purchaseIDs, "icon_fingerblast", "powerup_fingerblast", Localization.Localize("purchase_fingerblast"), string.Empty);
            break;
		}
	}
	#endregion
	
	#region SetupDialogue: Simple Dialogs
	/// <summary>
	/// Only the two sprite names listed here open a dialog. Any other name leaves the panel
	/// unchanged apart from the stored callback and the reset position.
	/// </summary>
	public void SetupItemPurchase(string spriteName, System.Action<bool, int> CallBack = null)
	{
        _purchaseCompleteCallback = CallBack;
		switch (spriteName)
		{
		case "icon_key":
            SetupDialog("UnlockGate", spriteName, string.Empty, "title_unlockgate", Localization.Localize("purchase_unlockgate"), string.Empty, string.Empty, string.Empty, string.Empty);
			break;
		case "icon_extralife":
            // Lives are shown with a fixed count badge of 5.
            SetupDialog("BuyMoreLives", spriteName, string.Empty, "title_morelives", Localization.Localize("purchase_morelives"), string.Empty, "5", string.Empty, string.Empty);
            break;
		}
        // This comes after SetupDialog, so the panel is at the origin with its close and
        // background groups shown.
        ResetScreenPosition();
	}
	#endregion
	
	#region SetupDialogue: Continue
	/// <summary>
	/// The main icon and amount default to health, which is replaced by moves or time when the
	/// level ended for that reason.
	/// </summary>
	public void SetupContinuePurchase(Defines.ContinueBonuses bonus, System.Action<bool, int> CallBack = null)
	{
        _purchaseCompleteCallback = CallBack;
        string sprite = "icon_lifesteal";
        string quantity =  "+" + PlayerProfile.Inst.HealthContMainPercentage.ToString();
        switch (GameMgr.Inst.LevelResult)
        {
            case Defines.LevelResultEnum.NoMoves:
                sprite = "icon_extramoves";
                quantity = "+" + PlayerProfile.Inst.MovesContMainQuantity.ToString();
                break;
            case Defines.LevelResultEnum.NoTime:
                sprite = "icon_extratime";
                quantity = "+" + PlayerProfile.Inst.TimeContMainQuantity.ToString();
                break;
        }
        string message = Localization.Localize("purchase_continuedefault");
        // "placeHolder" is passed only so that the item 2 group and its quantity label are
        // switched on. SetBonusDisplay then replaces its sprite and text.
        SetupDialog("Continue", sprite, "placeHolder", "title_continue", message, string.Empty, quantity, "placeHolder", string.Empty);
        SetBonusDisplay(bonus);
        // These steps must follow SetupDialog, which would otherwise restore the default
        // positions, width and screen placement.
        SetPositionsOnContinue();
        PlaceScreenForContinue();
        // The count backgrounds that SetupDialog switched on are hidden again in the continue
        // layout.
        _item1QuantityBackground.SetActive(false);
        _item2QuantityBackground.SetActive(false);
	}
    /// <summary>
    /// Shows the bonus offered with a continue in the item 2 slot. A bonus not listed here leaves
    /// the "placeHolder" sprite name and text from SetupContinuePurchase.
    /// </summary>
    private void SetBonusDisplay(Defines.ContinueBonuses bonus)
    {
        switch (bonus)
        {
            case Defines.ContinueBonuses.AtomicPower:
                _item2Sprite.spriteName = "icon_nukeboost";
                _item2QuantityLabel.text = "+" + PlayerProfile.Inst.NukeContBonusQuantity.ToString();
                break;
            case Defines.ContinueBonuses.FreeBlast:
                _item2Sprite.spriteName = "icon_fingerblast";
                _item2QuantityLabel.text = "x1";
                break;
            case Defines.ContinueBonuses.FullAtomic:
                _item2Sprite.spriteName = "icon_instant";
                _item2QuantityLabel.text = "x1";
                break;
            case Defines.ContinueBonuses.Stun:
                _item2Sprite.spriteName = "icon_atomicroar";
                _item2QuantityLabel.text = "x1";
                break;
            case Defines.ContinueBonuses.Health:
                _item2Sprite.spriteName = "icon_lifesteal";
                _item2QuantityLabel.text = "+" + PlayerProfile.Inst.HealthContBonusPercentage.ToString() + "%";
                break;
            case Defines.ContinueBonuses.MoreMoves:
                _item2Sprite.spriteName = "icon_extramoves";
                _item2QuantityLabel.text = "+" + PlayerProfile.Inst.MovesContBonusQuantity.ToString();
                break;
            case Defines.ContinueBonuses.MoreTime:
                _item2Sprite.spriteName = "icon_extratime";
                _item2QuantityLabel.text = "+" + PlayerProfile.Inst.TimeContBonusQuantity.ToString();
                break;
        }
    }

    private void SetPositionsOnContinue()
    {
        // Heights come straight from serialized values, not as offsets from the defaults.
        _messageLabel.transform.localPosition = new Vector3(_defaultMessagePos.x, _stableMessageHeightOnCont, _defaultMessagePos.z);
        _stableQuantityGroup.transform.localPosition = new Vector3(_defaultStablePurchasePos.x, _stableIconsHeightOnCont, _defaultStablePurchasePos.z);
        //modify button size too
        ResizeButton(0, _continueButtonWidth);
    }
	#endregion

    #region SetupDialogue: ResetUpgrades
    public void SetupResetUpgradesPurchase(System.Action<bool, int> CallBack = null)
    {
        _purchaseCompleteCallback = CallBack;
        // With no icons, SetupDialog uses the compact layout.
        SetupDialog("ResetUpgrades", string.Empty, string.Empty, "title_resetupgrades", Localization.Localize("purchase_resetupgrades"), string.Empty, string.Empty, string.Empty, string.Empty);
        ResetScreenPosition();
    }
    #endregion

    /// <summary>
    /// The continue layout has no close button and no background, and sits at a fixed serialized
    /// position.
    /// </summary>
    private void PlaceScreenForContinue()
    {
        _closeGroup.SetActive(false);
        _backgroundGroup.SetActive(false);
        _upsellGroup.SetActive(false);
        transform.localPosition = _continuePosition;
    }
    /// <summary>
    /// Undoes PlaceScreenForContinue. It does not show the upsell group again.
    /// </summary>
    private void ResetScreenPosition()
    {
        _closeGroup.SetActive(true);
        _backgroundGroup.SetActive(true);
        transform.localPosition = Vector3.zero;
    }
    #region Input
    /// <summary>
    /// Closing without buying goes through ResetPurchase, which reports (false, 0) to any waiting
    /// callback.
    /// </summary>
    protected override void OnBackButton()
	{
		AudioController.Play("sfx_ui_button_cancel");
        ResetPurchase();
	}
    /// <summary>
    /// Buttons are told apart by their GameObject name. A purchase press does nothing when the
    /// notification dialog is not found or that tier's SKU has not arrived.
    /// </summary>
    public override void ButtonClicked(GUIButton button)
    {		
		NotificationDialog dialog = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
        switch(button.name)
        {
            case "BackBtn":
                OnBackButton();
                break;
            case "PurchaseBtn_0":
				AudioController.Play("sfx_ui_button_confirm");
                if (dialog && _skus[0] != null)
                {
                    dialog.MakePurchase(_skus[0]);
                }
                break;
            case "PurchaseBtn_1":
				AudioController.Play("sfx_ui_button_confirm");
                if (dialog && _skus[1] != null)
                {
                    dialog.MakePurchase(_skus[1]);
                }
                break;
            case "PurchaseBtn_2":
				AudioController.Play("sfx_ui_button_confirm");
                if (dialog && _skus[2] != null)
                {
                    dialog.MakePurchase(_skus[2]);
                }
                break;
        }
    }
    #endregion

    /// <summary>
    /// The success callback fires once and is then cleared, so the ResetPurchase call at the end
    /// does not also report a failure.
    /// </summary>
    public void  ActivatePurchase(int quantity)
    {
        if (_purchaseCompleteCallback != null)
        {
            _purchaseCompleteCallback(true, quantity);
            _purchaseCompleteCallback = null;
        }
        // The player is marked as a paying user, the local profile is saved, and the store
        // reconcile is triggered before the panel closes.
        PlayerProfile.Inst.MyData.Player.payingUser = true;
        PlayerProfile.Inst.SaveLocalProfile();
        WSApp.Inst.ReconcileInfo();
        ResetPurchase();
    }

    /// <summary>
    /// Used both for cancelling and after a purchase. Unsubscribing here stops a late store reply
    /// from changing a closed panel.
    /// </summary>
    private void ResetPurchase()
    {
        if (_purchaseCompleteCallback != null)
        {
            _purchaseCompleteCallback(false, 0);
        }
        _purchaseCompleteCallback = null;
        WSApp.Inst.UpdateSkuEvent -= UpdateSkuCallback;
        TransitionOut();
    }
	#endregion
	#endregion
}
