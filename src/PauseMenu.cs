/*
 * Forwards pause-menu button and hover events to a UIController and pairs each action with a UI
 * sound; Init must supply the controller before any handler runs.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	private UIController _uiController;

	public void Init(UIController uiController)
	{
		_uiController = uiController;
	}

	/// <summary>
	/// The close and quit sounds play before the controller call, while the options and main-menu
	/// sounds play after it.
	/// </summary>
	public void CloseMenu()
	{
		_uiController.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.EndAttack);
		_uiController.ResumeGame();
	}

	public void LoadOptionsMenu()
	{
		_uiController.LoadOptionsMenu();
		_uiController.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.StartAttack);
	}

	public void LoadMainMenu()
	{
		_uiController.LoadMainMenu();
		_uiController.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.StartAttack);
	}

	public void QuitGame()
	{
		_uiController.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.EndAttack);
		_uiController.QuitGame();
	}

	public void OnHover()
	{
		_uiController.Play2DAudio(Variables.SFXTypes.UI, Variables.SFXActions.Move);
	}
}
