/*
 * Confirmation popup: Activate stores a callback and message and shows it; the OK button runs the
 * callback, the back button or platform back only plays a sound, and any button closes it.
 */
using UnityEngine;
using HighlanderEngine;
using System;

public class RetryPopup : GUIPanel
{
    [SerializeField] private UILabel MessageLabel;

    private Action ConfirmCallback;

    public void Activate( Action callback, string message )
    {
        MessageLabel.text = message;

        ConfirmCallback = callback;
        TransitionIn();
    }

    protected override void OnBackButton()
    {
		AudioController.Play("sfx_ui_button_back");
        TransitionOut();
    }

	public override void ButtonClicked(GUIButton button)
	{
		switch(button.name)
		{
		case "WarningBackBtn":

				AudioController.Play("sfx_ui_button_back");

				break;

		case "WarningOkayBtn":

				AudioController.Play("sfx_ui_button_confirm");
				// The callback runs before the popup closes.
				ConfirmCallback();

				break;        
				
		}
		
		TransitionOut();
	}

}
