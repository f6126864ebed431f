/// <summary>
/// A GUI panel that adds no behaviour to the GUIPanel base.
/// </summary>
public class FacebookPanel : GUIPanel
{
}
