using UnityEngine;

using Peldedex.Logs;

/// <summary>
/// Plays the cutscene for an assigned case; the button hides itself if there is no cutscene player
/// in the scene.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class PlayCutsceneButton : MonoBehaviour
{
    [SerializeField]
    private CutsceneCasePlayer _cutscenePlayer;
    /// <summary>
    /// -1 means no case has been set; pressing the button then only logs a warning.
    /// </summary>
    private int _caseIndex = -1;
    void Start()
    {
        _cutscenePlayer = FindObjectOfType<CutsceneCasePlayer>();
        if(_cutscenePlayer == null)
        {
            gameObject.SetActive(false);
            return;
        }
        GetComponent<UIButton>().OnPressed += PlayCutscene;
    }

    public void SetCaseIndex(int caseIndex)
    {
        _caseIndex = caseIndex;
    }

    void PlayCutscene(UIButton button)
    {
        if(_caseIndex < 0)
        {
            this.PostWarning("No case index set in the play cutscene button, not playing cutscene");
            return;
        }

        // A replay plays the clip alone: the animated calendar belongs to the case's start and its
        // transition group is gone once that day has begun.
        _cutscenePlayer.PlayCaseCutscene(_caseIndex, false);
    }
}
