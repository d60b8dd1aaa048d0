/*
 * On press, clears the saved game data and loads the scene keyed by _dialogueSceneKey through the
 * save system. The press handler reaches StartNewGame through ShowPlayDemoPopUp, which calls it
 * directly.
 */
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class NewGameButton : MonoBehaviour
{
    [SerializeField] private string _dialogueSceneKey = "ConversationTest";

    [Header("Auto save deletion pop up settings")]
    [SerializeField] private PopUpData _autoSavePopUpData = null;

    [Header("Play demo pop up settings")]
    [SerializeField] private PopUpData _playDemoPopUpData = null;

    private bool _willPlayDemo = true;
    private bool _pressed = false;

    private void Awake()
    {
        GetComponent<UIButton>().OnPressed += NewGamePressed;
    }

    private void NewGamePressed(UIButton button)
    {
        ShowPlayDemoPopUp();
    }

    void ShowPlayDemoPopUp()
    {
        StartNewGame();
    }

    void StartNewGame()
    {
        // _pressed is never reset, so only the first press has any effect.
        if (_pressed)
        {
            return;
        }

        _pressed = true;

        SaveSystem.ClearSavedGameData();

        if (_willPlayDemo)
        {
            SaveSystem.LoadScene(_dialogueSceneKey);
            return;
        }

        SaveSystem.LoadScene(_dialogueSceneKey);
    }
}
