/*
 * A button that opens or closes the scene's feedback form. It forces an autosave first and gives
 * the form the path of the latest save file. The form is looked up on the first click, and the
 * path is refreshed again whenever the save system reports that a save has ended.
 */
using AeLa.EasyFeedback;
using PixelCrushers;
using UnityEngine;
using UnityEngine.UI;
using Peldedex.Logs;

[RequireComponent(typeof(Button))]
public class OpenFeedbackWindowButton : MonoBehaviour
{
    [SerializeField]
    private Button _linkedButton;

    private FeedbackForm _feedbackForm;

    private void Awake()
    {
        _linkedButton.onClick.AddListener(TryOpenFeedbackWindow);
        // The autosave is written a frame after it starts, so the path is taken again once it ends.
        SaveSystem.saveEnded += SetLastSaveFilePath;
    }

    private void OnDestroy()
    {
        SaveSystem.saveEnded -= SetLastSaveFilePath;
    }

    private void TryOpenFeedbackWindow()
    {
        if (_feedbackForm == null)
        {
            // The found form is cached, so the scene search runs only until it succeeds.
            _feedbackForm = FindObjectOfType<FeedbackForm>();
            if (_feedbackForm == null)
            {
                this.PostWarning("No feedback form found by the button that opens the feedback form!");
                return;
            }
        }

        CustomSaveSystem.AutoSave();
        SetLastSaveFilePath();

        _feedbackForm.Toggle();
    }

    private void SetLastSaveFilePath()
    {
        // Only a CustomDiskSavedGameDataStorer can name the file. Any other storer, or a form not
        // yet found, leaves the path unchanged.
        var diskUntypedStorer = SaveSystem.storer as CustomDiskSavedGameDataStorer;
        if(_feedbackForm != null && diskUntypedStorer != null)
        {
            // The slot comes from the PlayerPrefs key savedgame_lastSlotNum, and an absent key
            // gives slot 0.
            _feedbackForm.LastSaveFilePath = diskUntypedStorer.GetSaveGameFilename(PlayerPrefs.GetInt("savedgame_lastSlotNum"));
        }
    }
}
