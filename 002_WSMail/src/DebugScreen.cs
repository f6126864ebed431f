/*
 * A debug overlay, created on first use, that freezes scaled time while it is open. It offers two
 * toggles: one shows the closest enemy group's names under their health bars, and one cycles a
 * forced combat camera index. Update pushes the camera choice to the game camera every frame and,
 * in the "Game" scene, repositions the name labels. In any other scene it turns the name display
 * off and drops its labels. The name flag is static, so it outlives this panel instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugScreen : GUIPanel
{
	// Static members ----------------------------------------

	public static DebugScreen Inst = null;
	/// <summary>
	/// The panel is built through the common screens manager only when no instance is stored, and
	/// the stored one is reused afterwards.
	/// </summary>
	public static void ActivateDebugPanel()
	{
		if (Inst == null)
		{
			Inst = CommonScreensMgr.Inst.CreateDebugPanel();
		}

		Inst.TransitionIn();
	}

	private static bool DisplayEnemyNames = false;

	// Instance members --------------------------------------

	[SerializeField]
	private Font TextFont = null;

	[SerializeField]
	private Color ActiveColor = Color.green;

	[SerializeField]
	private Color DisableColor = Color.red;

	[SerializeField]
	private float ActiveFactor = 1f;

	[SerializeField]
	private float DisableFactor = 0.6f;

	/// <summary>
	/// A value of -1 means no override ("Random"). The camera button cycles it -1, 0, 1, 2 and back
	/// to -1.
	/// </summary>
	private int _cameraOverrideIndex = -1;
	private List<UILabel> EnemyNameLabels = new List<UILabel>();

	public override void TransitionIn()
	{
		// Only the close button sets the time scale back to 1.
		Time.timeScale = 0;
		CommonScreensMgr.Inst.SetCommonCamera(name, true);

		base.TransitionIn();

	}

	/// <summary>
	/// Clears the direction without calling the base, so finishing a transition out never
	/// deactivates this panel.
	/// </summary>
	public override void TransitionComplete()
	{
		_transitionDir = 0;
	}

    public override void ButtonClicked(GUIButton button)
    {
		switch (button.name)
		{
			case "CloseBtn":
				Time.timeScale = 1;
				TransitionOut();
				break;
			case "EnemyNamesBtn":

				// Outside the "Game" scene the toggle is refused and the flag is cleared.
				if (Application.loadedLevelName != "Game")
				{
					DisplayEnemyNames = false;
					return;
				}

				if (DisplayEnemyNames)
				{
					DisplayEnemyNames = false;
					button.GetComponent<UILabel>().transform.localScale = Vector3.one * DisableFactor;
					button.GetComponent<UILabel>().color = DisableColor;
					EnableEnemyNameLabels(false);
				}
				else
				{
					DisplayEnemyNames = true;
					button.GetComponent<UILabel>().transform.localScale = Vector3.one * ActiveFactor;
					button.GetComponent<UILabel>().color = ActiveColor;
					EnableEnemyNameLabels(true);
				}
				break;
			case "CameraBtn":

				UILabel camBtnLabel = button.GetComponent<UILabel>();

				// For example, from 2 the increment gives 3, which wraps to -1 and shows "Random".
				// From -1 it becomes 0.
				++_cameraOverrideIndex;

				if (_cameraOverrideIndex > 2)
				{
					_cameraOverrideIndex = -1;
				}


				if (_cameraOverrideIndex < 0)
				{
					camBtnLabel.text = "Combat camera: Random";
					camBtnLabel.transform.localScale = Vector3.one * DisableFactor;
					camBtnLabel.color = DisableColor;
				}
				else
				{
					camBtnLabel.text = "Combat camera: " + _cameraOverrideIndex;
					camBtnLabel.transform.localScale = Vector3.one * ActiveFactor;
					camBtnLabel.color = ActiveColor;
				}

				break;
		}

    }

	void Update()
	{
		// This runs every frame while the object is active, so -1 is also written and the override
		// stays in force.
		GameCamera.Inst.CameraIndexOverride = _cameraOverrideIndex;

		if (Application.loadedLevelName == "Game")
		{
			if(DisplayEnemyNames)
			{
				// Indexes 0 to 2 directly, so the closest group's InitialEnemies needs at least
				// three entries to match the three labels built in EnableEnemyNameLabels.
				NpcControl[] initialEnemies = GameSystem.Inst.ClosestEnemyGroup.InitialEnemies;

				for (int i = 0; i < 3; i++)
				{
					if (initialEnemies[i] != null)
					{
						EnemyNameLabels[i].text = initialEnemies[i].name;
			
						Vector3 position = Vector3.zero;
						position.y = -40f;

						// currentY is this label's default spot, 40 units below its health bar,
						// measured in the health-bars container's space.
						float currentY = EnemyNameLabels[i].transform.parent.localPosition.y - 40f;

						for (int j = 0; j < i; j++ )
						{
							float otherY = EnemyNameLabels[j].transform.localPosition.y + EnemyNameLabels[j].transform.parent.localPosition.y;
							// An earlier label within one label height pushes this one further
							// down. For j = 1 and a height of 30, it moves to -40 - 2*30 = -100.
							if (Mathf.Abs(otherY - currentY) < EnemyNameLabels[i].height)
							{
								position.y = -40 - (j + 1) * EnemyNameLabels[i].height;
							}
						}

						EnemyNameLabels[i].transform.localPosition = position;
					}

				}

			}

		}
		else
		{
			DisplayEnemyNames = false;
			// Resets the toggle's look to "off", so the button reads correctly the next time a
			// game starts.
			UILabel enemyNameBtnLabel = this.transform.FindChild("Buttons/EnemyNamesBtn").GetComponent<UILabel>();
			enemyNameBtnLabel.transform.localScale = Vector3.one * DisableFactor;
			enemyNameBtnLabel.color = DisableColor;
			EnableEnemyNameLabels(false);
			// Clearing the list makes the next enable build fresh labels. Old labels are only
			// deactivated if they still exist.
			EnemyNameLabels.Clear();
		}
	}

	private void EnableEnemyNameLabels(bool active)
	{
		if (active)
		{
			// Labels are built once per game scene; later enables just reactivate them.
			if (EnemyNameLabels.Count == 0)
			{

				Transform parent = GameObject.Find("UI Root (2D)/Camera/Anchor/GamePanel/NPCHealthBars").transform;

				for (int i = 0; i < 3; i++ )
				{
					UILabel newLabel = (new GameObject()).AddComponent<UILabel>();
					EnemyNameLabels.Add(newLabel);

					newLabel.text = "TESTING POSITION";
					newLabel.fontSize = 30;
					newLabel.trueTypeFont = TextFont;
					newLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
					newLabel.effectStyle = UILabel.Effect.Outline;
					newLabel.effectColor = Color.black;
					newLabel.effectDistance = new Vector2(3f, 3f);
				}

				for (int i = 0; i < 3; i++)
				{
					Transform npcHealthBar = parent.GetChild(i);
					// The slot comes from the single character at index 12 of the health bar's
					// name, so the children's order need not match the enemy order.
					int hpIndex = int.Parse(npcHealthBar.name.Substring(12,1));
					EnemyNameLabels[hpIndex].transform.parent = npcHealthBar;
					EnemyNameLabels[hpIndex].transform.localScale = Vector3.one;
					EnemyNameLabels[hpIndex].transform.localPosition = new Vector3(0, -40f, 0);
				}
			}
			else
			{
				foreach (UILabel label in EnemyNameLabels)
				{
					label.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			foreach (UILabel label in EnemyNameLabels)
			{
				if(label != null)
				{
					label.gameObject.SetActive(false);
				}
			}
		}
	}

}
