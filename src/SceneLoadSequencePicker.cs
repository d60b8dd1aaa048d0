/*
 * On Awake, unless the save system is loading from a slot, starts the LoadSequencer that matches
 * the scene type SceneLoader currently reports.
 */
using UnityEngine;

/// <summary>
/// Picks a sequencer depending on what scene was loaded. 
/// Adding scenes? Add the sequence here.
/// </summary>
public class SceneLoadSequencePicker : MonoBehaviour
{
    [SerializeField] private LoadSequencer _fromMixing;
    [SerializeField] private LoadSequencer _fromHomeDemo;
    [SerializeField] private LoadSequencer _fromHome;
    [SerializeField] private LoadSequencer _fromDialogue;
    [SerializeField] private LoadSequencer _fromEndGame;


    private void Awake()
    {
        if (!PixelCrushers.SaveSystem.FromLoadSlot)
        {
            DecideLoadSequence(SceneLoader.ActiveSceneType);
        }
    }

    /// <summary>
    /// Each case starts its sequencer only if one is assigned. MainMenu, Invalid and any other
    /// unlisted type fall to default and start nothing.
    /// </summary>
    private void DecideLoadSequence(EScenetype prevScenetype)
    {
        switch (prevScenetype)
        {
            case EScenetype.DrinkMixing:
                if (_fromMixing != null)
                {
                    // Load starts the sequence as a coroutine on the chosen LoadSequencer, so
                    // Awake returns without waiting for it to finish.
                    _fromMixing.Load();
                }
                break;
            case EScenetype.Dialogue:
                if (_fromDialogue != null)
                {
                    _fromDialogue.Load();
                }
                break;
            case EScenetype.HomeDemo:
                if (_fromHomeDemo != null)
                {
                    _fromHomeDemo.Load();
                }
                break;
            case EScenetype.Home:
                if (_fromHome != null)
                {
                    _fromHome.Load();
                }
                break;
            case EScenetype.CaseEnd:
                if (_fromEndGame != null)
                {
                    _fromEndGame.Load();
                }
                break;
            default:
                break;
        }
    }
}
