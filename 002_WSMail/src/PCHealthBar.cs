using UnityEngine;

/// <summary>
/// The monster's health bar in the HUD. Its own slider shows health as a fraction of the maximum;
/// the optional sliders show bonus (over-heal) health and what the current match will heal.
/// </summary>
[RequireComponent(typeof(UISlider))]
public class PCHealthBar : MonoBehaviour
{
	[SerializeField] private UISlider _bonusHealth;
	[SerializeField] private UISlider _predictedHealth;
	[SerializeField] private UISlider _predictedBonusHealth;
	// The bar's ends, for positions along it.
	[SerializeField] private Transform _start;
	[SerializeField] private Transform _end;

	void Update()
	{
		PcControl pc = GameSystem.Inst ? GameSystem.Inst.pcControl : null;
		if (!pc || pc.MaxHealth <= 0)
			return;
		Set(GetComponent<UISlider>(), (float)pc.CurrentHealth / pc.MaxHealth);
		Set(_bonusHealth, (float)pc.CurrentBonusHealth / pc.MaxHealth);
	}

	public void UpdatePredictedHealth(float health, float bonusHealth)
	{
		Set(_predictedHealth, health);
		Set(_predictedBonusHealth, bonusHealth);
	}

	// World point on the bar where the current health, plus or minus the given amount, ends.
	public Vector3 GetWorldPointOnHealth(float health)
	{
		PcControl pc = GameSystem.Inst.pcControl;
		return _start && _end ? Vector3.Lerp(_start.position, _end.position, pc.MaxHealth > 0 ? (pc.CurrentHealth + health) / pc.MaxHealth : 0f) : transform.position;
	}

	private static void Set(UISlider slider, float value)
	{
		if (slider)
			slider.value = Mathf.Clamp01(value);
	}
}
