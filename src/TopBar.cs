/*
 * Sets the interactable state of the quick-save, guide and menu buttons together, through the
 * Unity Button each UIButton wraps.
 */
using UnityEngine;

public class TopBar: MonoBehaviour
{
	#region Fields
	
	[SerializeField] private UIButton _quickSaveButton;
	[SerializeField] private UIButton _guideButton;
	[SerializeField] private UIButton _menuButton;
	
	#endregion

	#region Methods

	public void SetInteractableAllButNotebook(bool enable)
	{
		_quickSaveButton.Button.interactable = enable;
		_guideButton.Button.interactable = enable;
		_menuButton.Button.interactable = enable;
	}
	
	#endregion
}
