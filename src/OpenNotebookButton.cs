/*
 * Button that opens the notebook window and then a chosen tab; for SpecificProfile it has the
 * Profiles tab's ProfileLoader show the customer currently talking. A button targeting Clues is
 * interactable only while the dialogue offers a give-clue option.
 */
using UnityEngine;

// Tab to open and open the notebook
[RequireComponent(typeof(UIButton))]
public class OpenNotebookButton : UIWindowOpenCloseButton
{
	[SerializeField] private ENotebookTab _tabToOpenOnto;

	protected override void Awake()
	{
		base.Awake();

        if (_tabToOpenOnto == ENotebookTab.Clues)
        {
            DialogueEntryHelper.OnHasGiveClueOption += EnableClueOption;
        }
    }

    protected override void OnDestroy()
	{
        base.OnDestroy();
        // Removed unconditionally; removing a handler that was never added leaves the event
        // unchanged.
        DialogueEntryHelper.OnHasGiveClueOption -= EnableClueOption;
    }

	private void EnableClueOption(bool hasOption) 
	{
		_uiButton.Interactable = hasOption;
	}

    protected override void WindowOpened(UIWindow window)
    {
        base.WindowOpened(window);

        Notebook notebook = _window.GetComponent<Notebook>();

        if (notebook != null)
        {
            if (_tabToOpenOnto == ENotebookTab.SpecificProfile)
			{
                notebook.GetTab(ENotebookTab.Profiles).GetComponent<ProfileLoader>().OpenActiveProfile();
            }
			else 
			{
                notebook.OpenTab(_tabToOpenOnto);
            }
        }
    }
}
