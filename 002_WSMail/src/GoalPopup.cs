/// <summary>
/// The pre-game screen's goal popup (GoalsBtn): it closes from its close button and from the back
/// key, which closes only it while it is open.
/// </summary>
public class GoalPopup : GUIPanel
{
    protected override void OnBackButton()
    {
        AudioController.Play("sfx_ui_button_cancel");
        TransitionOut();
    }

    public override void ButtonClicked(GUIButton button)
    {
        if (button.name == "CloseBtn")
            OnBackButton();
    }
}
